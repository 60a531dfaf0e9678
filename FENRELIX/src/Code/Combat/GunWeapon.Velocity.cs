namespace FENRELIX.Code.Combat
{
    public partial class GunWeapon
    {
        /// <summary>
        /// Scales the push a shot gives its owner the same way the charge scales the shot's speed.
        /// </summary>
        public float CalcVelocityMultiplier()
        {
            return calcSpeedMultiplier();
        }
    }
}
