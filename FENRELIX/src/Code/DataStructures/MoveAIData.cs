/*
 * Holds the tuning values of one unit movement behaviour as plain settable properties, filled from
 * data by the serialization helpers. The parameterless constructor sets the defaults that apply
 * when the data leaves a value out; every other number starts at zero and every flag false until
 * data sets it. The copy constructor instead takes all values from an existing instance through
 * GameDataReader.CopyFields.
 */
using System.Collections.Generic;
using FENRELIX.Code.Helpers.Serialization;

namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// One movement behaviour of a unit, read from a MoveAI element of its data. The name says
    /// when it is used ("NoTarget", "HasTarget", ...).
    /// </summary>
    public class MoveAIData
    {
        public string Name { get; set; }
        public MoveAlgorithm Algorithm { get; set; }
        public float SpeedFraction { get; set; }
        public bool StopToAttack { get; set; }
        public bool StopToRotate { get; set; }
        public bool StopWhenDisengaged { get; set; }
        public bool StopOnInvalidDestination { get; set; }
        public float DisengageTime { get; set; }
        public int MaxChasers { get; set; }
        public bool RequiresLoS { get; set; }
        public bool MoveWithoutPath { get; set; }
        public bool FinishAtGoal { get; set; }
        public bool StayOnCamera { get; set; }
        public float SuccessDistance { get; set; }
        public float TetherDistance { get; set; }
        public float TargetHeadingShift { get; set; }
        public float CrowdingDistance { get; set; }
        public float NeighborhoodDistance { get; set; }
        public float RandomTurnIntervalMin { get; set; }
        public float RandomTurnIntervalMax { get; set; }
        public float TurnDelayMin { get; set; }
        public float TurnDelayMax { get; set; }
        public float CoverSearchArea { get; set; }
        public float CoverSearchWhenDisengaged { get; set; }
        public float CoverSearchWhenReloading { get; set; }
        public float FlankDistanceWhenDisengaged { get; set; }
        public float OldTargetLocationWhenDisengaged { get; set; }
        public float RepathTargetMoveDistance { get; set; }
        public float RepathTimeout { get; set; }
        public float FailedPathfindTimeout { get; set; }
        public float NodeDistance { get; set; }
        public float NodeSuccessDistance { get; set; }
        public int NodeCountLimit { get; set; }
        public int SkippedNodeLimit { get; set; }
        public float LookAheadDistance { get; set; }
        public float LookBehindDistance { get; set; }
        public float AvoidLocationDistance { get; set; }
        public OnFailBehavior OnFailBehavior { get; set; }
        public List<string> RetreatFromProjectiles { get; set; }
        public List<string> RetreatFromUnits { get; set; }
        public float RetreatFromDistance { get; set; }
        public float RetreatToDistance { get; set; }
        public float RetreatDuration { get; set; }
        public float RetreatRecheckDuration { get; set; }

        public MoveAIData()
        {
            // Defaults for values a MoveAI element may leave out: SpeedFraction 1 keeps the full
            // speed, and the node success distance (16) is half the goal success distance (32).
            SpeedFraction = 1f;
            SuccessDistance = 32f;
            NodeDistance = 32f;
            NodeSuccessDistance = 16f;
            NodeCountLimit = 500;
            SkippedNodeLimit = 4;
            LookAheadDistance = 1000f;
            LookBehindDistance = 200f;
            RepathTimeout = 1f;
            FailedPathfindTimeout = 1f;
            // The retreat lists start empty rather than null, so code can add names to them or
            // enumerate them without a null check.
            RetreatFromProjectiles = new List<string>();
            RetreatFromUnits = new List<string>();
        }

        /// <summary>
        /// A copy each unit can change (by upgrades) without touching the shared data.
        /// </summary>
        public MoveAIData(MoveAIData original)
        {
            // This constructor does not chain to the parameterless one, so no default is set here;
            // every value, the two retreat lists included, comes from original through CopyFields.
            GameDataReader.CopyFields(this, original);
        }
    }
}
