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
        }

        /// <summary>
        /// Turns planning focus on (recording a path from here) or off.
        /// </summary>
        public void toggleFocus(bool on)
        {
            if (on) Path.StartPlanning(getLocation());
            else Path.Clear();
        }

        /// <summary>
        /// Drops the last planned attack, or the last planned location when there is none.
        /// </summary>
        public void undoPartialBehaviorRecord()
        {
            Path.UndoLast();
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
            if (player == null || player.GetNumLivingUnits() > 0) return;
            var screen = new GUI.DeathScreen(App.GetScreenManager());
            screen.ContinueWithoutLimiters.OnActivated = Player.RestartMap;
            screen.ContinueWithLimiters.OnActivated = Player.RestartMap;
            App.GetScreenManager().AddScreen(screen);
        }

        public override LifeStatus UpdateSelf(float elapsedSeconds)
        {
            LifeStatus status = base.UpdateSelf(elapsedSeconds);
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
