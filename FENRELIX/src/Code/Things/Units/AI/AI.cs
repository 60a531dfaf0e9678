/*
 * Runs a unit's AI each frame. UnitAI owns one target AI, a list of named move AIs with one of
 * them active, and one attack AI, all built from UnitData by factories that switch on the data's
 * thing set or algorithm. Each update first decides whether to engage the current target, capping
 * how many nearer friendly units may chase it. It then runs a small state machine that validates
 * or finds a target and asks the active move AI to path, and finally updates the target, move and
 * attack AIs in that order. Target and pathfind events swap the active move AI between "NoTarget"
 * and "HasTarget" entries when swapping is allowed, and they count pathfind failures.
 * AttackAIOnSight queues primary weapon fire once its aiming, line-of-sight and camera checks
 * pass, while AttackAIRandom fires at random intervals.
 */
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using System.Linq;
using FENRELIX.Code.Combat;
using System.Diagnostics;
using System;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things.Units.AI
{

/// <summary>
/// Holds the AI parts of one Unit. init must run, directly or through the two-argument constructor,
/// before update is of use: the parameterless constructor leaves Owner null and Enabled false.
/// </summary>
public sealed class UnitAI
{
    //------------------------------------------------------------------
    // enums

    public enum State
    {
        /// <summary>
        /// runStateMachine never assigns START; it begins at VALIDATE_TARGET or FIND_TARGET, and
        /// reaching END stops its loop.
        /// </summary>
        START,
        VALIDATE_TARGET,
        FIND_TARGET,
        FIND_PATH,
        END,
    }

    //------------------------------------------------------------------

    private Unit Owner
    {
        get;
        set;
    }

    /// <summary>
    /// Set only by the enable methods and cleared only by defaults; while it is false, update
    /// returns at once. None of the disable methods clear it.
    /// </summary>
    private bool Enabled
    {
        get;
        set;
    }

    /// <summary>
    /// Created on the first add in enableMoveAI, so it stays null for a unit whose data lists no
    /// move AIs; GetMoveAI and ApplyUpgrade both allow for that.
    /// </summary>
    public List < MoveAI > MoveAIs
    {
        get;
        private set;
    }

    /// <summary>
    /// Either an entry of MoveAIs or null; onTargetLost and onTargetAcquired replace it only while
    /// AllowMoveAISwapping is set.
    /// </summary>
    public MoveAI ActiveMoveAI
    {
        get;
        private set;
    }

    public AttackAI ActiveAttackAI
    {
        get;
        private set;
    }

    /// <summary>
    /// Other friendly units read this in shouldEngageTarget, so a unit that has disengaged is not
    /// counted as a chaser of its target.
    /// </summary>
    public bool ShouldEngageTarget
    {
        get;
        private set;
    }

    /// <summary>
    /// Holds the World.ElapsedTime of the frame on which the unit last went from engaging to
    /// disengaging.
    /// </summary>
    public float DisengageTime
    {
        get;
        private set;
    }

    /// <summary>
    /// Countdown in seconds. While it is above zero the unit stays disengaged even after
    /// shouldEngageTarget allows engaging again. Every disengaged frame resets it to the active
    /// move AI's DisengageTime.
    /// </summary>
    private float EngageTime
    {
        get;
        set;
    }

    /// <summary>
    /// False when the default lookup found a move AI other than NoTarget; that move AI then stays
    /// active through target lost and acquired events.
    /// </summary>
    private bool AllowMoveAISwapping
    {
        get;
        set;
    }

    //------------------------------------------------------------------

    private TargetAI m_targetAI = null;
    /// <summary>
    /// Raised by invalid-destination, failed-turn and failed-pathfind events, and reset to zero
    /// only by onPathfindSuccess and defaults.
    /// </summary>
    private int      m_numPathfindFails = 0;
    
    //------------------------------------------------------------------
    
    public UnitAI()
    {
    }

    public UnitAI(UnitData data, Unit owner)
        : this()
    {
        init(data, owner);
    }

    /// <summary>
    /// Resets every field to its idle state so init can be run again on the same UnitAI.
    /// disableMoveAI empties the existing list instead of dropping it.
    /// </summary>
    private void defaults()
    {
        Enabled            = false;
        m_targetAI         = null;
        disableMoveAI();
        ActiveAttackAI     = null;
        m_numPathfindFails = 0;
        ShouldEngageTarget = true;
        DisengageTime      = 0.0f;
        EngageTime         = 0.0f;
        AllowMoveAISwapping = true;
    }

    /// <summary>
    /// Each of the three AIs is enabled unless the owner's MapThing switches it off, and a unit
    /// with no MapThing gets all three. Owner is set before the enable calls because
    /// createTargetAI, createMoveAI and enableMoveAI all read it.
    /// </summary>
    public void init(UnitData data, Unit owner)
    {
        defaults();
        Owner = owner;
        MapThing mapThing = owner.getMapThing();
        
        if (mapThing == null || mapThing.UseTargetAI)
        {
            EnableTargetAI(data);
        }

        if (mapThing == null || mapThing.UseMoveAI)
        {
            enableMoveAI(data);
        }

        if (mapThing == null || mapThing.UseAttackAI)
        {
            enableAttackAI(data);
        }
    }

    public void DisableTargetAI()
    {
        m_targetAI = null;
    }

    /// <summary>
    /// createTargetAI returns null when the data has no target AI data, yet Enabled is still set.
    /// </summary>
    public void EnableTargetAI(UnitData data)
    {
        m_targetAI = createTargetAI(data.m_targetAIData, Owner);
        Enabled = true;
    }
    
    /// <summary>
    /// Adds one MoveAI for each data entry, then picks the active one by the defaultAI name and
    /// decides whether later target events may swap it.
    /// </summary>
    public void enableMoveAI(UnitData data, string defaultAI = "NoTarget")
    {
        foreach (MoveAIData entry in data.MoveAIs)
        {
            // Names already in the list are skipped, so calling this again adds no duplicates and
            // the first entry of a name wins.
            if (GetMoveAI(entry.Name) != null)
                continue;

            MoveAI moveAI = createMoveAI(entry);
            
            if (MoveAIs == null)
                MoveAIs = new List<MoveAI>();

            MoveAIs.Add(moveAI);
        }

        // With the default argument this looks up NoTarget; a null result means the list holds no
        // entry of that name.
        ActiveMoveAI = GetMoveAI(defaultAI);
        
        // Example: with NoTarget and HasTarget entries and an owner that already holds a live
        // target, HasTarget ends up active and swapping is allowed. If the caller passes a name
        // that is found and is not NoTarget, that move AI is kept and swapping is turned off.
        if (ActiveMoveAI == null || ActiveMoveAI.Data.Name == "NoTarget")
        {
            // null indicates no move AI was specified in enemies.tsv, so use a default
            AllowMoveAISwapping = true;
            
            // if we have a target, choose HasTarget
            Target target = Owner.GetTarget();
            if (target != null && target.exists())
            {
                MoveAI hasTargetAI = GetMoveAI("HasTarget");
                if (hasTargetAI != null)
                    ActiveMoveAI = hasTargetAI;
            }
        }
        else
        {
            // but if we did specify one, use it always
            AllowMoveAISwapping = false;
        }
        
        Enabled = true;
    }

    /// <summary>
    /// Empties the list but keeps the list object, so a later enableMoveAI fills the same list
    /// again.
    /// </summary>
    public void disableMoveAI()
    {
        if (MoveAIs != null)
        {
            MoveAIs.Clear();
        }

        ActiveMoveAI = null;
    }

    /// <summary>
    /// Replaces any current attack AI with a new instance built from the named data entry; the new
    /// instance starts with its own fresh state, so for example AttackAIRandom picks a new first
    /// attack time.
    /// </summary>
    public void enableAttackAI(UnitData data, string name = "Default")
    {
        AttackAIData aiData = data.GetAttackAI(name);
        ActiveAttackAI = createAttackAI(aiData);
        
        Enabled = true;
    }

    public void disableAttackAI()
    {
        ActiveAttackAI = null;
    }

    /// <summary>
    /// Called once per frame. The unit argument feeds the engage check and the target and attack
    /// AIs, while the state machine and the move AI work on Owner.
    /// </summary>
    public void update(Unit unit, float elapsedSeconds)
    {
        if (!Enabled)
            return;

        using(new ProfileZone("ai update"))
        {
            //------------------------------------------------------------------
            // figure out whether to engage or disengage

            bool prevShouldEngage = ShouldEngageTarget;

            // Example: with a move AI DisengageTime of 2, every frame that fails the check sets
            // EngageTime back to 2. Once the check passes again, EngageTime drops by
            // elapsedSeconds each frame, and ShouldEngageTarget turns true only after about 2
            // seconds of passing frames.
            if (shouldEngageTarget(unit, unit.GetTargetThing()))
            {
                // if our disengage time ran out, we should engage
                EngageTime -= elapsedSeconds;
            
                if (EngageTime <= 0.0f)
                {
                    ShouldEngageTarget = true;
                }
            }
            else
            {
                // set a timer to disengage for at least some amount of time
                ShouldEngageTarget = false;

                if (ActiveMoveAI != null)
                {
                    EngageTime = ActiveMoveAI.Data.DisengageTime;
                }

                // Only the switch from engaging records the time, so DisengageTime marks the start
                // of the current disengaged stretch rather than its latest frame.
                if (prevShouldEngage)
                {
                    DisengageTime = World.ElapsedTime;
                }
            }

            //----------------------------------------------------------------

            runStateMachine(elapsedSeconds);

            // These updates run after the state machine, so the move and attack AIs act on the
            // target that was validated or found this frame.
            using(new ProfileZone("targetting"))
            {
                if (m_targetAI != null)
                {
                    m_targetAI.update(unit, elapsedSeconds);
                }
            }

            using(new ProfileZone("move"))
            {
                if (ActiveMoveAI != null)
                {
                    ActiveMoveAI.update(elapsedSeconds);
                }
            }

            using(new ProfileZone("attack"))
            {
                if (ActiveAttackAI != null)
                {
                    ActiveAttackAI.update(unit);
                }
            }
        }
    }

    //------------------------------------------------------------------

    private bool hasTargetAI()
    {
        return (m_targetAI != null);
    }

    //------------------------------------------------------------------

    /// <summary>MOVEMENT
    /// This method is where the target aquisition, pathing & movement all hapen
    /// </summary>
    private void runStateMachine(float elapsedSeconds)
    {
        // even when we can't move we need to target
        if(!Owner.CanMove() && !Owner.CanAttack())
            return;

        // The earlier return fires only when the owner can neither move nor attack. Without a
        // target AI nothing can be found or validated, so no pathing is asked for either.
        if (!hasTargetAI())
        {
            return;
        }

        State state;

        // A target that is already held is revalidated first; otherwise any leftover target data
        // is cleared before a new search.
        if (m_targetAI.hasTarget())
        {
            state = State.VALIDATE_TARGET;
        }
        else
        {
            clearTarget();
            state = State.FIND_TARGET;
        }

        // Each state function returns the next state, and the loop reaches END within three steps:
        // VALIDATE_TARGET may lead to FIND_TARGET, FIND_TARGET may lead to FIND_PATH, and
        // FIND_PATH always leads to END.
        while (state != State.END)
        {
            switch (state)
            {
                case State.VALIDATE_TARGET:
                    using(new ProfileZone("validate target"))
                    {
                        state = validateTarget();
                    }
                    break;

                case State.FIND_TARGET:
                    using(new ProfileZone("find target"))
                    {
                        state = findTarget();
                    }
                    break;

                case State.FIND_PATH:
                    using(new ProfileZone("find path"))
                    {
                        state = findPath(elapsedSeconds);
                    }
                    break;

                case State.END:
                    state = State.END;
                    break;
            }
        }
    }

    private State validateTarget()
    {
        // An invalid target sends the machine straight to a new search in the same frame instead
        // of waiting for the next update.
        bool validTarget = m_targetAI.validateTarget(Owner);
        if (!validTarget)
        {
            return State.FIND_TARGET;
        }

        return State.FIND_PATH;
    }

    private State findTarget()
    {
        if (m_targetAI.isDisabled())
        {
            return State.END;	// Don't acquire targets if it's disabled.
        }

        // Targets queued on the target AI are tried before a full search. A FOUND result from
        // either leads to pathing in this same frame.
        TargetAI.Result queueResult = m_targetAI.checkTargetQueue();
        if (queueResult != TargetAI.Result.FOUND)
        {
            queueResult = m_targetAI.findTarget(Owner);
        }

        if (queueResult == TargetAI.Result.FOUND)
        {
            return State.FIND_PATH;
        }

        return State.END;
    }

    /// <summary>MOVEMENT
    /// This is where they actually start moving to a target
    /// </summary>
    public State findPath(float elapsedSeconds)
    {
        using(new ProfileZone("should move"))
        {
            // The move AI decides whether the owner should move at all; with no active move AI the
            // unit keeps its target but is never pathed.
            if (ActiveMoveAI == null || !ActiveMoveAI.shouldMove(Owner))
                return State.END;
        }
    
        // The path search reports nothing back here, so the machine ends whatever the outcome.
        ActiveMoveAI.findPath(Owner, elapsedSeconds);

        return State.END;
    }

    //------------------------------------------------------------------

    public Target getTarget()
    {
        // Each of these getters returns null when the unit has no target AI. They differ only in
        // which target of the target AI they return.
        if (m_targetAI != null)
        {
            return m_targetAI.getTarget();
        }

        return null;
    }

    public Target getMoveTarget()
    {
        if (m_targetAI != null)
        {
            return m_targetAI.getMoveTarget();
        }

        return null;
    }

    public Target getAttackTarget()
    {
        if (m_targetAI != null)
        {
            return m_targetAI.getAttackTarget();
        }

        return null;
    }

    /// <summary>
    /// Runs a full search at once, skipping the target queue and ignoring the search result.
    /// </summary>
    public void pickTarget(Unit unit)
    {
        if (m_targetAI != null)
        {
            m_targetAI.findTarget(unit);
        }
    }

    public void clearTarget()
    {
        if (m_targetAI != null)
        {
            m_targetAI.clearTarget();
        }
    }

    /// <summary>
    /// This and the next two calls reach m_targetAI directly, as stopAttacking does with
    /// ActiveAttackAI, so the matching AI must be present.
    /// </summary>
    public List<SortType> getTargetTypes()
    {
        return m_targetAI.getTargetTypes();
    }

    public SortType getCurrentTargetType()
    {
        return m_targetAI.getCurrentTargetType();
    }

    public void setTargetType(SortType targetType)
    {
        m_targetAI.setTargetType(targetType);
    }

    public void stopAttacking()
    {
        ActiveAttackAI.stopAttacking();
    }

    public bool isPreparingToAttack()
    {
        if (ActiveAttackAI == null)
        {
            return false;
        }

        return ActiveAttackAI.isPreparingToAttack();
    }

    /// <summary>
    /// With no attack AI the unit counts as free to attack while moving, while isPreparingToAttack
    /// reports false.
    /// </summary>
    public bool canAttackWhileMoving()
    {
        if (ActiveAttackAI == null)
        {
            return true;
        }

        return ActiveAttackAI.canAttackWhileMoving();
    }

    public TargetAI getTargetAI()
    {
        return m_targetAI;
    }

    /// <summary>
    /// Linear search by data name that returns the first match; enableMoveAI keeps names unique.
    /// </summary>
    public MoveAI GetMoveAI(string name)
    {
        if (MoveAIs == null)
        {
            return null;
        }

        foreach (MoveAI moveAI in MoveAIs)
        {
            if (moveAI.Data.Name == name)
            {
                return moveAI;
            }
        }

        return null;
    }

    public AttackAI getAttackAI()
    {
        return ActiveAttackAI;
    }

    //------------------------------------------------------------------

    public void OnHit(Unit source)
    {
        // Hit and damage events reach only the target AI; the move and attack AIs are not told of
        // them.
        if (m_targetAI != null)
        {
            m_targetAI.OnHit(source);
        }
    }

    public void onDamaged(Unit source)
    {
        if (m_targetAI != null)
        {
            m_targetAI.onDamaged(source);
        }
    }

    public void onDeath()
    {
        if (ActiveMoveAI != null)
        {
            ActiveMoveAI.onDeath();
        }
    }

    /// <summary>
    /// The current move AI is told before any swap, so it sees the event even if NoTarget then
    /// replaces it. When swapping is allowed and no NoTarget entry exists, ActiveMoveAI becomes
    /// null.
    /// </summary>
    public void onTargetLost()
    {
        if (ActiveMoveAI != null)
        {
            ActiveMoveAI.onTargetLost();
        }

        if (m_targetAI != null)
        {
            m_targetAI.onTargetLost();
        }

        if (AllowMoveAISwapping)
        {
            ActiveMoveAI = GetMoveAI("NoTarget");
        }
    }

    /// <summary>
    /// The move AI receives only the previous target. Unlike onTargetLost, the swap keeps the
    /// current move AI when no HasTarget entry exists.
    /// </summary>
    public void onTargetAcquired(LivingThing prevTarget, LivingThing newTarget)
    {
        if (ActiveMoveAI != null)
        {
            ActiveMoveAI.onTargetAcquired(prevTarget);
        }

        if (m_targetAI != null)
        {
            m_targetAI.onTargetAcquired(prevTarget, newTarget);
        }

        if (AllowMoveAISwapping)
        {
            MoveAI hasTargetAI = GetMoveAI("HasTarget");
            if (hasTargetAI != null)
                ActiveMoveAI = hasTargetAI;
        }
    }

    /// <summary>
    /// This event and the next two each add one to m_numPathfindFails; only onPathfindSuccess
    /// resets the count.
    /// </summary>
    public void onDestinationInvalid()
    {
        if (ActiveMoveAI != null)
        {
            ActiveMoveAI.onDestinationInvalid();
        }

        m_numPathfindFails++;
    }

    public void onCannontMakeTurn()
    {
        if (ActiveMoveAI != null)
        {
            ActiveMoveAI.onCannotMakeTurn();
        }

        m_numPathfindFails++;
    }

    public int getNumPathfindFails()
    {
        return m_numPathfindFails;
    }

    public void onPathfindFail()
    {
        m_numPathfindFails++;

        if (ActiveMoveAI != null)
        {
            float timeout = ActiveMoveAI.Data.FailedPathfindTimeout;
            // Example: a FailedPathfindTimeout of 2 gives a pause drawn between 1 and 3 seconds,
            // so units that fail together do not all resume on the same frame.
            timeout = Deterministic.RandomFloat(timeout * 0.5f, timeout * 1.5f);
            Owner.Status.disableMoveForDuration(timeout);
            Owner.PlayIdleAnimation();
            // Illegal locations are dropped after both failure and success, so each new search
            // starts without them.
            ActiveMoveAI.clearIllegalLocations();
        }
    }

    public void onPathfindSuccess()
    {
        m_numPathfindFails = 0;

        if (ActiveMoveAI != null)
        {
            ActiveMoveAI.clearIllegalLocations();
        }
    }

    //------------------------------------------------------------------

    private TargetAI createTargetAI(TargetAIData data, Unit owner)
    {
        // Null data means the unit has no target AI. An unknown ThingSet fails the assert in debug
        // builds and also returns null.
        if (data == null)
        {
            return null;
        }
        else if (data.ThingSet == ThingSet.UNITS)
        {
            return new TargetAIUnits(data, owner);
        }
        else if (data.ThingSet == ThingSet.OBSTACLES)
        {
            return new TargetAIObstacles(data, owner);
        }

        Debug.Assert(false, "Unknown TargetAI");
        return null;
    }

    /// <summary>
    /// Maps each MoveAlgorithm value to its MoveAI subclass. Every subclass is built with Owner, so
    /// Owner must already be set.
    /// </summary>
    private MoveAI createMoveAI(MoveAIData data)
    {
        if (data == null)
        {
            return null;
        }
        else if (data.Algorithm == MoveAlgorithm.RANDOM)
        {
            return new MoveAIRandom(data, Owner);
        }
        else if (data.Algorithm == MoveAlgorithm.PATHFIND)
        {
            return new MoveAIPathfind(data, Owner);
        }
        else if (data.Algorithm == MoveAlgorithm.AVOID_AND_FLEE)
        {
            return new MoveAIAvoidAndFlee(data, Owner);
        }
        else if (data.Algorithm == MoveAlgorithm.FLANK)
        {
            return new MoveAIFlank(data, Owner);
        }
        else if (data.Algorithm == MoveAlgorithm.FLOCK)
        {
            return new MoveAIFlock(data, Owner);
        }
        else if (data.Algorithm == MoveAlgorithm.CIRCLE)
        {
            return new MoveAICircle(data, Owner);
        }
        else if (data.Algorithm == MoveAlgorithm.LINE)
        {
            return new MoveAILine(data, Owner);
        }
        else if (data.Algorithm == MoveAlgorithm.FLYING_V)
        {
            return new MoveAIFlyingV(data, Owner);
        }
        else if (data.Algorithm == MoveAlgorithm.WEAPON)
        {
            return new MoveAIWeapon(data, Owner);
        }
        else if (data.Algorithm == MoveAlgorithm.RECORDED)
        {
            return new MoveAIRecorded(data, Owner);
        }

        Debug.Assert(false, "Unknown MoveAI");
        return null;
    }

    /// <summary>
    /// Attack AIs receive only their data; they reach the unit through the argument passed to their
    /// update.
    /// </summary>
    public AttackAI createAttackAI(AttackAIData data)
    {
        if (data == null)
        {
            return null;
        }
        else if (data.Algorithm == AttackAlgorithm.ON_SIGHT)
        {
            return new AttackAIOnSight(data);
        }
        else if (data.Algorithm == AttackAlgorithm.RANDOM)
        {
            return new AttackAIRandom(data);
        }
        else if (data.Algorithm == AttackAlgorithm.INTERVAL)
        {
            return new AttackAIInterval(data);
        }

        Debug.Assert(false, "Unknown AttackAI");
        return null;
    }

    //------------------------------------------------------------------

    private bool shouldEngageTarget(Unit unit, LivingThing targetThing)
    {
        //--------------------------------------------------------------
        // quick and dirty checks

        if (targetThing == null)
        {
            // nothing to disengage from
            return true;
        }
        else if (ActiveMoveAI == null)
        {
            // Without a move AI there is no MaxChasers limit to apply.
            return true;
        }

        //--------------------------------------------------------------

        int numChasers = ActiveMoveAI.Data.MaxChasers;
        // The limit comes from the active move AI's data, so swapping the move AI can change it.
        if (numChasers <= 0)
        {
            // no limits on number of enemies to chase
            return true;
        }

        //--------------------------------------------------------------

        if (unit.GetPrimaryWeapon() == null)
        {
            // A unit without a primary weapon always engages.
            return true;
        }
        else if (unit.GetPrimaryWeapon().getFractionCharged() > 0.0f)
        {
            // we need to chill and commit to this we already started
            return true;
        }

        //--------------------------------------------------------------
        // need to query other units to see

        int nearbyChasers = 0;
        // Distances are compared squared, which keeps the same order as real distances without
        // needing a square root.
        float distanceSqrd = Functions.distanceSqrd(unit,targetThing);

        foreach (Unit other in UnitManager.GetFriendlyUnits(unit))
        {
            if (other == unit)
                continue;
            // Friendly units that have disengaged themselves are not counted, so units that back
            // off free chase slots for the others.
            if (other.AI.ShouldEngageTarget == false)
                continue;
        
            if (other.GetTargetThing() == targetThing)
            {
                float thatDistSqrd = Functions.distanceSqrd(other, targetThing);
                if (thatDistSqrd < distanceSqrd)
                {
                    nearbyChasers++;
                }
            }
        }

        // Example: MaxChasers is 2 and three other engaged friendlies chase the same target, two
        // of them nearer than this unit. nearbyChasers is then 2, so this unit disengages. A unit
        // with no engaged friendly strictly nearer than itself keeps engaging.
        if (nearbyChasers >= numChasers)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// MaxChasers changes go to every move AI's data, while the range buffers change only the
    /// active attack AI's data, and any other attribute throws. OnUpgradeApplied runs after every
    /// handled attribute, so values derived from the data are recomputed, for example
    /// AttackAIOnSight's range buffer, even after a MaxChasers change.
    /// </summary>
    public void ApplyUpgrade(UpgradeData.Rank.Change change)
    {
        switch(change.Attribute)
        {
            case AttributeType.MaxChasers: 
                if(MoveAIs != null)
                    foreach(MoveAI ai in MoveAIs)
                        ai.Data.MaxChasers = UpgradeData.Rank.Change.ApplyUpgrade(ai.Data.MaxChasers, change);
                break;
            case AttributeType.RangeBufferMin:
                if(ActiveAttackAI != null)
                    ActiveAttackAI.Data.RangeBufferMin = UpgradeData.Rank.Change.ApplyUpgrade(ActiveAttackAI.Data.RangeBufferMin, change);
                break;
            case AttributeType.RangeBufferMax:
                if(ActiveAttackAI != null)
                    ActiveAttackAI.Data.RangeBufferMax = UpgradeData.Rank.Change.ApplyUpgrade(ActiveAttackAI.Data.RangeBufferMax, change);
                break;
            default:
                throw new ApplicationException("Unknown AI data upgrade: " + change.Attribute);
        }
        
        if(ActiveAttackAI != null)
            ActiveAttackAI.OnUpgradeApplied();
    }

}
}

//----------------------------------------------------------------------

namespace FENRELIX.Code.Things.Units.AI
{

/// <summary>
/// Queues primary weapon fire at the target AI's attack target once a chain of checks passes.
/// m_preparingToAttack stays set from the frame fire is queued until a between-attacks, hold or
/// failed start check clears it.
/// </summary>
public class AttackAIOnSight : AttackAI
{

    int   m_lastAttackFrame = 0;
    /// <summary>
    /// Drawn between RangeBufferMin and RangeBufferMax at construction and again after each
    /// upgrade, then returned by getSuccessDistanceModifier.
    /// </summary>
    float m_rangeBuffer     = 1.0f;

    //------------------------------------------------------------------

    public AttackAIOnSight(AttackAIData data) 
        : base(data)
    {
        m_rangeBuffer = Deterministic.RandomFloat(Data.RangeBufferMin, Data.RangeBufferMax);
    }
    
    /// <summary>
    /// Draws a fresh random value even when the bounds did not change.
    /// </summary>
    public override void OnUpgradeApplied()
    {
        m_rangeBuffer = Deterministic.RandomFloat(Data.RangeBufferMin, Data.RangeBufferMax);
    }

    //------------------------------------------------------------------

    public override void update(Unit unit)
    {
        // Without a target AI, or while retreating when that is not allowed, the unit stops
        // preparing and does nothing else this frame.
        TargetAI targetAI = unit.AI.getTargetAI();
        if (targetAI == null)
        {
            m_preparingToAttack = false;
            return;
        }

        MoveAI moveAI = unit.AI.ActiveMoveAI;
        if (moveAI != null && moveAI.isRetreating() && !Data.CanAttackWhileRetreating)
        {
            m_preparingToAttack = false;
            return;
        }

        //----------------------------------------------------------

        Weapon weapon = unit.GetPrimaryWeapon();
        // With no primary weapon, m_preparingToAttack keeps its value.
        if (weapon == null)
            return;

        // Reloading, or a cooldown on a clip of at most one shot, ends the current attack, so the
        // next one must pass every start check. During a cooldown inside a larger clip the attack
        // stays under way.
        if (isBetweenAttacks(weapon))
        {
            m_preparingToAttack = false;
        }

        //----------------------------------------------------------

        Target target = targetAI.getAttackTarget();

        // A target in HoldAttack mode only clears the flag; no other branch runs, so nothing is
        // aimed or fired.
        if (target != null && target.HoldAttack)
        {
            m_preparingToAttack = false;
        }
        else
        {
            //--------------------------------------------------------------
            // quick outs
           
            if (Data.UseMinChargeIfHasLoS && target != null)
            {
                // A weapon already charged past its minimum with sight of the target is left alone
                // this frame: nothing is queued and no charge is cancelled.
                if (weapon.getFractionCharged() > weapon.Data.MinChargeToFire
                    && unit.hasLineOfSight(target.getTargetThing(), false, 0))
                {
                    return;
                }
            }
        
            // With MustCompleteAttack, an attack already under way is finished without the start
            // checks below, and it can still turn to track a live target.
            if (Data.MustCompleteAttack && m_preparingToAttack)
            {
                if (Data.AimWhileCompletingAttack)
                {
                    if (target != null)
                    {
                        LivingThing targetThing = target.getTargetThing();
                        if (targetThing != null && targetThing.isAlive())
                        {
                            float aim = getAimAngle(unit, targetThing, weapon);
                            // A fixed barrel turns the whole unit; otherwise only the barrel
                            // rotates.
                            if (weapon.Data.FixedBarrel)
                            {
                                unit.RotateInput(aim);
                            }
                            else
                            {
                                unit.RotateBarrelInput(aim);
                            }
                        }
                    }
                }

                if (unit.AI.ShouldEngageTarget == false && Data.HoldFireWhenDisengagedEvenIfStarted)
                {
                    // don't shoot if we've given up the chase!
                    return;
                }

                //----------------------------------------------------------
                // if we're unfinished, finish him
                attack(unit);
            }
            else
            {
                //----------------------------------------------------------
                if (!CanStartAttack(unit, target))
                {
                    // A charge is cancelled whenever a new attack may not start, so partial
                    // charges are not kept. Only a charge under way is cancelled here and below,
                    // so the last shot's sound plays on between attacks.
                    if (weapon.Charging) weapon.cancelCharge();
                    return;
                }

                // From here a new attack may start. If any later check fails, the frame ends with
                // the unit not preparing to attack.
                m_preparingToAttack = false;

                //----------------------------------------------------------

                if (target == null)
                {
                    return;
                }

                //----------------------------------------------------------

                LivingThing targetThing = target.getTargetThing();
                if (targetThing == null || targetThing.isAlive() == false)
                {
                    return;
                }

                //----------------------------------------------------------
                // aiming

                if (shouldAim(unit, targetThing, weapon))
                {
                    // The aim angle may lead a moving target; see getAimAngle.
                    float aim = getAimAngle(unit, targetThing, weapon);

                    if (weapon.Data.FixedBarrel)
                    {
                        unit.RotateInput(aim);
                    }
                    else
                    {
                        unit.RotateBarrelInput(aim);
                    }
                }

                //----------------------------------------------------------

                if (unit.AI.ShouldEngageTarget == false && Data.HoldFireWhenDisengaged)
                {
                    // don't shoot if we've given up the chase!
                    return;
                }

                // Aiming above still happens while reloading; only firing is skipped.
                if (Data.HoldFireWhileReloading && unit.GetPrimaryWeapon().isReloading())
                {
                    return;
                }

                // Each failing check from here on also cancels a charge under way, unlike the
                // hold-fire checks just above.
                if (unit.CanAttack(targetThing, Unit.CheckMovement.Yes, 1.0f) == false)
                {
                    if (weapon.Charging) weapon.cancelCharge();
                    return;
                }
            
                if (Data.RequiresLoS && unit.hasLineOfSight(targetThing) == false)
                {
                    if (weapon.Charging) weapon.cancelCharge();
                    return;
                }

                if (Data.RequiresHeadOnCamera)
                {
                    // The unit may fire only when the point returned by CalcOverheadLocation lies
                    // inside the camera's area.
                    Vector2 overheadLoc = unit.CalcOverheadLocation(1.5f);
                    if (!Camera.GetArea().Contains(overheadLoc))
                    {
                        if (weapon.Charging) weapon.cancelCharge();
                        return;
                    }
                }
        
                //----------------------------------------------------------
                // we waited for time and distance, we're good to go!

                attack(unit);
            }
        }
    }

    //------------------------------------------------------------------

    private bool shouldAim(Unit unit, LivingThing targetThing, Weapon weapon)
    {
        if (weapon.Data.FixedBarrel && unit.CanRotate() == false)
        {
            // if we're trying to fire from a fixed barrel, we need able to rotate our pod
            return false;
        }

        // OnlyAimAtDestination waits for arrival, unless the unit cannot move and so will never
        // arrive. Every test in this method blocks aiming by itself.
        if (Data.OnlyAimAtDestination && unit.IsAtDestination() == false && unit.CanMove())
        {
            return false;
        }

        if (Data.CanAttackWhileMoving == false && unit.IsMoving)
        {
            return false;
        } 

        if (Data.CanAimWhileStopped == false && unit.IsMoving == false)
        {
            return false;
        }

        if (Data.OnlyAimWhileStrafing && unit.IsStrafing == false)
        {
            return false;
        }

        MoveAI moveAI = unit.AI.ActiveMoveAI;
        // Example: at frame 100, a last rotation on frame 99 still blocks aiming (99 > 98), while
        // one on frame 98 does not.
        if (moveAI != null 
            && moveAI.Data.StopToRotate 
            && (unit.IsRotating || unit.LastRotationFrame > World.getFrame() - 2))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Aims straight at the target unless LeadTarget is set. In that case it aims at the intercept
    /// point for a projectile fired from the weapon's fire offset, and a NaN in either coordinate
    /// falls back to the direct angle.
    /// </summary>
    private float getAimAngle(Unit unit, LivingThing target, Weapon weapon)
    {
        float angleToTarget  = (float) Functions.GetAngle(unit.getLocation(), target.getLocation());
        
        if (Data.LeadTarget)
        {
            // find intercept point
            float tSpeed = target.GetPreviousSpeed();
            // A projectile Speed of zero or less falls back to MaxSpeed.
            float pSpeed = weapon.getProjectileData().Speed;
            if (pSpeed <= 0.0f)
                pSpeed = weapon.getProjectileData().MaxSpeed;

            Vector2 tVelocity    = target.Direction * new Vector2(1.0f, 1.0f) * tSpeed;
            Vector2 pStart       = unit.getLocation() + weapon.getFireOffset();

            Vector2 interceptVector = Functions.Intercept(pStart, pSpeed, target.getLocation(), tVelocity);

            if (!float.IsNaN(interceptVector.X) && !float.IsNaN(interceptVector.Y))
            {
                angleToTarget = (float) Functions.GetAngle(unit.getLocation(), interceptVector);
            }
        }
        
        return angleToTarget;
    }

    private bool isBetweenAttacks(Weapon weapon)
    {
        if (weapon.isReloading())
        {
            // still waiting to fire a full clip
            return true;
        }
        else if (weapon.Data.ClipSize <= 1)
        {
            if (weapon.isCoolingDown())
            {
                // firing non-bursts on a cooldown
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Fire is only queued on the arsenal; the flag marks an attack under way for the checks in
    /// update.
    /// </summary>
    private void attack(Unit unit)
    {
        m_preparingToAttack = true;
        m_lastAttackFrame = World.getFrame();

        unit.Arsenal.QueueWeaponFire(Weapon.SlotType.PRIMARY);
    }

    public override float getSuccessDistanceModifier()
    {
        return m_rangeBuffer;
    }
}

} // namespace




//----------------------------------------------------------------------

namespace FENRELIX.Code.Things.Units.AI
{

/// <summary>
/// Fires at the target AI's main target each time a random interval between IntervalMin and
/// IntervalMax has passed, with no aiming or line-of-sight checks of its own.
/// </summary>
public class AttackAIRandom : AttackAI
{

    private float m_nextAttackTime = 0.0f;

    //----------------------------------------------------------------------

    public AttackAIRandom(AttackAIData data) : base(data)
    {
        // The first attack is also delayed. For example, IntervalMin 1 and IntervalMax 3 put it
        // between 1 and 3 seconds after creation.
        m_nextAttackTime = World.ElapsedTime + Deterministic.RandomFloat(data.IntervalMin, data.IntervalMax);
    }

    //----------------------------------------------------------------------

    public override void update(Unit unit)
    {
        TargetAI targetAI = unit.AI.getTargetAI();
        if (targetAI == null)
        {
            m_preparingToAttack = false;
            return;
        }

        // Uses the main target from getTarget, not the attack target that AttackAIOnSight uses.
        LivingThing targetThing = targetAI.getTarget().getTargetThing();

        //----------------------------------------------------------
        // sanity check

        if (targetThing == null || targetThing.isAlive() == false)
        {
            // A missing or dead target leaves m_preparingToAttack as it was.
            return;
        }

        //----------------------------------------------------------

        if (unit.CanAttack() == false)
        {
            // The timer is not moved while attacking is blocked, so once the due time has passed,
            // the first frame on which CanAttack passes fires at once.
            m_preparingToAttack = false;
        }
        else if (World.isTimePast(m_nextAttackTime))
        {
            m_preparingToAttack = true;

            unit.Arsenal.QueueWeaponFire(Weapon.SlotType.PRIMARY);
            // The next time is counted from now rather than from the due time, so a late shot also
            // pushes back the one after it.
            m_nextAttackTime = World.ElapsedTime + Deterministic.RandomFloat(Data.IntervalMin, Data.IntervalMax);
        }
        else
        {
            m_preparingToAttack = false;
        }
    }

} // class

} // namespace
