/*
 * Keeps every unit in static collections shared by all UnitManager instances. Create chooses Unit
 * or PlayerUnit, and Add files the unit in the list, the id map, the grid, the auto-lock set and
 * the world; Remove undoes those steps and disposes the unit. Update walks a copy of the list, so
 * dead units can be removed during the loop, and OnUnitMoved and MarkAllForUpdate keep the grid in
 * step with positions. The team and player-unit queries all scan s_units in creation order, so
 * their results and tie-breaks follow that order. Reset empties everything, including the
 * remembered first player unit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Owns every unit in the world: creates them (player units for data with player unit
    /// data), updates them, files them in the grid, removes the dead and answers the team and
    /// player-unit questions the rest of the game asks.
    /// </summary>
    public class UnitManager : ThingManager
    {
        /// <summary>
        /// Live units in creation order; every query scans this list. GetAll and getAll return this
        /// same list, not a copy.
        /// </summary>
        private static readonly List<Unit> s_units = new List<Unit>();
        /// <summary>
        /// Id lookup for Get. A later unit with the same Id overwrites the entry, and Remove drops
        /// the entry only while it still points at the unit being removed.
        /// </summary>
        private static readonly Dictionary<int, Unit> s_byId = new Dictionary<int, Unit>();
        /// <summary>
        /// Reused snapshot buffer for Update, so Remove can change s_units during the loop without
        /// breaking the enumeration.
        /// </summary>
        private static readonly List<Unit> s_updating = new List<Unit>();
        /// <summary>
        /// The first PlayerUnit added since the last Reset. Later player units never replace it,
        /// and Remove does not clear it, even after that unit dies.
        /// </summary>
        private static PlayerUnit s_originalPlayerUnit;

        /// <summary>
        /// Creates and registers a unit; its spawn weapon fires at once.
        /// </summary>
        public static Unit Create(UnitData data, Vector2 location, MapThing mapThing, List<string> groupNames)
        {
            // Whether PlayerUnitData is present is the only thing that decides the concrete type.
            Unit unit = data.PlayerUnitData != null ? new PlayerUnit(data, location, mapThing) : new Unit(data, location, mapThing);
            if (groupNames != null) unit.AddToGroup(groupNames);
            // Registration comes before the arsenal calls, so the unit is already in the list,
            // grid and world when its spawn weapon fires.
            Add(unit);
            unit.Arsenal.OnOwnerAdded();
            unit.Arsenal.onWorldStart();
            unit.Arsenal.fireOnSpawnWeapon();
            return unit;
        }

        private static void Add(Unit unit)
        {
            s_units.Add(unit);
            s_byId[unit.Id] = unit;
            PlayerUnit playerUnit = unit as PlayerUnit;
            if (playerUnit != null && s_originalPlayerUnit == null) s_originalPlayerUnit = playerUnit;
            // Runs after the unit is in s_units; JoinPartner skips the unit itself in its scan.
            if (playerUnit != null) JoinPartner(playerUnit);
            GridManager.UpdateUnit(unit);
            AddAutoLockable(unit);
            World.RegisterThing(unit);
        }

        /// <summary>
        /// Pairs a player unit with the player unit its data names as Partner, or with the one
        /// whose data names it: each becomes the other's Partner.
        /// </summary>
        private static void JoinPartner(PlayerUnit unit)
        {
            // Scans in creation order and stops at the first match, so among several candidates
            // the earliest created wins. An existing Partner on either side is overwritten.
            foreach (Unit other in s_units)
            {
                PlayerUnit partner = other as PlayerUnit;
                if (partner == null || partner == unit) continue;
                // A match works in either direction by data Name: A naming B as Partner, or B
                // naming A, is enough to pair them.
                if (unit.Data.PlayerUnitData.Partner == partner.Data.Name || partner.Data.PlayerUnitData.Partner == unit.Data.Name)
                {
                    unit.Partner = partner;
                    partner.Partner = unit;
                    return;
                }
            }
        }

        private static void Remove(Unit unit)
        {
            s_units.Remove(unit);
            // The identity check keeps a different unit that later took the same Id in the map.
            if (s_byId.ContainsKey(unit.Id) && s_byId[unit.Id] == unit) s_byId.Remove(unit.Id);
            GridManager.RemoveUnit(unit);
            RemoveAutoLockable(unit);
            // Disposal comes last, after the unit is out of the list, the grid and the auto-lock
            // set.
            unit.Dispose();
        }

        /// <summary>
        /// Refiles a unit in the grid after it moved.
        /// </summary>
        public static void OnUnitMoved(Unit unit)
        {
            // Units that are not registered, such as removed ones, are ignored, so a move does not
            // put them back into the grid.
            if (s_byId.ContainsKey(unit.Id)) GridManager.UpdateUnit(unit);
        }

        public override void Update(float elapsedSeconds)
        {
            s_updating.Clear();
            // Snapshot of the current units; units created during this pass are not updated until
            // the next frame.
            s_updating.AddRange(s_units);
            foreach (Unit unit in s_updating)
            {
                // Skips a unit that has already been disposed, whether earlier in this pass or
                // elsewhere.
                if (unit.IsDisposed) continue;
                // Removal needs both a DEAD status and isAlive false; a unit that reports DEAD
                // while still alive stays registered.
                if (unit.Update(elapsedSeconds) == LifeStatus.DEAD && !unit.isAlive()) Remove(unit);
            }
            // Clearing the buffer drops its references, so removed units are not kept by it.
            s_updating.Clear();
        }

        public override void GatherThingsToDraw(Dictionary<string, List<IRenderComponent>> drawLists)
        {
            foreach (Unit unit in s_units)
            {
                if (unit.isVisible()) World.AddToDrawList(unit, drawLists);
            }
        }

        public override void Reset()
        {
            // Iterates over an array copy because Remove edits s_units; each unit also leaves the
            // grid and the auto-lock set and is disposed.
            foreach (Unit unit in s_units.ToArray()) Remove(unit);
            s_units.Clear();
            // Also clears id entries that Remove left, such as an Id that two units shared.
            s_byId.Clear();
            s_originalPlayerUnit = null;
        }

        public static Unit Get(int id)
        {
            Unit unit;
            // Returns null for an unknown or removed id.
            return s_byId.TryGetValue(id, out unit) ? unit : null;
        }

        public static List<Unit> GetAll()
        {
            // Callers that modify the returned list change the manager's own list.
            return s_units;
        }

        public static List<Unit> getAll()
        {
            return s_units;
        }

        public static void MarkAllForUpdate()
        {
            // Sends every unit back through GridManager and flags its sort score as changed,
            // whether or not it moved.
            foreach (Unit unit in s_units)
            {
                GridManager.UpdateUnit(unit);
                unit.MarkSortScoreChanged();
            }
        }

        #region Teams

        public static List<Unit> GetFriendlyUnits(Unit unit)
        {
            List<Unit> result = new List<Unit>();
            // The loop does not exclude unit, so unit itself may appear in the result.
            foreach (Unit other in s_units)
            {
                if (other.isAlive() && other.HasSameTeam(unit)) result.Add(other);
            }
            return result;
        }

        public static List<Unit> GetUnfriendlyUnits(Unit unit)
        {
            List<Unit> result = new List<Unit>();
            foreach (Unit other in s_units)
            {
                // A null unit makes every living unit count as unfriendly, so ENEMIES with no
                // owner returns all living units.
                if (other.isAlive() && (unit == null || !other.HasSameTeam(unit))) result.Add(other);
            }
            return result;
        }

        /// <summary>
        /// The living units that stand in the given relation to owner.
        /// </summary>
        public static List<Unit> GetByAllegiance(Unit owner, Allegiance allegiance)
        {
            switch (allegiance)
            {
                case Allegiance.ENEMIES:
                    return GetUnfriendlyUnits(owner);
                case Allegiance.FRIENDS:
                    return GetFriendlyUnits(owner);
                case Allegiance.PLAYER:
                    // PLAYER uses the type test, not the team, so PlayerUnits count whatever their
                    // team.
                    return s_units.FindAll(u => u.isAlive() && u is PlayerUnit);
                case Allegiance.NEUTRAL:
                    // NEUTRAL means any team other than the two team constants.
                    return s_units.FindAll(u => u.isAlive() && u.Team != Unit.PLAYER_TEAM && u.Team != Unit.ENEMY_TEAM);
                default:
                    // Any other allegiance value returns every living unit.
                    return s_units.FindAll(u => u.isAlive());
            }
        }

        #endregion

        #region Player units

        public static List<PlayerUnit> GetPlayerControlled()
        {
            List<PlayerUnit> result = new List<PlayerUnit>();
            // Includes dead PlayerUnits; callers check isAlive themselves where it matters.
            foreach (Unit unit in s_units)
            {
                PlayerUnit playerUnit = unit as PlayerUnit;
                if (playerUnit != null) result.Add(playerUnit);
            }
            return result;
        }

        public static PlayerUnit getOriginalPlayerUnit()
        {
            return s_originalPlayerUnit;
        }

        private static bool BelongsTo(PlayerUnit unit, int playerIndex)
        {
            // Data indexes are one-based and playerIndex is zero-based, so data index 2 belongs to
            // playerIndex 1. A data index of zero or less, or no PlayerUnitData, makes the unit
            // belong to every player.
            return unit.Data.PlayerUnitData == null || unit.Data.PlayerUnitData.PlayerIndex == playerIndex + 1 || unit.Data.PlayerUnitData.PlayerIndex <= 0;
        }

        private static bool IsControlledByOther(PlayerUnit unit, Player player)
        {
            foreach (Player other in PlayerManager.Players)
            {
                // player is the one to leave out. Passing null makes any player's ActiveUnit
                // count, which is what GetAvailablePlayerUnit does.
                if (other != null && other != player && other.ActiveUnit == unit) return true;
            }
            return false;
        }

        /// <summary>
        /// A living player unit of that player (zero-based index) that no player controls yet.
        /// </summary>
        public static PlayerUnit GetAvailablePlayerUnit(int playerIndex)
        {
            foreach (PlayerUnit unit in GetPlayerControlled())
            {
                if (unit.isAlive() && BelongsTo(unit, playerIndex) && !IsControlledByOther(unit, null)) return unit;
            }
            return null;
        }

        /// <summary>
        /// The next (or previous) living unit of the same player after current in creation
        /// order, skipping units other players control; current when there is no other.
        /// </summary>
        public static PlayerUnit CyclePlayerUnit(PlayerUnit current, bool forward)
        {
            List<PlayerUnit> candidates = GetCycleable(current, true);
            // Count is zero only when current is null, because GetCycleable adds current whenever
            // includeSelf is true.
            if (candidates.Count == 0) return current;
            int index = candidates.IndexOf(current);
            // A current that is not registered falls back to the first candidate.
            if (index < 0) return candidates[0];
            // Adding Count before the modulo keeps the result non-negative when stepping back from
            // 0: with 3 candidates, (0 - 1 + 3) % 3 = 2, the last one.
            int next = (index + (forward ? 1 : -1) + candidates.Count) % candidates.Count;
            return candidates[next];
        }

        private static List<PlayerUnit> GetCycleable(PlayerUnit current, bool includeSelf)
        {
            List<PlayerUnit> result = new List<PlayerUnit>();
            if (current == null) return result;
            Player player = current.GetPlayer();
            // A unit with no Player is treated as player index 0.
            int index = player != null ? player.Index : 0;
            foreach (PlayerUnit unit in GetPlayerControlled())
            {
                // The conditional binds looser than &&. Current is included by includeSelf alone,
                // whatever its state; every other unit must be alive, belong to the player and not
                // be another player's active unit.
                if (unit == current ? includeSelf : unit.isAlive() && BelongsTo(unit, index) && !IsControlledByOther(unit, player)) result.Add(unit);
            }
            return result;
        }

        public static int NumCycleablePlayerUnits(PlayerUnit current, bool includeSelf)
        {
            return GetCycleable(current, includeSelf).Count;
        }

        /// <summary>
        /// The other unit of the same player lying closest to the direction angle from current.
        /// </summary>
        public static PlayerUnit GetPlayerUnitInDirection(PlayerUnit current, float angle)
        {
            PlayerUnit best = null;
            float bestArc = float.MaxValue;
            foreach (PlayerUnit unit in GetCycleable(current, false))
            {
                // Compares the requested angle with the bearing to each candidate. The strict <
                // keeps the earlier unit on ties, and the result is null when no other unit
                // qualifies.
                float arc = Functions.arcDistance(angle, Functions.GetAngle(current.getLocation(), unit.getLocation()));
                if (arc < bestArc)
                {
                    bestArc = arc;
                    best = unit;
                }
            }
            return best;
        }

        public static bool IsValidControlTarget(Player player, LivingThing target)
        {
            PlayerUnit unit = target as PlayerUnit;
            // Rejects the player's own active unit as well as units another player holds.
            return unit != null && unit.isAlive() && unit != player.ActiveUnit && BelongsTo(unit, player.Index) && !IsControlledByOther(unit, player);
        }

        /// <summary>
        /// The lowest stamina among that player's living units, with the maximum in maxStamina.
        /// </summary>
        public static float GetLowestStamina(int playerIndex, out float maxStamina)
        {
            float lowest = float.MaxValue;
            maxStamina = 0f;
            foreach (PlayerUnit unit in GetPlayerControlled())
            {
                if (!unit.isAlive() || !BelongsTo(unit, playerIndex)) continue;
                // maxStamina comes from the unit with the lowest stamina, not from the largest
                // maximum; on ties the earliest created unit wins.
                if (unit.Stamina < lowest)
                {
                    lowest = unit.Stamina;
                    maxStamina = unit.Data.MaxStamina;
                }
            }
            // With no living unit for that player the result is 0, and maxStamina stays 0.
            return lowest == float.MaxValue ? 0f : lowest;
        }

        public static float GetLowestStaminaFraction(int playerIndex)
        {
            float maxStamina;
            float lowest = GetLowestStamina(playerIndex, out maxStamina);
            // A zero maximum, including the case of no units, reports a full 1 instead of dividing
            // by zero.
            return maxStamina > 0 ? lowest / maxStamina : 1f;
        }

        public static bool IsAnyonePlanning(PlayerUnit except)
        {
            foreach (PlayerUnit unit in GetPlayerControlled())
            {
                // Dead player units are checked too, since no isAlive test is made.
                if (unit != except && unit.Path.IsPlanning) return true;
            }
            return false;
        }

        public static bool IsAnyoneExecuting()
        {
            foreach (PlayerUnit unit in GetPlayerControlled())
            {
                if (unit.Path.IsExecuting) return true;
            }
            return false;
        }

        #endregion
    }
}
