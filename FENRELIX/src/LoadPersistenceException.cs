/*
 * Wraps one inner exception with a message in an AggregateException subtype, so callers can catch
 * this failure by its own type.
 */
using System;
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;
using FENRELIX.Code.Things.Units.AI;
using NLua.Exceptions;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Players;

namespace FENRELIX
{
    public class LoadPersistenceException : AggregateException
    {
        public LoadPersistenceException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
