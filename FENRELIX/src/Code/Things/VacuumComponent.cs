using System.Collections.Generic;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Sucks targets (and, with a Distance, every other unit in range) towards its thing;
    /// VacuumSystem does the pulling. OwnerId is the unit that caused it, or -1.
    /// </summary>
    public sealed class VacuumComponent : ThingComponent
    {
        public List<LivingThing> Targets { get; private set; }
        public float Strength { get; set; }
        public float Distance { get; set; }
        public int OwnerId { get; set; }
        public float DisableTimeOut { get; set; }

        public VacuumComponent(Thing owner, float strength, float distance, int ownerId) : base(owner)
        {
            Strength = strength;
            Distance = distance;
            OwnerId = ownerId;
        }

        public override void Reset()
        {
            if (Targets == null) Targets = new List<LivingThing>();
            foreach (LivingThing target in Targets) target.BeingVacuumed = false;
            Targets.Clear();
            DisableTimeOut = 0f;
        }
    }
}
