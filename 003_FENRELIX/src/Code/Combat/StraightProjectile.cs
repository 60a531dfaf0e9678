using Microsoft.Xna.Framework;
using FENRELIX.Code.Lib.Utility;
using FENRELIX.Code.Things;
using FENRELIX.Code.Things.Body;
using FENRELIX.Code.Lib;
using FENRELIX.Code.Grid;
using FENRELIX.Code.Data;
using FENRELIX.Code.Lib.Exceptions;
using FENRELIX.Code.AI;
using FENRELIX.Code.Map;
using FENRELIX.Code.Players;
using FENRELIX.Code.StatusEffect;
using FENRELIX.Code.Resource;

namespace FENRELIX.Code.Combat
{
    /// <summary>
    /// It adds nothing to the base projectile, so it uses the base movement unchanged.
    /// </summary>
    public class StraightProjectile : Projectile
    {
        public StraightProjectile()
        {
        }
    }
}
