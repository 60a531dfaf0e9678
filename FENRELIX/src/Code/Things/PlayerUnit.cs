using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A unit a player can control. Input goes through its PlayerUnitInput; it also carries the
    /// ball passing, upgrades, fidgets, the recorded planning path and the history of where it
    /// was told to move.
    /// </summary>
    public class PlayerUnit : Unit
    {
        private const float FIDGET_DELAY_MIN = 6f;
        private const float FIDGET_DELAY_MAX = 12f;
        private const int MOVE_HISTORY_LENGTH = 120;

        private readonly PlayerUnitInput m_input;
        private readonly List<string> m_upgradeNames = new List<string>();
        private readonly Queue<KeyValuePair<float, Vector2>> m_moveHistory = new Queue<KeyValuePair<float, Vector2>>();
        private float m_nextFidgetTime;
        private Vector2 m_passFrom;
        private float m_passFromZ;
        private float m_passElapsed;
        private int m_attacksPlayed;
        private bool m_focusWalking;

        public bool IsPassing { get; set; }
        public bool ForceInput { get; set; }
        public bool CameraTrackZ { get; set; }
        public float LastActiveTime { get; set; }
        public Weapon LastWeaponFired { get; set; }
        public int StaminaReloadCue { get; set; }
        public float VerticalRotation { get; set; }
        public float CosmeticAngle { get; private set; }
        public int FocusPlaybackIndex { get; set; }
        public object AttachedLua { get; set; }
        public PlayerUnit Partner { get; set; }
        public RecordedPath Path { get; private set; }
        public float Stamina { get; set; }

        public PlayerUnit(UnitData data, Vector2 location, MapThing mapThing) : base(data, location, mapThing)
        {
            Team = PLAYER_TEAM;
            CameraTrackZ = true;
            Path = new RecordedPath();
            m_input = new PlayerUnitInput(this);
            MaskHueRGB = data.PlayerUnitData != null ? data.PlayerUnitData.TeamColor : Color.White;
            Stamina = data.MaxStamina;
            SetNextFidgetTime();
        }

        public float Angle
        {
            get { return getAngle(); }
        }

        public string getName()
        {
            return GetName();
        }

        #region Player and input

        /// <summary>
        /// The player controlling this unit, or else the player its data assigns it to.
        /// </summary>
        public override Player GetPlayer()
        {
            Player assigned = null;
            int index = Data.PlayerUnitData != null ? Data.PlayerUnitData.PlayerIndex : 1;
            foreach (Player player in PlayerManager.Players)
            {
                if (player == null) continue;
                if (player.ActiveUnit == this) return player;
                if (player.PlayerIndex == index) assigned = player;
            }
            return assigned;
        }

        public Player getPlayer()
        {
            return GetPlayer();
        }

        public bool IsInputEnabled()
        {
            Player player = GetPlayer();
            return isAlive() && player != null && player.AllowInput && player.InputBlocks.Count == 0;
        }

        public void HandleInput(float elapsedSeconds, InputHandler input)
        {
            if (isAlive()) m_input.HandleInput(elapsedSeconds, input);
            else m_input.HandleDeathInput(elapsedSeconds, input);
        }

        public void HandleNoInput()
        {
            m_input.HandleNoInput();
        }

        public LivingThing GetLastMouseOverTarget()
        {
            return m_input.LastMouseoverTarget;
        }

        public Vector2 GetMoveTarget()
        {
            return m_input.MoveTarget;
        }

        public bool WasMoveTargeSetByScript()
        {
            return m_input.MoveTargetSetByScript;
        }

        public bool wasMoveTargeSetByScript()
        {
            return WasMoveTargeSetByScript();
        }

        /// <summary>
        /// A player's unit aims at its lock target, then its manual attack target.
        /// </summary>
        public override LivingThing GetTargetThing()
        {
            if (m_input.LockTarget != null && m_input.LockTarget.isAlive()) return m_input.LockTarget;
            LivingThing attack = m_input.AttackTarget.getTargetThing();
            return attack ?? base.GetTargetThing();
        }

        public override Vector2 GetTargetLocation()
        {
            LivingThing target = GetTargetThing();
            if (target != null) return target.getLocation();
            Vector2 location = m_input.AttackTarget.getLocation();
            return location != Vector2.Zero ? location : base.GetTargetLocation();
        }

        #endregion

        #region Movement

        public void MoveInput(float angle, float speedFraction, bool strafing, float elapsedSeconds)
        {
            MoveInput(angle, speedFraction, strafing);
            if (!strafing) SetGoalAngle(angle);
        }

        public void moveInput(float angle, float speedFraction, bool strafing)
        {
            MoveInput(angle, speedFraction, strafing, 0f);
        }

        /// <summary>
        /// Player move to a point; remembers the order for GetOldMoveLocation.
        /// </summary>
        public void MoveInput(Vector2 destination, float speedFraction, bool strafing, float elapsedSeconds, bool includeStopped)
        {
            IsStrafing = strafing;
            MoveInput(destination, speedFraction, includeStopped);
            RecordMoveLocation(destination);
        }

        private void RecordMoveLocation(Vector2 destination)
        {
            m_moveHistory.Enqueue(new KeyValuePair<float, Vector2>(World.ElapsedTime, destination));
            while (m_moveHistory.Count > MOVE_HISTORY_LENGTH) m_moveHistory.Dequeue();
        }

        /// <summary>
        /// Where the unit was heading secondsAgo, or its current location if there is no order
        /// that old.
        /// </summary>
        public Vector2 GetOldMoveLocation(float secondsAgo)
        {
            float time = World.ElapsedTime - secondsAgo;
            Vector2 result = getLocation();
            foreach (KeyValuePair<float, Vector2> entry in m_moveHistory)
            {
                if (entry.Key > time) break;
                result = entry.Value;
            }
            return result;
        }

        public void stop()
        {
            StopMoving();
            cancelWeaponActivity();
            m_input.Reset();
        }

        /// <summary>
        /// Plays the move animation while moving and the idle one while still; strafing keeps
        /// facing the goal angle.
        /// </summary>
        public void ControlAnimations(float speedFraction, float angle, bool strafing)
        {
            IsStrafing = strafing;
            string wanted = IsMoving && speedFraction > 0 ? Data.MoveGraphic : Data.IdleGraphic;
            if (!string.IsNullOrEmpty(wanted) && getAnimationName() != wanted && IsPlayingIdleOrMoveAnimation())
            {
                SetAnimation(wanted, false, false);
            }
        }

        public bool IsPlayingIdleOrMoveAnimation()
        {
            string name = getAnimationName();
            return name == m_defaultGraphic || name == Data.IdleGraphic || name == Data.MoveGraphic || string.IsNullOrEmpty(name);
        }

        public void SetNextFidgetTime()
        {
            m_nextFidgetTime = World.ElapsedTime + Deterministic.RandomFloat(FIDGET_DELAY_MIN, FIDGET_DELAY_MAX);
        }

        #endregion

        #region Weapons and upgrades

        public Weapon getEquippedWeapon(int slot)
        {
            return Arsenal.getEquippedWeapon(slot);
        }

        public Weapon getPrimaryWeapon()
        {
            return GetPrimaryWeapon();
        }

        public Weapon GetWeapon(string name, int slot)
        {
            Weapon weapon = Arsenal.getEquippedWeapon(slot);
            return weapon != null && weapon.getName() == name ? weapon : GetWeapon(name);
        }

        public Weapon GetContinuousWeapon()
        {
            return Arsenal.ContinuousWeapon;
        }

        /// <summary>
        /// The weapon in the slot the player's reticle follows.
        /// </summary>
        public Weapon GetReticleWeapon()
        {
            Player player = GetPlayer();
            Weapon.SlotType slot = player != null ? player.ReticleSlot : Weapon.SlotType.PRIMARY;
            return Arsenal.getEquippedWeapon(slot) ?? GetPrimaryWeapon();
        }

        public Weapon getReticleWeapon()
        {
            return GetReticleWeapon();
        }

        public bool isWeaponAllowed(string weaponName)
        {
            return Arsenal.hasWeapon(weaponName);
        }

        public bool isWeaponAllowed(Weapon.SlotType slot)
        {
            return Arsenal.getEquippedWeapon(slot) != null;
        }

        public bool isAllowedToAttack()
        {
            return IsAllowedToAttack();
        }

        public void dropWeapon(string name, int slot)
        {
            Arsenal.dropWeapon(name, slot);
        }

        public void cancelWeaponActivity()
        {
            Arsenal.cancelAllWeaponCharges();
            Arsenal.cancelAllFireRequests();
            TriggerLockedWeapon = null;
        }

        public UpgradeData getUpgradeData(string name)
        {
            return Data.getUpgradeData(name);
        }

        public void applyUpgrade(string upgradeName, int rank)
        {
            if (!m_upgradeNames.Contains(upgradeName)) m_upgradeNames.Add(upgradeName);
            Arsenal.upgradeWeapons(upgradeName);
        }

        public void RemoveUpgradeName(string upgradeName)
        {
            m_upgradeNames.Remove(upgradeName);
        }

        /// <summary>
        /// Clears every weapon upgrade and applies the unit's list again.
        /// </summary>
        public void RebuildUpgrades()
        {
            Arsenal.clearUpgrades();
            foreach (string name in m_upgradeNames) Arsenal.upgradeWeapons(name);
        }

        public bool CanFocus()
        {
            return isAlive() && !IsPassing;
        }

        public bool CanUse()
        {
            return isAlive() && Status.CanMove && !IsPassing;
        }

        public void Use(Thing thing, bool doFx)
        {
            if (thing != null && thing.Interaction != null) thing.Interaction.use(this, doFx);
        }

        public float getHealthMeterFraction()
        {
            return getHealthFraction();
        }

        #endregion

        #region Ball

        /// <summary>
        /// Starts a pass of the ball from a point and height to this unit, lasting PassTime.
        /// </summary>
        public void SetPass(Vector2 from, float fromZ, Thing ball, object path)
        {
            m_passFrom = from;
            m_passFromZ = fromZ;
            m_passElapsed = 0f;
            IsPassing = true;
            if (ball != null) ball.AttachTo(this, Vector2.Zero);
        }

        public float GetPassFraction()
        {
            if (!IsPassing) return 1f;
            return Data.PassTime > 0 ? MathHelper.Clamp(m_passElapsed / Data.PassTime, 0f, 1f) : 1f;
        }

        /// <summary>
        /// Moves a passed ball along its flight to this unit; the pass ends when it arrives.
        /// </summary>
        public void UpdateBall(Thing ball, float elapsedSeconds)
        {
            m_passElapsed += elapsedSeconds;
            float fraction = GetPassFraction();
            float angle;
            float targetZ = getZLocation() + ball.GetAttachmentZTarget(out angle, IsAirborne());
            ball.SetLocation(Vector2.Lerp(m_passFrom, getLocation(), fraction));
            float arc = (float)Math.Sin(fraction * Math.PI) * 40f;
            ball.ShiftZLocation(MathHelper.Lerp(m_passFromZ, targetZ, fraction) + arc - ball.getZLocation(), true);
            if (fraction >= 1f) IsPassing = false;
        }

        #endregion

        public Weapon getDefaultWeapon(Weapon.SlotType slot)
        {
            return Arsenal.getDefaultWeapon(slot);
        }

        /// <summary>
        /// Adds the named weapon in slot, replacing that slot's default.
        /// </summary>
        public void pickupWeapon(string weaponName, Weapon.SlotType slot)
        {
            Weapon weapon = Weapon.Create(weaponName, this);
            if (weapon != null) Arsenal.pickupWeapon(weapon, slot);
        }

        public void refillAllWeaponAmmo()
        {
            Arsenal.RefillAllAmmo();
        }

        /// <summary>
        /// Exchanges the weapons of two slots.
        /// </summary>
        public void swapSlots(int slotA, int slotB)
        {
            Weapon a = Arsenal.getEquippedWeapon(slotA);
            Weapon b = Arsenal.getEquippedWeapon(slotB);
            if (a != null) a.SetSlot((Weapon.SlotType)slotB);
            if (b != null) b.SetSlot((Weapon.SlotType)slotA);
            if (b != null) Arsenal.equipWeapon(b);
            if (a != null) Arsenal.equipWeapon(a);
        }

        public void stopMoving()
        {
            StopMoving();
        }

        /// <summary>
        /// Also drops the input's move target, so a unit that arrived or was stopped does not
        /// keep circling the old target and takes the next click.
        /// </summary>
        public override void StopMoving()
        {
            base.StopMoving();
            if (m_input != null) m_input.StopMoving();
        }

        /// <summary>
        /// A click on the HUD: it must not count as a move order, so the current one is dropped.
        /// </summary>
        public void setHudClick()
        {
            m_input.Reset();
            Player player = GetPlayer();
            if (player != null) player.RequireMoveRelease = true;
        }

        /// <summary>
        /// The focus cycle's button: with no focus, starts planning a path from here (NONE to
        /// PLANNING); while planning, plays the plan back (PLANNING to EXECUTING), or drops it
        /// when it is empty or cancel is set (back to NONE).
        /// </summary>
        public void toggleFocus(bool cancel)
        {
            Player player = GetPlayer();
            if (player == null) return;
            if (player.FocusMode == Player.FocusPhase.NONE)
            {
                StopMoving();
                Path.StartPlanning(getLocation());
                player.FocusMode = Player.FocusPhase.PLANNING;
            }
            else if (player.FocusMode == Player.FocusPhase.PLANNING && (cancel || !Path.hasAnyPath()))
            {
                foreach (RecordedPath.Attack attack in Path.Attacks) Stamina += attack.UndoStamina;
                Path.Clear();
                player.FocusMode = Player.FocusPhase.NONE;
            }
            else if (player.FocusMode == Player.FocusPhase.PLANNING)
            {
                Path.StartExecuting();
                FocusPlaybackIndex = 0;
                m_attacksPlayed = 0;
                m_focusWalking = false;
                player.FocusMode = Player.FocusPhase.EXECUTING;
            }
        }

        /// <summary>
        /// Plans an attack with the weapon at target from the last planned location; it spends
        /// the weapon's stamina cost, which an undo gives back.
        /// </summary>
        public void PlanAttack(Weapon weapon, Vector2 target, LivingThing targetThing)
        {
            int index = Path.Locations.Count - 1;
            Vector2 from = Path.Locations[index];
            float cost = weapon.Data.StaminaCost;
            Stamina -= cost;
            Path.Attacks.Add(new RecordedPath.Attack { WeaponName = weapon.getName(), LocationIndex = index, UndoStamina = cost, CurrentLocation = from,
                TargetLocation = target, TargetThing = targetThing, Angle = Functions.GetAngle(from, target), NumProjectiles = weapon.Data.NumProjectiles });
        }

        /// <summary>
        /// Drops the last planned attack (giving back its stamina), or the last planned location
        /// when there is none.
        /// </summary>
        public void undoPartialBehaviorRecord()
        {
            int attacks = Path.Attacks.Count;
            RecordedPath.Attack last = attacks > 0 ? Path.Attacks[attacks - 1] : null;
            Path.UndoLast();
            if (Path.Attacks.Count < attacks) Stamina += last.UndoStamina;
        }

        /// <summary>
        /// One frame of the plan's playback: the attacks planned at the location reached fire in
        /// turn (each waits for its weapon), then the unit walks to the next location. After the
        /// last one the player recovers (EXECUTING to RECOVERING).
        /// </summary>
        private void UpdateFocusPlayback()
        {
            if (m_focusWalking)
            {
                if (!IsAtDestination() && IsMoving) return;
                m_focusWalking = false;
                Path.AdvancePlayback();
                FocusPlaybackIndex = Path.PlaybackIndex;
            }
            while (m_attacksPlayed < Path.Attacks.Count && Path.Attacks[m_attacksPlayed].LocationIndex <= Path.PlaybackIndex)
            {
                RecordedPath.Attack attack = Path.Attacks[m_attacksPlayed];
                Weapon weapon = GetWeapon(attack.WeaponName);
                if (weapon != null && (weapon.isCoolingDown() || weapon.isReloading() || Arsenal.GetFirstWeaponQueued() != null)) return;
                if (weapon != null)
                {
                    SetGoalAngle(attack.Angle);
                    weapon.setTarget(attack.TargetLocation);
                    Arsenal.QueueWeaponFire(weapon, true, attack.Angle);
                }
                m_attacksPlayed++;
            }
            if (Path.PlaybackIndex < Path.Locations.Count - 1)
            {
                MoveInput(Path.Locations[Path.PlaybackIndex + 1], 1f, true);
                m_focusWalking = true;
            }
            else if (Arsenal.GetFirstWeaponQueued() == null)
            {
                Path.Clear();
                Player player = GetPlayer();
                if (player != null && player.FocusMode == Player.FocusPhase.EXECUTING) player.FocusMode = Player.FocusPhase.RECOVERING;
            }
        }

        public void scaleInDecal(float duration)
        {
            AdjustArgs args = new AdjustArgs(1f, duration, true, 0, 0, 0f);
            Body.AdjustScale(ref args);
        }

        public void scaleOutDecal(float duration)
        {
            AdjustArgs args = new AdjustArgs(0f, duration, true, 0, 0, 1f);
            Body.AdjustScale(ref args);
        }

        /// <summary>
        /// When the player has no living unit left the death screen opens; either of its
        /// continue buttons restarts the map.
        /// </summary>
        public override void OnLifeDepleted(Unit source)
        {
            base.OnLifeDepleted(source);
            Player player = GetPlayer();
            if (player != null && (Path.IsPlanning || Path.IsExecuting)) player.FocusMode = Player.FocusPhase.NONE;
            Path.Clear();
            // Units dying together open one death screen.
            if (player == null || player.GetNumLivingUnits() > 0 || App.GetScreenManager().HasScreen(typeof(GUI.DeathScreen))) return;
            var screen = new GUI.DeathScreen(App.GetScreenManager());
            screen.ContinueWithoutLimiters.OnActivated = Player.RestartMap;
            screen.ContinueWithLimiters.OnActivated = Player.RestartMap;
            App.GetScreenManager().AddScreen(screen);
        }

        public override LifeStatus UpdateSelf(float elapsedSeconds)
        {
            LifeStatus status = base.UpdateSelf(elapsedSeconds);
            Player focusPlayer = GetPlayer();
            if (Path.IsExecuting && isAlive()) UpdateFocusPlayback();
            else if (focusPlayer != null && focusPlayer.FocusMode == Player.FocusPhase.RECOVERING && focusPlayer.ActiveUnit == this && !UnitManager.IsAnyoneExecuting())
            {
                // Recovered: the stamina spent on the plan is back.
                Stamina = Data.MaxStamina;
                focusPlayer.FocusMode = Player.FocusPhase.NONE;
            }
            CosmeticAngle = getAngle();
            if (m_thingData != null && !string.IsNullOrEmpty(m_thingData.FidgetGraphic) && World.isTimePast(m_nextFidgetTime) && !IsMoving)
            {
                SetAnimation(m_thingData.FidgetGraphic, false, true);
                SetNextFidgetTime();
            }
            return status;
        }

        public override string ToShortString()
        {
            return "PlayerUnit " + base.ToShortString();
        }
    }
}
