using System;
using FENRELIX.Code.AssetManagement;
using FENRELIX.Code.ExpressionSystem;
using FENRELIX.Code.Scheduling;
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Units;
using FENRELIX.Code.Things.Units.AI;
using FENRELIX.Saving;
using NLua.Exceptions;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Players;

namespace FENRELIX
{
    /// <summary>
    /// Raised when loading saved state fails. The cause is kept as the inner exception.
    /// </summary>
    public class LoadPersistenceException : AggregateException
    {
        public LoadPersistenceException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
