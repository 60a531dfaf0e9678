using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Spawns a named animation behind (or at a marker of) its unit at an interval; with
    /// SpawnOnMove only while the unit has moved since the last spawn.
    /// </summary>
    public sealed class ParticleComponent : ThingComponent
    {
        private readonly string m_name;

        public float ParticleInterval { get; set; }
        public float NextParticleTimeRemaining { get; set; }
        public string SpawnMarker { get; set; }
        public bool SpawnOnMove { get; set; }
        public Vector2 PrevSpawnLocation { get; set; }

        public ParticleComponent(Thing owner, string animationName, float interval, bool spawnOnMove, string spawnMarker) : base(owner)
        {
            m_name = animationName;
            ParticleInterval = interval;
            SpawnOnMove = spawnOnMove;
            SpawnMarker = spawnMarker;
            PrevSpawnLocation = owner.getLocation();
        }

        public override string Name
        {
            get { return m_name; }
        }

        public override void Reset()
        {
            NextParticleTimeRemaining = 0f;
            if (Owner != null) PrevSpawnLocation = Owner.getLocation();
        }

        public bool ShouldSpawn()
        {
            if (NextParticleTimeRemaining > 0f) return false;
            if (!SpawnOnMove) return true;
            Unit unit = Owner as Unit;
            return unit != null && unit.IsMoving && unit.getLocation() != PrevSpawnLocation;
        }
    }
}
