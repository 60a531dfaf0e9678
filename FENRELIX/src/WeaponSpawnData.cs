/*
 * Stores a name, an amount, a limit on active items and an offset, settable only inside this class
 * or its subclasses. The copy constructor clones another instance's four values.
 */
using Microsoft.Xna.Framework;


namespace FENRELIX
{
    public class WeaponSpawnData
    {
        public string Name
        {
            get;
            protected set;
        }
        public int Amount
        {
            get;
            protected set;
        }
        public int MaxActive
        {
            get;
            protected set;
        }
        public float Offset
        {
            get;
            protected set;
        }

        /// <summary>
        /// Only Offset gets a default of 32 here, so Name stays null and both counts stay 0.
        /// </summary>
        public WeaponSpawnData()
        {
            Offset = 32.0f;
        }

        public WeaponSpawnData(WeaponSpawnData original)
        {
            Name = original.Name;
            Amount = original.Amount;
            MaxActive = original.MaxActive;
            Offset = original.Offset;
        }
    }
}
