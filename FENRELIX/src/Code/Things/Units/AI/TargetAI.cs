using System.Collections.Generic;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things.Units.AI
{
    /// <summary>
    /// Chooses what a unit attacks and moves towards. Subclasses search for candidates
    /// (findTarget); the base keeps the attack and move targets, a queue of attackers to answer
    /// first, the search range and the scoring heuristic, and drops targets that stop being
    /// valid or wander far out of range.
    /// </summary>
    public abstract class TargetAI
    {
        public enum Result
        {
            FOUND,
            NOT_FOUND,
            DID_NOT_TRY,
        }

        /// <summary>
        /// A target further than this many times the search range is given up.
        /// </summary>
        private const float LEASH_FACTOR = 1.5f;

        protected Unit m_owner;
        protected float m_searchRange;
        protected TargetHeuristic m_heuristic;

        private readonly Target m_target = new Target();
        private readonly Target m_moveTarget = new Target();
        private readonly Queue<Unit> m_targetQueue = new Queue<Unit>();
        private readonly List<SortType> m_targetTypes = new List<SortType> { SortType.CLOSEST };
        private float m_disabledUntil;

        public TargetAIData Data { get; private set; }

        protected TargetAI(TargetAIData data, Unit owner)
        {
            Data = data;
            m_owner = owner;
            float vision = owner.Data.VisionRange;
            m_searchRange = data.MaxDistance > 0 ? data.MaxDistance : vision > 0 ? vision : float.MaxValue;
            m_heuristic = new TargetHeuristic(SortType.CLOSEST);
        }

        public abstract Result findTarget(Unit owner);

        public Target getTarget()
        {
            return m_target;
        }

        public Target getAttackTarget()
        {
            return m_target;
        }

        public Target getMoveTarget()
        {
            return m_moveTarget;
        }

        public bool hasTarget()
        {
            return m_target.exists();
        }

        public List<SortType> getTargetTypes()
        {
            return m_targetTypes;
        }

        public SortType getCurrentTargetType()
        {
            return m_heuristic.Type;
        }

        public void setTargetType(SortType type)
        {
            m_heuristic.Type = type;
            if (!m_targetTypes.Contains(type)) m_targetTypes.Add(type);
        }

        public bool isDisabled()
        {
            return !World.isTimePast(m_disabledUntil);
        }

        /// <summary>
        /// Sets thing as both attack and move target and tells the unit's AI.
        /// </summary>
        protected void setTarget(LivingThing thing)
        {
            LivingThing previous = m_target.getTargetThing();
            m_target.setTargetThing(thing);
            m_moveTarget.setTargetThing(thing);
            if (previous != thing && m_owner.AI != null) m_owner.AI.onTargetAcquired(previous, thing);
        }

        public void clearTarget()
        {
            m_target.clear();
            m_moveTarget.clear();
        }

        /// <summary>
        /// Whether target may be picked with respect to how many others already target it; no
        /// limit is set, so any living target passes.
        /// </summary>
        protected bool checkTargeters(Unit owner, LivingThing target)
        {
            return target != null && target.isAlive();
        }

        /// <summary>
        /// Answers queued attackers first: the first still valid and in reach becomes the target.
        /// </summary>
        public Result checkTargetQueue()
        {
            if (m_targetQueue.Count == 0) return Result.DID_NOT_TRY;
            while (m_targetQueue.Count > 0)
            {
                Unit attacker = m_targetQueue.Dequeue();
                if (attacker == null || !attacker.isTargetable() || attacker.HasSameTeam(m_owner)) continue;
                if (Functions.distanceSqrd(m_owner, attacker) > Functions.sqr(m_searchRange * LEASH_FACTOR)) continue;
                setTarget(attacker);
                return Result.FOUND;
            }
            return Result.NOT_FOUND;
        }

        /// <summary>
        /// Keeps the target while it is valid, near enough and (if required) in sight; otherwise
        /// the target is lost.
        /// </summary>
        public bool validateTarget(Unit owner)
        {
            bool valid = m_target.isValid();
            LivingThing thing = m_target.getTargetThing();
            if (valid && thing != null)
            {
                if (m_searchRange < float.MaxValue && Functions.distanceSqrd(owner, thing) > Functions.sqr(m_searchRange * LEASH_FACTOR * owner.TargetRangeModifier)) valid = false;
                else if (Data.RequiresLoS && !owner.hasLineOfSight(thing)) valid = false;
            }
            if (!valid)
            {
                if (owner.AI != null) owner.AI.onTargetLost();
                clearTarget();
            }
            return valid;
        }

        public virtual void update(Unit owner, float elapsedSeconds)
        {
        }

        public void OnHit(Unit source)
        {
            if (source != null && source != m_owner && !m_targetQueue.Contains(source)) m_targetQueue.Enqueue(source);
        }

        public void onDamaged(Unit source)
        {
            if (source != null && !hasTarget() && !source.HasSameTeam(m_owner)) setTarget(source);
        }

        public virtual void onTargetAcquired(LivingThing previous, LivingThing target)
        {
        }

        public virtual void onTargetLost()
        {
            m_targetQueue.Clear();
        }
    }
}
