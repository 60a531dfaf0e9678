/*
 * Projectile subclass that adds nothing and relies entirely on base Projectile behaviour.
 */
using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Combat
{
    public class StraightProjectile : Projectile
    {
        public StraightProjectile()
        {
        }
    }
}
