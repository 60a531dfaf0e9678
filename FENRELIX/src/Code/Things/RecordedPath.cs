using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A player unit's planned turn: the locations it will pass through and the attacks it will
    /// make along the way (each at an index into the locations).
    /// </summary>
    public class RecordedPath
    {
        /// <summary>
        /// One planned attack and what it is expected to do.
        /// </summary>
        public class Attack
        {
            public string WeaponName;
            public int LocationIndex;
            public float UndoStamina;
            public float Angle;
            public int NumProjectiles;
            public float ProjectileAngleOffset;
            public Vector2 CurrentLocation;
            public Vector2 EndLocation;
            public Vector2 TargetLocation;
            public LivingThing TargetThing;
            public float TargetRadius;
            public bool AnyImpact;
            public bool DetonateAtOrigin;
            public List<LivingThing> Spawns = new List<LivingThing>();
            public List<LivingThing> JumpTargets = new List<LivingThing>();
            public List<LivingThing> EstimatedTargetsHit = new List<LivingThing>();
        }

        public List<Vector2> Locations { get; private set; }
        public List<Attack> Attacks { get; private set; }
        public bool IsPlanning { get; private set; }
        public bool IsExecuting { get; private set; }
        public int PlaybackIndex { get; private set; }

        public RecordedPath()
        {
            Locations = new List<Vector2>();
            Attacks = new List<Attack>();
        }

        public void StartPlanning(Vector2 start)
        {
            Clear();
            IsPlanning = true;
            Locations.Add(start);
        }

        /// <summary>
        /// Ends planning and plays the path back from its first location.
        /// </summary>
        public void StartExecuting()
        {
            IsPlanning = false;
            IsExecuting = true;
            PlaybackIndex = 0;
        }

        /// <summary>
        /// The unit has reached the next location of its playback.
        /// </summary>
        public void AdvancePlayback()
        {
            PlaybackIndex++;
        }

        public bool IsPlanningAttack(string weaponName)
        {
            if (!IsPlanning) return false;
            foreach (Attack attack in Attacks)
            {
                if (attack.WeaponName == weaponName) return true;
            }
            return false;
        }

        /// <summary>
        /// How far through its playback the unit's path is, 0 to 1 (1 when not executing).
        /// </summary>
        public float CalcExecuteFraction(Unit unit)
        {
            if (!IsExecuting || Locations.Count <= 1) return IsPlanning ? 0f : 1f;
            return MathHelper.Clamp(PlaybackIndex / (float)(Locations.Count - 1), 0f, 1f);
        }

        public bool hasAnyPath()
        {
            return Locations.Count > 1 || Attacks.Count > 0;
        }

        public void UndoLast()
        {
            if (Attacks.Count > 0 && Attacks[Attacks.Count - 1].LocationIndex >= Locations.Count - 1) Attacks.RemoveAt(Attacks.Count - 1);
            else if (Locations.Count > 1) Locations.RemoveAt(Locations.Count - 1);
        }

        public void Clear()
        {
            Locations.Clear();
            Attacks.Clear();
            IsPlanning = false;
            IsExecuting = false;
            PlaybackIndex = 0;
        }
    }
}
