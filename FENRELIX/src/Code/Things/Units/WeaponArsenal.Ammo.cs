namespace FENRELIX.Code.Things.Units
{
    public partial class WeaponArsenal
    {
        /// <summary>
        /// Fills every weapon's clip at once.
        /// </summary>
        public void RefillAllAmmo()
        {
            foreach (Combat.Weapon weapon in m_weapons) weapon.reloadInstantly();
        }

        /// <summary>
        /// Queues a weapon to fire along the angle its owner turns to: the player's input sets
        /// that goal angle to where it aims just before it queues the weapon.
        /// </summary>
        public Combat.Weapon QueueWeaponFire(Combat.Weapon weapon)
        {
            return QueueWeaponFire(weapon, true, m_owner.GetGoalAngle());
        }
    }
}
