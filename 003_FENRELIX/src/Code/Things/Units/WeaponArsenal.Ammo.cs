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
        /// Queues a weapon to fire at its current aim.
        /// </summary>
        public Combat.Weapon QueueWeaponFire(Combat.Weapon weapon)
        {
            return QueueWeaponFire(weapon, false, 0f);
        }
    }
}
