/*
 * Links one player slot to the unit it controls. It picks and swaps the active player unit, turns
 * input into passes, use actions and unit movement, finds nearby or cursor-pointed things to use,
 * and merges rumble requests into one controller vibration. HandleInput and Update are the
 * per-frame entry points. HandleInput may set PassTarget and IsPassing, which DoPass then carries
 * over several frames until the unit faces its target, while Update refreshes UseTarget through
 * UpdateUse and FindUseableThing. Rumble requests only raise per-frame maxima, which UpdateRumble
 * sends and then zeroes. OnWorldReset clears per-map state, and PostLoad picks an available unit
 * afterwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Network;
using FENRELIX.Code.Things;

using NLua;

using System;
using System.Collections.Generic;

namespace FENRELIX.Code.Players {

	//	----------------------------------------------------------------------------

	public partial class Player {

		//	----------------------------------------------------------------------------

		public const float NoAngleSearch = -999999.0f;

		public int[] DraftPicks = new int[ 3 ];

		/// <summary>
		/// Selects which pad gets rumble and light-bar changes, which PlayerUI and cursor are used,
		/// and whether the mouse-only paths run: hot swap, portrait passing and cursor searches all
		/// require it to equal InputHandler.MouseControllerIndex.
		/// </summary>
		public Microsoft.Xna.Framework.ControllerIndex	ControllerIndex { get; set; }

		/// <summary>
		/// One-based number derived from Index, e.g. Index 1 gives 2. ToString reports it.
		/// </summary>
		public int		PlayerIndex {
			get {
				return this.Index + 1;
			}
		}
		public int		Index { get; private set; }			// zero-based index, Player 1 is Index0, Player 2 is Index1...)
		public string	Name { get; set;}

		public int		WinStreak { get; set; }

		/// <summary>
		/// Weapon slot the reticle aims with. AutoSelectWeaponSlot overwrites it when the active
		/// unit has no reticle weapon, and OnWorldReset sets it to SECONDARY even though it starts
		/// as PRIMARY.
		/// </summary>
		public Weapon.SlotType		ReticleSlot = Weapon.SlotType.PRIMARY;
		/// <summary>
		/// World time of the last ReticleSlot change by AutoSelectWeaponSlot. float.MaxValue means
		/// it has not been set since construction or the last world reset.
		/// </summary>
		public float				ReticleSlotSetTime = float.MaxValue;

		public PlayerUnit	ActiveUnit { get; private set; }					// The unit currently being controlled by this player

		public PlayerUnit	PassTarget { get; private set; }					// The unit this player wants to pass to

		public bool			IsPassing { get; set; }								// This player has given a pass input request

		public bool			RequireMoveRelease { get; set; }					// This player must release the left stick or w/a/s/d before trying to pass?

		public LivingThing	LockedAttackTarget { get; set; }					// The reticle weapon is locked onto this thing

		public Thing		UseTarget { get; private set; }						// Closest useable to activeunit this player can activate

		public Thing		AutoUseTarget { get; set; }							// Player has queued this thing for auto interaction
		public PlayerAI		AI { get; private set; }							// Player AI

		private bool		_allowInput = false;
		/// <summary>
		/// The getter returns false whenever InputBlocks has any entry, so restoring input needs
		/// the blocks cleared as well as the flag set. The setter stores the flag and, if a unit is
		/// active, scales its decal in or out; setting false also halts the unit so it does not
		/// keep its last move.
		/// </summary>
		public bool			AllowInput {										// Allows this player to input (controll their active unit)
			get {
				if( this.InputBlocks.Count > 0 ) {
					return false;
				}

				return this._allowInput;
			}
			set {
				this._allowInput = value;

				// With no active unit only the flag is stored. A unit assigned later through
				// SetActiveUnit does not get the decal change or the stop replayed.
				if( this.ActiveUnit != null ) {
					if( this._allowInput == true ) {
						this.ActiveUnit.scaleInDecal( 0.2f );
					}
					else  {
						this.ActiveUnit.scaleOutDecal( 0.2f );
						this.ActiveUnit.StopMoving();
					}
				}
			}
		}

		public bool			IsConnected { get; private set; }					// Is Host, or connected to a remote host?

		public bool			WasAnyInputGiven { get; private set; }				// Any Input Given This Input Cycle?

		/// <summary>
		/// JumpInput and SprintInput are overwritten on every HandleInput call from
		/// input.WasPressed, so they only reflect the latest frame handled.
		/// </summary>
		public bool			JumpInput { get; set; }
		public bool			SprintInput { get; set; }

		public Vector2		CursorLocation { get; private set; }				// Current cursor location (isn't used for keyboard / gamepad)

		/// <summary>
		/// Keyed by string so separate callers can each add and remove their own block. Adding the
		/// same key twice leaves one entry, so one Remove lifts it. OnWorldReset clears every key.
		/// </summary>
		public HashSet<string>	InputBlocks = new HashSet<string>();			// Unit input not allowed if this has any entries

		//	----------------------------------------------------------------------------

		private struct RumbleRequest {

			/// <summary>
			/// Intensities are stored raw. The config check, pad multiplier and clamp are applied
			/// by RequestRumble each frame the request is replayed.
			/// </summary>
			public float LeftIntensity { get; set; }
			public float RightIntensity { get; set; }
			/// <summary>
			/// Absolute time on the ScreenManager clock, not a duration. UpdateRumble compares it
			/// with ScreenManager.isTimePast.
			/// </summary>
			public float EndTime { get; set; }

		} //	RumbleRequest

		/// <summary>
		/// Scratch list reused by UpdateRumble. Expired requests are removed after the foreach over
		/// _rumbleRequests, because a List cannot be changed while it is being enumerated.
		/// </summary>
		private List< RumbleRequest >	_rumbleRequestsToDelete = new List< RumbleRequest >();

		//	----------------------------------------------------------------------------

		private float	_leftRumbleFraction = 0.0f;
		/// <summary>
		/// These two fields collect rumble for the current frame. RequestRumble keeps the largest
		/// value asked for, and UpdateRumble sends the pair and resets both to zero. A one-shot
		/// RequestRumble therefore lasts one frame unless it is requested again.
		/// </summary>
		private float	_rightRumbleFraction = 0.0f;

		/// <summary>
		/// Persistent requests are replayed into RequestRumble on every UpdateRumble until their
		/// EndTime has passed.
		/// </summary>
		private List< RumbleRequest >	_rumbleRequests = new List< RumbleRequest >();

		//	----------------------------------------------------------------------------

		//	========================================
		//	Static Interface
		//	========================================

		//	----------------------------------------------------------------------------

		/// <summary>
		/// Reset Map
		/// </summary>
		public static void RestartMap() {
			// Script updates are stopped and the non-gameplay screens removed before the world is
			// reset, so scripts are not ticked while the map is torn down.
			ScriptManager.StopUpdates();
			App.GetScreenManager().removeAllNonGameplayScreens( true, false, false );

			World.Reset();
			// Requests the current map again by its full name, so the restart stays on the same
			// map.
			World.RequestBegin( Map.getFullName( World.getMap().getName() ), World.BeginRequest.NOLOAD, false );
		}

		//	========================================
		//	Life Cycle
		//	========================================

		//	----------------------------------------------------------------------------

		public Player( int index, Microsoft.Xna.Framework.ControllerIndex controllerIndex = Microsoft.Xna.Framework.ControllerIndex.Any ) {
			this.ControllerIndex = controllerIndex;
			this.Index = index;

			this.Init();

			// Each key is unregistered before it is registered because every Player constructor
			// binds the same keys. The last player constructed wins, and that instance is the one
			// the Ctrl+Alt+A lambda captures as this.
			Debug.UnregisterDebugKey( Debug.KeyModifier.Control, Keys.End );
			Debug.RegisterDebugKey( Debug.KeyModifier.Control, Keys.End, () => Player.RestartMap(), "Reset Map" );

			Debug.UnregisterDebugKey( Debug.KeyModifier.Control, Keys.Home );
			Debug.RegisterDebugKey( Debug.KeyModifier.Control, Keys.Home, () => {
				// Ctrl+Home only wipes progress. Ctrl+Delete, below, wipes progress and then
				// restarts the map, though both bindings use the same label.
				App.Reset( false );
			}, "Wipe Progress" );

			Debug.UnregisterDebugKey( Debug.KeyModifier.Control, Keys.Delete );
			Debug.RegisterDebugKey( Debug.KeyModifier.Control, Keys.Delete, () => {
				App.Reset( false );
				Player.RestartMap();
			}, "Wipe Progress" );

			Debug.UnregisterDebugKey( Debug.KeyModifier.ControlAlt, Keys.A );
			Debug.RegisterDebugKey( Debug.KeyModifier.ControlAlt, Keys.A, () => {
				// Toggles player two's AI. When it is switched off, every unit friendly to the
				// captured player's active unit is sent Stop(true), halting whatever it was doing.
				ConfigOptions.PlayerTwoAI = !ConfigOptions.PlayerTwoAI;
				DebugOverlay.AddText( "ConfigOptions.PlayerTwoAI = " + ConfigOptions.PlayerTwoAI );

				if( ConfigOptions.PlayerTwoAI == false ) {
					foreach( Unit unit in UnitManager.GetFriendlyUnits( this.ActiveUnit ) ) {
						unit.Stop( true );
					}
				}
			}, "ConfigOptions.PlayerTwoAI" );

		}	//	Player

		//	----------------------------------------------------------------------------

		public void DisposeUnits() {
			// Only drops the reference. The unit object itself is not disposed here.
			this.ActiveUnit = null;
		}	//	DisposeUnits

		//	----------------------------------------------------------------------------

		public void Init() {
			// Asserts that no live unit is still held, so reusing a Player through Init must
			// follow DisposeUnits or the unit's own disposal. AllowInput is set through its
			// setter, and with ActiveUnit just cleared the decal branch is skipped.
			System.Diagnostics.Debug.Assert( this.ActiveUnit == null || this.ActiveUnit.IsDisposed );
			this.ActiveUnit = null;
			this.AllowInput	= true;
			this.IsConnected = true;
		}	//	Init

		//	----------------------------------------------------------------------------

		public void OnWorldReset() {
			// Both the stored flag and InputBlocks are reset, because AllowInput reads false while
			// any block remains.
			this.AllowInput		= true;
			this.InputBlocks.Clear();

			// StopRumble also drops persistent requests, so no vibration carries into the next
			// map.
			this.StopRumble();

			// Sets the pad's light bar to a neutral grey.
			GamePad.SetLightBarColor( this.ControllerIndex, new Microsoft.Xna.Framework.Color( 64, 64, 64, 255 ) );

			// Cancels any use-target highlight animation, hides the use icon and also forgets the
			// queued auto-use target.
			this.ClearUseTarget();
			this.DisposeUnits();

			this.ReticleSlotSetTime = float.MaxValue;
			this.ReticleSlot = Weapon.SlotType.SECONDARY;

			// After the controls are reset, the in-game UI, if present, is told the control scheme
			// changed.
			Controls.Reset();

			InGameUI inGameUI = App.GetScreenManager().GetInGameUI();
			if( inGameUI != null ) {
				inGameUI.OnControlSchemeChanged();
			}

			this.LockedAttackTarget = null;

			this.PassTarget = null;
			this.IsPassing = false;

			// The AI gets its own reset call and is then dropped. HandleInput creates a new
			// PlayerAI on the next frame that needs one.
			if( this.AI != null ) {
				this.AI.OnWorldReset();
				this.AI = null;
			}

			this.RequireMoveRelease = false;
			this.StableRandomUseableThing = null;
			this.FocusMode = FocusPhase.NONE;
		}	//	OnWorldReset

		//	----------------------------------------------------------------------------

		public void Reset() {
		}	//	Reset

		//	----------------------------------------------------------------------------

		public void PostLoad() {
			// Only takes a unit when none is held; see PickUnit.
			this.PickUnit();
		}	//	PostLoad

		//	----------------------------------------------------------------------------

		public void PickUnit() {
			// An existing unit is kept. Otherwise UnitManager is asked for one for this index, and
			// if it has none, ActiveUnit stays null. No control-change effects (camera, ball
			// hand-off, sounds, UI) run on this path, unlike ControlUnit.
			if( this.ActiveUnit != null ) {
				return;
			}

			PlayerUnit	playerUnit = UnitManager.GetAvailablePlayerUnit( this.Index );
			if( playerUnit != null ) {
				this.SetActiveUnit( playerUnit );
			}
		}	//	PickUnit

		//	----------------------------------------------------------------------------

		public void PickUnit( PlayerUnit playerUnit ) {
			// Assigns directly without OnControlChanged, so none of the camera, ball or UI
			// hand-off runs.
			this.SetActiveUnit( playerUnit );
		}	//	PickUnit

		//	----------------------------------------------------------------------------

		public void SetActiveUnit( PlayerUnit playerUnit ) {
			// Bare assignment. Callers that need hand-off effects compare against the previous
			// unit and call OnControlChanged themselves, as CyclePlayerUnit, AimedPlayerUnitCycle
			// and ControlUnit do.
			this.ActiveUnit = playerUnit;
		}	//	SetActiveUnit

		//	----------------------------------------------------------------------------

		public void CyclePlayerUnitForward() {
			this.CyclePlayerUnit( true );
		}	//	CyclePlayerUnitForward

		//	----------------------------------------------------------------------------

		public void CyclePlayerUnitBack() {
			this.CyclePlayerUnit( false );
		}	//	CyclePlayerUnitBack

		//	----------------------------------------------------------------------------

		public bool CyclePlayerUnit( bool forward ) {
			// Returns true only when UnitManager hands back a different unit. If it hands back the
			// current one, nothing is triggered.
			PlayerUnit prevUnit = this.ActiveUnit;
			this.SetActiveUnit( UnitManager.CyclePlayerUnit( this.ActiveUnit, forward ) );
			if( prevUnit != this.ActiveUnit ) {
				this.OnControlChanged( prevUnit, 0.25f );
				return true;
			}
			return false;
		}	//	CyclePlayerUnit

		//	----------------------------------------------------------------------------

		public bool AimedPlayerUnitCycle( PlayerUnit passTarget ) {
			// A null target leaves control unchanged and returns false. Passing in the already
			// active unit also returns false, with no effects.
			if( passTarget == null ) {
				return false;
			}

			PlayerUnit prevUnit = this.ActiveUnit;

			this.SetActiveUnit( passTarget );
			if( prevUnit != this.ActiveUnit ) {
				this.OnControlChanged( prevUnit, 0.25f );
				return true;
			}
			return false;
		}	//	AimedPlayerUnitCycle

		//	----------------------------------------------------------------------------

		private void OnControlChanged( PlayerUnit prevUnit, float cameraLerp = 0.25f ) {

			// Every step that needs the old unit sits inside this check: camera swap, ball
			// hand-off and stopping it. With no previous unit, only the new unit's effects below
			// run.
			if( prevUnit != null ) {
				// Only the player with Index 0 moves the camera tether.
				if( this.Index == 0 ) {
					Camera.SwapTether( prevUnit, this.ActiveUnit, cameraLerp );
				}

				// If the old unit carried the ball, the new unit receives it as a pass. The pass
				// starts at the old unit's location and attachment height and follows the old
				// unit's BallPath. Update then advances it while ActiveUnit.IsPassing is true.
				Thing ball = prevUnit.GetAttachedBall();
				if( ball != null ) {
					float angle = 0.0f;
					float z = ball.GetAttachmentZTarget( out angle, prevUnit.IsAirborne() );

					this.ActiveUnit.SetPass( prevUnit.Location, z, ball, prevUnit.Data.BallPath );

					// The pass animation is only forced on the old unit while it is idle or
					// moving, so an attack or other action is not cut off.
					if( prevUnit.IsPlayingIdleOrMoveAnimation() ) {
						prevUnit.SetAnimation( prevUnit.Data.PassAnimation, false, true );
					}

					this.ActiveUnit.SetAnimation( this.ActiveUnit.Data.ReceiveAnimation, false, true );
				}

				prevUnit.StopMoving();

				// For impulse-rotation units the goal angle is pinned to the current facing, so
				// the released unit stops turning where it is.
				if( prevUnit.Data.ImpulseRotation == true ) {
					prevUnit.SetGoalAngle( prevUnit.getAngle() );
				}
			}

			Weapon secondary = this.ActiveUnit.Arsenal.getDefaultWeapon( Weapon.SlotType.SECONDARY );
			if( secondary != null ) {
				secondary.RequireControlRelease = true;
			}

			if( ConfigOptions.ShowUIAnimations == true ) {
				this.ActiveUnit.flashForDuration( Color.White, 2.0f, 0.2f );
			}

			AudioManager.PlayCue3D( this.ActiveUnit.Data.PlayerUnitData.GainControlSound, this.ActiveUnit );

			this.ActiveUnit.LastActiveTime	= World.ElapsedTime;
			if( prevUnit != null ) {
				prevUnit.LastActiveTime		= World.ElapsedTime;
			}

			// Re-picks the reticle slot for the new unit. AutoSelectWeaponSlot keeps the current
			// slot if the new unit has a reticle weapon for it and the slot is not SPECIAL.
			this.AutoSelectWeaponSlot();

			if( this.ActiveUnit.isAlive() ) {
				// The gain-control effect is only spawned for a living unit. Its height is the
				// unit's Z plus its attachment height, and the angle returned by
				// GetAttachmentZTarget becomes the X of the attach offset.
				Animation anim = AnimationManager.World.Create( this.ActiveUnit.Data.PlayerUnitData.GainControlVfx, this.ActiveUnit, this.ActiveUnit.Angle );
				if( anim != null ) {
					float angle;
					float z = this.ActiveUnit.getZLocation() + this.ActiveUnit.GetAttachmentZTarget( out angle, true );
					anim.SetOffsetZ( z );
					anim.SetAttachOffset( new Vector2( angle, 0.0f ) );
				}
			}

			// Listeners are told only after all unit state above is settled, in this order:
			// in-game UI, scripts, then the AI.
			InGameUI inGameUI = App.GetScreenManager().GetInGameUI();
			if( inGameUI != null ) {
				inGameUI.OnActiveUnitChanged( this );
			}

			ScriptManager.OnActiveUnitChanged( this.ActiveUnit, this.Index );

			if( this.AI != null ) {
				this.AI.OnControlChanged( prevUnit );
			}
		}	//	OnControlChanged

		//	----------------------------------------------------------------------------

		public void ControlUnit( PlayerUnit newUnit, float cameraLerp = 0.25f ) {
			// Same hand-off as the cycle methods, but with a caller-chosen camera lerp and no
			// return value.
			PlayerUnit prevUnit = this.ActiveUnit;

			this.SetActiveUnit( newUnit );
			if( prevUnit != this.ActiveUnit ) {
				this.OnControlChanged( prevUnit, cameraLerp );
			}
		}	//	ControlUnit

		//	----------------------------------------------------------------------------

		public void Update( float elapsedSeconds, bool doFx ) {
			// When the world is not running, vibration is forced off on each call and nothing else
			// happens. Persistent rumble requests stay in the list meanwhile.
			using( ProfileZone playerUpdateTag = new ProfileZone( "update player" ) ) {

				if( World.isRunning() == false ) {
					try {
						// Any exception from SetVibration is discarded, so a failing pad call
						// cannot end the update early.
						GamePad.SetVibration( this.ControllerIndex, 0.0f, 0.0f );
					}
					catch( System.Exception ) {
					}
					return;
				}

				this.UpdateRumble();

				// While the active unit holds the ball: during a pass the unit steers the ball and
				// its geometry is recentered. Otherwise the ball turns to the unit's facing and is
				// reeled in at 1000 units per second on both parameters, about 16.7 per frame at
				// 60 fps.
				Thing ball = this.ActiveUnit != null ? this.ActiveUnit.GetAttachedBall() : null;
				if( ball != null ) {
					// Apply control changes
					if( this.ActiveUnit.IsPassing == true ) {
						this.ActiveUnit.UpdateBall( ball, elapsedSeconds );
						ball.CenterGeometry();
					}
					else {
						ball.setAngle( this.ActiveUnit.Angle );
						ball.ReelInAttachment( 1000.0f * elapsedSeconds, 1000.0f * elapsedSeconds );
					}
				}
				else if( this.ActiveUnit != null ) {
					// A unit without a ball cannot be mid-pass, so a leftover pass flag is
					// cleared.
					this.ActiveUnit.IsPassing = false;
				}

				// Use targeting runs on every frame the world is running, after ball handling.
				this.UpdateUse( doFx );
			}	//	ProfileZone
		}	//	Update

		//	----------------------------------------------------------------------------

		private void UpdateRumble() {

			//	Remove expired rumbles

			foreach( RumbleRequest rumbleRequest in this._rumbleRequests ) {
				// Expired requests are only collected here because the list is being enumerated.
				// Live requests go through RequestRumble, so they pass the same config, mouse and
				// multiplier checks as one-shot requests and combine with them by maximum.
				if( ScreenManager.isTimePast( rumbleRequest.EndTime ) ) {
					this._rumbleRequestsToDelete.Add( rumbleRequest );
					continue;
				}

				this.RequestRumble( rumbleRequest.LeftIntensity, rumbleRequest.RightIntensity );
			}

			foreach( RumbleRequest rumbleRequestToDelete in this._rumbleRequestsToDelete ) {
				this._rumbleRequests.Remove( rumbleRequestToDelete );
			}
			this._rumbleRequestsToDelete.Clear();


			//	Set new rumble

			try {
				GamePad.SetVibration( this.ControllerIndex, this._leftRumbleFraction, this._rightRumbleFraction );
			}
			catch( System.Exception ) {
			}

			//	Reset

			this._leftRumbleFraction = 0.0f;
			// Zeroing after sending means next frame's vibration is only what gets requested again
			// before the next UpdateRumble.
			this._rightRumbleFraction = 0.0f;

		}	//	UpdateRumble

		//	----------------------------------------------------------------------------

		public void OpenPauseScreen( Microsoft.Xna.Framework.ControllerIndex pausingPlayer ) {
			// Does nothing when pausing is disabled or the world is not running. The controller
			// that pressed pause is passed to the screen and may differ from this player's
			// ControllerIndex.
			if( ConfigOptions.AllowPause == false ) return;

			if( World.isRunning() == false ) return;

			//	open pause screen

			PauseScreen pauseScreen = new PauseScreen( App.GetScreenManager(), pausingPlayer, "PauseScreen" );
			App.GetScreenManager().AddScreen( pauseScreen );
		}	//	OpenPauseScreen

		//	----------------------------------------------------------------------------

		private bool IsPauseScreenOpen() {
			// True if any PauseScreen is on the stack, no matter which player opened it.
			if( App.GetScreenManager().HasScreen( typeof( PauseScreen ) ) == true ) {
				return true;
			}
			return false;
		}	//	IsPauseScreenOpen

		//	----------------------------------------------------------------------------

		public bool ShouldUsePlayerAI() {
			// AI never drives a player without a unit, or on the map named Campaign. Elsewhere
			// only Index 0 and 1 have config switches, and any higher index returns false.
			if( this.ActiveUnit == null ) {
				return false;
			}
			if( World.getMap().getName() == "Campaign" ) {
				return false;
			}
			else if( this.Index == 0 ) {
				return ConfigOptions.PlayerOneAI;
			}
			else if( this.Index == 1 ) {
				return ConfigOptions.PlayerTwoAI;
			}
			return false;
		}	//	ShouldUsePlayerAI

		//	----------------------------------------------------------------------------

		public void HandleInput( float elapsedSeconds, InputHandler input ) {

			// On a server, each remote player's input is written into this player's InputHandler
			// first, so the rest of the method reads it like local input.
			if( Server.IsServer == true && this.Index > 0 ) {
				this.ApplyNetworkInput( input );
			}

			// The AI writes synthetic input into the same handler before it is read below, unless
			// pause was pressed this frame. The PlayerAI is created on first need.
			if( this.ShouldUsePlayerAI() == true ) {
				if( World.isRunning() == true ) {
					if( input.WasPressed( Controls.Pause ) == false ) {		// if pausing, don't do any other controller input

						if( this.AI == null ) {
							this.AI = new PlayerAI( this );
						}

						this.AI.CreateInput( elapsedSeconds, input );
					}
				}
			}
			// A fast-forward debug pulse counts as input even when no control was touched.
			this.WasAnyInputGiven = input.WasAnyInputGiven();
			if( Debug.CheckFastForwardPulse( input ) == true ) {
				this.WasAnyInputGiven = true;
            }
            
            this.JumpInput = input.WasPressed(Controls.Jump);
            this.SprintInput = input.WasPressed(Controls.Sprint);

			this.IsConnected = true;

			this.CursorLocation = input.GetCursorLocation();

			// May flip ConfigOptions.UseMouse or GamepadCursorControl before the pass and movement
			// code below reads them.
			this.CheckControlHotSwap( input );

			//	common

			if( ConfigOptions.AllowScreenshots == true && input.WasKeyPressed( Keys.T ) == true ) {
				if( input.IsShiftDown() == true ) {
					RenderCommands.TakeDepthShot();
				}
				else {
					App.TakeScreenshot();
				}
			}

			// F11 toggles UI animations and ties two other settings to the same flag: turning it
			// off hides cursors and disables occlusion.
			if( input.WasKeyPressed(Keys.F11) == true ) {
				ConfigOptions.ShowUIAnimations = !ConfigOptions.ShowUIAnimations;

				CursorManager.AreHidden = !ConfigOptions.ShowUIAnimations;

				ConfigOptions.UseOcclusion = ConfigOptions.ShowUIAnimations;
			}

			// The pass line is hidden at the start of each call and stays hidden unless a later
			// step in this call shows it again.
			InGameUI inGameUI = App.GetScreenManager().GetInGameUI();
			if( inGameUI != null ) {
				PlayerUI playerUI = inGameUI.GetPlayerUI( this.ControllerIndex );
				if( playerUI != null ) {
					playerUI.PassLine.Hide();
				}
			}

			// Pause takes priority over everything else this frame. A pause press while a pause
			// screen is already open falls through to the else branch.
			if( input.WasPressed( Controls.Pause ) == true && this.IsPauseScreenOpen() == false ) {
				this.OpenPauseScreen( input.ControllerIndex );						// dont let other player input and unit control while pausing
            } else {
				//	non-player screens have frozen player input

				MenuScreen topGameplayMenu = App.GetScreenManager().GetTopMenuScreen( false );
				// When the top gameplay menu forbids unit input, only the fast-forward cursor
				// helper runs.
				if( topGameplayMenu != null && topGameplayMenu.Data.AllowUnitInput == false ) {
					this.HandleFastForward(input);

				} else {

					// This switch returns before pass and movement handling. AI input generated
					// above has already been written into the handler by then.
					if( ConfigOptions.AllowUnitInput == false ) {
						return;
					}

					// While IsPassing is set, DoPass keeps turning the unit toward the target, and
					// the unit gets no HandleInput or HandleNoInput call until the pass finishes
					// or is cancelled.
					if( this.IsPassing == true ) {								// continue to pass until the button is released
						this.DoPass();
					}
					else {
						// Pass input has four branches, checked in this order. Holding Pass aims
						// by mouse, stick or facing. Releasing a pass-related control commits a
						// chosen target. A move click on a teammate passes at once. Otherwise a
						// target is picked by hotkey or cycle control.
						if( this.CanPass() == true ) {
							// Holding Pass only aims when there is no use target, or the use
							// target does not show info.
							if( input.IsDown( Controls.Pass ) == true && ( this.UseTarget == null || this.UseTarget.Interaction.Data.ShowInfo == false ) ) {
								//	if control state hasn't been updated, the unit rubber bands. Set angle explicitly.

								Vector2 cursorWorldPosition;
								float angle;
								if( this.UsingMouse( input ) == true ) {
									cursorWorldPosition = input.GetCursorWorldLocation();
									angle = Functions.GetAngle( this.ActiveUnit.getLocation(), cursorWorldPosition );
									this.ActiveUnit.RotateInput( angle );
								}

								bool rotatedWithDpad = false;
								float pointingAngle = this.ActiveUnit.getAngle();
								// Stick or d-pad aiming only applies when the unit's MinPassAngle
								// is 360 degrees or more (ToRadians(360) equals TwoPi). Below
								// that, the unit's current facing chooses the target.
								if( MathHelper.ToRadians( this.ActiveUnit.Data.MinPassAngle ) >= MathHelper.TwoPi ) {

									Vector2 dpad = Vector2.Zero;
									dpad += input.GetLeftStickLocation();
									dpad += input.GetDirection();

									// Stick and d-pad are summed, and a squared length above 0.1
									// (a length of about 0.32) counts as deliberate aim.
									if( dpad.LengthSquared() > 0.1f ) {

										//	rotate input (free move cameras are at 45 degree, Battle view is 0 degree)
										Vector2 rotatedInput = Functions.rotateInput( dpad );
										pointingAngle = Functions.GetAngle( Vector2.Zero, rotatedInput );

										rotatedWithDpad = true;
										if( this.ActiveUnit.Data.ImpulseRotation == true ) {
											this.ActiveUnit.SetGoalAngle( this.ActiveUnit.getAngle() );
										}
									}
								}

								// PassTarget is recomputed on every frame the button is held, so
								// it follows the aim and may become null.
								this.PassTarget = UnitManager.GetPlayerUnitInDirection( this.ActiveUnit, pointingAngle );
								if( this.PassTarget != null && this.ActiveUnit.isAlive() == true ) {
									App.GetScreenManager().GetInGameUI().GetPlayerUI( this.ControllerIndex ).showLockOnLine( this.ActiveUnit, this.PassTarget );
								}
								else {
									// The no-pass sound only plays on the frame Pass is first
									// pressed, not on every held frame.
									if( input.WasPressed( Controls.Pass ) == true ) {
										AudioManager.PlayCue3D( this.ActiveUnit.Data.NoPassSound, this.ActiveUnit );
									}
								}

								if( this.UsingMouse( input ) == true || rotatedWithDpad == true ) {
									return;																						// Don't allow cycle input if using aiming
								}

							}
							else if( this.PassTarget != null && ( input.WasReleased( Controls.Pass ) == true
					|| input.WasReleased( Controls.CycleLeft ) == true || input.WasReleased( Controls.CycleRight ) == true
					|| input.WasReleased( Controls.PassToUnit1 ) || input.WasReleased( Controls.PassToUnit2 ) || input.WasReleased( Controls.PassToUnit3 ) ) ) {
								// Releasing Pass, either cycle control or any pass-to-unit hotkey
								// commits the target chosen while held. DoPass sets IsPassing, so
								// later frames continue the pass.
								this.DoPass();
								return; // Don't allow cycle input if still using move aim
							}
							else if( input.WasPressed( Controls.Move ) == true && Controls.Pass.Enabled == true && ConfigOptions.MousePassing == true ) {
								// A move click on a valid teammate under the cursor passes to it
								// immediately. RequireMoveRelease is set and the active unit
								// halted, so the same click does not leave it walking.
								this.PassTarget = null;

								LivingThing mouseOverTarget = this.ActiveUnit.GetLastMouseOverTarget();
								if( UnitManager.IsValidControlTarget( this, mouseOverTarget ) == true ) {
									this.PassTarget = mouseOverTarget as PlayerUnit;
									if( this.PassTarget != null ) {
										this.RequireMoveRelease = true;
										this.ActiveUnit.StopMoving();
										this.DoPass();
										return;
									}
								}
							}
							else if( Controls.Pass.Enabled == true && input.IsAltDown() == false && input.IsCtrlDown() == false ) {

								// Default branch: the target is rebuilt from scratch each frame
								// from whichever selector is held, and this branch is skipped
								// while Alt or Ctrl is down.
								this.PassTarget = null;

								if( this.ControllerIndex == InputHandler.MouseControllerIndex ) {

									// For the mouse controller, the hotkeys map to UI portraits,
									// and player two's portraits start at offset 3. The mapping is
									// not in order: PassToUnit1 reads startIndex+1, PassToUnit2
									// reads startIndex and PassToUnit3 reads startIndex+2, so for
									// player two these are 4, 3 and 5.
									int startIndex = 0;
									if( this.Index == 1 ) {
										startIndex = 3;
									}

									if( input.IsDown( Controls.PassToUnit1 ) == true ) {
										this.PassTarget = UnitManager.Get( inGameUI.Portraits[startIndex + 1].DataValueInt ) as PlayerUnit;
									}
									else if( input.IsDown( Controls.PassToUnit2 ) == true ) {
										this.PassTarget = UnitManager.Get( inGameUI.Portraits[startIndex].DataValueInt ) as PlayerUnit;
									}
									else if( input.IsDown( Controls.PassToUnit3 ) == true ) {
										this.PassTarget = UnitManager.Get( inGameUI.Portraits[startIndex + 2].DataValueInt ) as PlayerUnit;
									}

								}

								// A held cycle control overrides a hotkey choice because it is
								// checked afterwards.
								if( input.IsDown( Controls.CycleRight ) == true ) {
									this.PassTarget = UnitManager.CyclePlayerUnit( this.ActiveUnit, true );
								}
								else if( input.IsDown( Controls.CycleLeft ) == true ) {
									this.PassTarget = UnitManager.CyclePlayerUnit( this.ActiveUnit, false );
								}

								// Dead targets and the active unit itself are discarded.
								if( this.PassTarget != null && ( this.PassTarget.isAlive() == false || this.PassTarget == this.ActiveUnit ) ) {
									this.PassTarget = null;
								}

								if( this.PassTarget != null && this.ActiveUnit.isAlive() == true ) {
									App.GetScreenManager().GetInGameUI().GetPlayerUI( this.ControllerIndex ).showLockOnLine( this.ActiveUnit, this.PassTarget );

									if( this.UsingMouse( input ) == true ) {
										return;// Don't allow cycle input if using aiming
                                    }
								}
							}
						}
						else {
							// When passing is not possible, any chosen target is dropped, so a
							// later release cannot commit an old pass.
							this.PassTarget = null;
						}

						// With input blocked and god mode off, units owned by this player still
						// walk at full speed to move targets set by script. A zero target is
						// treated as none. The active unit then gets HandleNoInput.
						if( this.AllowInput == false && !ConfigOptions.GodMode ) {
							foreach( PlayerUnit playerUnit in UnitManager.GetPlayerControlled() ) {
								if( playerUnit.GetPlayer() != this ) {
									continue;
								}

								if( playerUnit.WasMoveTargeSetByScript() == true ) {
									Vector2 moveTarget = playerUnit.GetMoveTarget();
									if( moveTarget != Vector2.Zero ) {
										playerUnit.MoveInput( moveTarget, 1.0f, false, elapsedSeconds, false );
									}
								}
							}

							if( this.ActiveUnit != null ) {
								this.ActiveUnit.HandleNoInput();
							}
						}
						else if( this.ActiveUnit != null ) {
							// The fast-forward helper runs first, so any cursor or gamepad
							// override it writes is already in the handler when the unit reads it.
							if( World.isRunning() == true ) {

								this.HandleFastForward( input );

								this.ActiveUnit.HandleInput( elapsedSeconds, input );
							}
						}
					}
				}
			}
		} //	HandleInput

		//	----------------------------------------------------------------------------

		/// <summary>
		/// On a server the players after the first are played by the clients in the order they
		/// joined: the client's newest input goes on this player's input handler, and the player
		/// takes the partner of the first player unit while no one controls it.
		/// </summary>
		private void ApplyNetworkInput( InputHandler input ) {
			InputState state;
			// Index 1 maps to client slot 0 and Index 2 to slot 1. When that client has no input
			// this frame, nothing is overridden.
			if( Server.TryGetInput( Server.GetClientId( this.Index - 1 ), out state ) == false ) {
				return;
			}

			PlayerUnit original = UnitManager.getOriginalPlayerUnit();
			// Takes the partner only while this player has no unit and the partner is not already
			// player-controlled.
			if( this.ActiveUnit == null && original != null && original.Partner != null && original.Partner.IsPlayerControlled() == false ) {
				this.SetActiveUnit( original.Partner );
			}

			// The loop stops at whichever is shorter, the client's array or Controls.Count.
			// Entries are matched by position in Controls.Scheme.
			for( int i = 0; state.ControlStates != null && i < state.ControlStates.Length && i < Controls.Count; ++i ) {
				// An input already applied keeps only what is held; a client's pause stays its own.
				RemappableControlState control = state.HasBeenApplied ? state.ControlStates[i] & RemappableControlState.IsDown : state.ControlStates[i];
				// None entries are skipped, so they leave the local state of that control as it
				// is.
				if( control != RemappableControlState.None && Controls.Scheme[i] != Controls.Pause ) {
					input.OverrideControlState( Controls.Scheme[i], control );
				}
			}

			// Only the client's left stick is applied. The right stick, triggers, buttons and
			// d-pad are sent as neutral.
			GamePadThumbSticks thumbSticks = new GamePadThumbSticks( state.LeftStickLocation, Vector2.Zero );
			input.OverrideGamePadState( new GamePadState( thumbSticks, new GamePadTriggers( 0.0f, 0.0f ), new GamePadButtons( default( Buttons ) ), default( GamePadDPad ) ) );
		}	//	ApplyNetworkInput

		//	----------------------------------------------------------------------------

		private void HandleFastForward(InputHandler input) {

			// Skipped until the world is past frame 2 and unless a fast-forward pulse fires. Even
			// then it only runs when gamepad cursor control is on or the caravan is flying.
			if( World.getFrame() <= 2 ) {
				return;
			}

			if( Debug.CheckFastForwardPulse( input ) == false ) {
				return;
			}

			if( ConfigOptions.GamepadCursorControl == false && ScriptManager.GetBoolValue( "caravanFlying" ) == false ) {
				return;
			}

			// The target is a randomly chosen useable thing that stays the same across calls, and
			// the cursor is steered toward it.
			Thing thing = this.GetStableRandomUseableThing( this.ActiveUnit );

			if( thing != null ) {
				// A thing with a textbox is aimed at through the textbox's location. Other things
				// use their use location in screen space. For extent-based things that are not
				// cursor-only, the aim point is instead the center of their polygon, shifted by
				// ExtentOffsetY and projected with parallax.
				if( thing.Interaction != null && thing.Interaction.TextBox != null ) {
					input.CursorTarget = thing.Interaction.TextBox.getLocation();
				} else {
					Vector2 cursorTarget = Functions.worldToScreenLocation( thing.getUseLocation( true ) );

					if( thing.Interaction != null && thing.Interaction.Data.UseExtents == true && thing.Interaction.Data.CursorOnly == false ) {
						cursorTarget = thing.getGeometry().getPolygon().Center;
						cursorTarget.Y += thing.Interaction.Data.ExtentOffsetY;
						cursorTarget = Functions.WorldToScreenParallax( cursorTarget, thing.GetParallaxAmount() );
					}

					// Clamped to the GUI screen, so an off-screen thing pulls the cursor to the
					// nearest edge.
					cursorTarget.X = MathHelper.Clamp( cursorTarget.X, 0.0f, GUIConstants.SCREEN_WIDTH );
					cursorTarget.Y = MathHelper.Clamp( cursorTarget.Y, 0.0f, GUIConstants.SCREEN_HEIGHT );

					input.CursorTarget = cursorTarget;

					// Once the cursor is within half the gamepad cursor radius (compared squared;
					// a radius of 40 gives a 20-unit circle), a select press is forced for 2
					// frames. The stored choice is then dropped so the next pulse picks again. The
					// textbox branch never forces a press.
					if( Vector2.DistanceSquared( input.Cursor.Location, input.CursorTarget ) < Functions.sqr( ConfigOptions.GamepadCursorRadius * 0.5f ) &&
						Debug.CheckFastForwardPulse( input ) == true ) {

						input.ForceSelectPressFrames = 2;

						this.StableRandomUseableThing = null;
					}
				}
			}

			// While the caravan flies, the cursor aims at the chosen thing, or at the UI's
			// off-screen target when there is none. The aim point is kept at least 50 units inside
			// the camera edges.
			if( ScriptManager.GetBoolValue( "caravanFlying" ) == true ) {
				Vector2 cursorTarget = Vector2.Zero;
				if( thing == null ) {
					cursorTarget = App.GetScreenManager().GetInGameUI().OffScreenTarget.getLocation();
				} else {
					cursorTarget = input.CursorTarget;
				}
				cursorTarget.X = Functions.clamp( cursorTarget.X, 50.0f, Camera.WIDTH - 50.0f );
				cursorTarget.Y = Functions.clamp( cursorTarget.Y, 50.0f, Camera.HEIGHT - 50.0f );
				input.CursorTarget = cursorTarget;

				// Gamepad users get a synthetic left stick pointing from the unit's screen
				// position toward the cursor. Y is negated because stick up is positive while
				// screen Y grows downward. Mouse users get Move held instead.
				if( input.UsingMouse == false ) {
					Vector2 lookDirection = cursorTarget - Functions.worldToScreenLocation( this.ActiveUnit.Location );
					if( lookDirection != Vector2.Zero ) {
						lookDirection.Normalize();
					}
					lookDirection.Y *= -1.0f;

					GamePadThumbSticks thumbSticks = new GamePadThumbSticks( lookDirection, Vector2.Zero );
					GamePadTriggers triggers = new GamePadTriggers( 0.0f, 0.0f );
					GamePadButtons buttons = new GamePadButtons( default( Buttons ) );
					GamePadState gamePadState = new GamePadState( thumbSticks, triggers, buttons, default( GamePadDPad ) );
					input.OverrideGamePadState( gamePadState );
				} else {
					input.OverrideControlState( Controls.Move, RemappableControlState.IsDown );
				}
			}

		}	//	HandleFastForward

		//	----------------------------------------------------------------------------

		private void DoPass() {
			// Needs both a unit and a target. A dead target cancels the pass without switching
			// control.
			if( this.ActiveUnit == null || this.PassTarget == null ) {
				return;
			}

			// Stop passing if the target dies.
			if( this.PassTarget.isAlive() == false ) {
				this.PassTarget = null;
				this.IsPassing = false;
				return;
			}

			this.IsPassing = true;

			App.GetScreenManager().GetInGameUI().GetPlayerUI( this.ControllerIndex ).showLockOnLine( this.ActiveUnit, this.PassTarget );

			// The unit is turned toward the target on each call. A dead active unit is not rotated
			// but still completes the switch below.
			float targetAngle = Functions.GetAngle( this.ActiveUnit, this.PassTarget );

			if( this.ActiveUnit.isAlive() == true ) {
				this.ActiveUnit.RotateInput( targetAngle );
			}

			// Control switches once the gap between goal angle and displayed angle is under
			// MinPassAngle; a MinPassAngle of 30 means within about 0.52 radians. At 360 or more
			// the check is true at once, because arcDistance is compared against 2π. After the
			// switch the pass state is cleared.
			float passAngleDelta = Functions.arcDistance( this.ActiveUnit.GetGoalAngle(), this.ActiveUnit.CosmeticAngle );
			if( passAngleDelta < MathHelper.ToRadians( this.ActiveUnit.Data.MinPassAngle ) || this.ActiveUnit.isAlive() == false ) {
				this.AimedPlayerUnitCycle( this.PassTarget );

				this.PassTarget = null;
				this.IsPassing = false;
			}
		}	//	DoPass

		//	----------------------------------------------------------------------------

		private bool UsingMouse( InputHandler input ) {
			return this.AI == null && input.UsingMouse;		// Don't allow Ai to aim
        }

		//	----------------------------------------------------------------------------

		public bool CanPass() {
			// A pass already under way blocks a new one until its fraction reaches RePassFraction,
			// and a PassTime of zero or less disables passing for the unit. A dead unit may still
			// pass, so the disabled, weapon-charging, throw and animation checks only apply to
			// living units.
			if( this.AllowInput == false ) {
				return false;
			}

			if( this.ActiveUnit == null ) {
				return false;
			}

			if( this.ActiveUnit.IsPassing == true && this.ActiveUnit.GetPassFraction() < this.ActiveUnit.Data.RePassFraction ) {
				return false;
			}

			if( Controls.Pass.Enabled == false ) {
				return false;
			}

			if( this.ActiveUnit.Data.PassTime <= 0.0f ) {
				return false;
			}

			if( this.ActiveUnit.isAlive() == false ) {
				return true;										// You can pass but just cant move
			}

			if( this.ActiveUnit.Status.IsCompletelyDisabled() == true ) {
				return false;
			}

			if( this.ActiveUnit.Arsenal.IsAnyWeaponCharging( this.ActiveUnit.GetContinuousWeapon() ) == true ) {
				return false;										// Don't pass if you're throwing an axe
			}

			// Any animation whose name contains Throw blocks passing.
			if( this.ActiveUnit.getAnimationName().Contains( "Throw" ) == true ) {
				return false;
			}

			//	custom hook from lua scripts

			if( this.ActiveUnit.m_animation != null && this.ActiveUnit.m_animation.Data.DisableOwnerPass == true ) {
				return false;
			}

			return true;
		}	//	CanPass

		//	----------------------------------------------------------------------------

		public int GetNumLivingUnits() {
			// Counts every living player-controlled unit owned by this player, not just the active
			// one.
			int result = 0;

			foreach( PlayerUnit playerUnit in UnitManager.GetPlayerControlled() ) {
				if( playerUnit.GetPlayer() == this && playerUnit.isAlive() == true ) {
					result++;
				}
			}

			return result;
		}	//	GetNumLivingUnits

		//	----------------------------------------------------------------------------

		public int GetNumLivingAssignedUnits() {
			int result = 0;

			foreach( PlayerUnit playerUnit in UnitManager.GetPlayerControlled() ) {
				// Units without AttachedLua are left out of the assigned count.
				if( playerUnit.AttachedLua == null ) {
					continue;
				}

				if( playerUnit.GetPlayer() == this && playerUnit.isAlive() == true ) {
					result++;
				}
			}

			return result;
		}	//	GetNumLivingAssignedUnits

		//	----------------------------------------------------------------------------

		private void CheckControlHotSwap( InputHandler input ) {
			// Only the mouse-capable controller slot hot-swaps, and never during fast forward.
			if( this.ControllerIndex != InputHandler.MouseControllerIndex ) {
				return;
			}

			if( ConfigOptions.FastForward == true ) {
				return;
			}

			// With TooltipsOnPlayerRadius set, during live gameplay with no menus open, moving the
			// right stick turns gamepad cursor control on. Moving the left stick, only checked
			// when the right stick is idle, turns it off.
			if( ConfigOptions.TooltipsOnPlayerRadius > 0 ) {
				if( World.isInProgress() == true && World.isRunning() == true && App.GetScreenManager().HasNonGameplayScreen() == false ) {
					if( input.GetRightStickLocation() != Vector2.Zero ) {
						ConfigOptions.GamepadCursorControl = true;
					}
					else if( input.GetLeftStickLocation() != Vector2.Zero ) {
						ConfigOptions.GamepadCursorControl = false;
					}
				}
			}

			if( ConfigOptions.AllowControlHotSwap == false ) {
				return;
			}

			// No swapping while a key is being remapped.
			if( KeyMappingScreen.ControlToRemap != null ) {
				return;
			}

			if( ConfigOptions.UseMouse == true ) {
				// From mouse to gamepad: only when the mouse did not move this frame, and the left
				// stick moved or any button was pressed.
				if( input.GetMouseMoveDistance().LengthSquared() <= 0.0f ) {			// due to using the mouse to remap controls, we will gain gamepad control by waggling the mouse
					if( input.GetLeftStickLocation() != Vector2.Zero || input.WasAnyButtonPressed() == true ) {

						ConfigOptions.UseMouse = false;

						InGameUI inGameUI = App.GetScreenManager().GetInGameUI();
						if( inGameUI != null ) {
							inGameUI.OnControlSchemeChanged();
						}

						ScriptManager.OnControlHotSwap();
					}
				}

			}
			else {
				// From gamepad to mouse: see ShouldSwitchToMouse. Both directions tell the in-game
				// UI and scripts about the change.
				if( this.ShouldSwitchToMouse( input ) == true ) {
					ConfigOptions.UseMouse = true;

					InGameUI inGameUI = App.GetScreenManager().GetInGameUI();
					if( inGameUI != null ) {
						inGameUI.OnControlSchemeChanged();
					}

					ScriptManager.OnControlHotSwap();
				}
			}
		}	//	CheckControlHotSwap

		//	----------------------------------------------------------------------------

		private bool ShouldSwitchToMouse( InputHandler input ) {
			// Mouse movement must be more than 8 pixels this frame (squared length above 64)
			// before it alone switches the scheme, so small jitter is ignored.
			if( input.WasMouseButtonPressed( Controls.MouseButtons.Left ) == true || input.WasMouseButtonPressed( Controls.MouseButtons.Right ) == true ) { // Ignore middle mouse buttons. They're likely to get pressed on accident.
				return true;
			}
			else if( input.IsAnyKeyDown() == true ) {
				return true;
			}
			else if( input.GetMouseMoveDistance().LengthSquared() > 64 ) {
				return true;
			}
			return false;
		}	//	ShouldSwitchToMouse

		//	----------------------------------------------------------------------------

		private bool ShouldClearUseTarget() {
			// Blocked input only clears the target when nothing is queued for auto-use, so a
			// queued auto-use can still finish while input is off.
			if( this.ActiveUnit == null || this.ActiveUnit.isAlive() == false || this.ActiveUnit.IsDisposed == true ) {
				return true;
			}

			if( this.ActiveUnit.CanUse() == false ) {
				return true;
			}

			if( this.AllowInput == false && this.AutoUseTarget == null ) {
				return true;
			}

			return false;
		}	//	ShouldClearUseTarget

		//	----------------------------------------------------------------------------

		private void ClearUseTarget( bool clearAutoUseTarget = true ) {
			// The highlight animation named in the target's data is cancelled before the reference
			// is dropped. Once the reference is gone, nothing else tracks which thing was
			// highlighted.
			if( this.UseTarget != null && this.UseTarget.Interaction != null && string.IsNullOrEmpty( this.UseTarget.Interaction.Data.CurrentUseTargetAnimation ) == false ) {
				this.UseTarget.cancelAnimation( this.UseTarget.Interaction.Data.CurrentUseTargetAnimation );
			}

			this.UseTarget = null;

			InGameUI inGameUI = App.GetScreenManager().GetInGameUI();
			if( inGameUI != null ) {
				inGameUI.GetPlayerUI( this.ControllerIndex ).hideUseIcon();
			}

			// UpdateUse passes false when nothing is in range, which keeps a queued auto-use
			// target while the unit walks toward it.
			if( clearAutoUseTarget == true ) {
				this.AutoUseTarget = null;
			}
		}	//	ClearUseTarget

		//	----------------------------------------------------------------------------

		public void UpdateUse( bool doFx ) {

			// Each frame the target is cleared if the unit cannot use things. Otherwise the
			// nearest useable thing within reach is found and scripts are told if it changed. Then
			// the thing is either auto-activated, used as the queued auto-use target, or just
			// highlighted.
			if( this.ShouldClearUseTarget() == true ) {
				this.ClearUseTarget( true );
				return;
			}


			// Current target, that doesn't activate unless pressed.
			Thing newUseTarget = this.FindUseableThing();

			if( newUseTarget == null || newUseTarget.Interaction == null ) {
				this.ClearUseTarget( false );
				return;
			}

			if( newUseTarget != this.UseTarget ) {
				// Scripts only hear about a change of target, not about every frame.
				ScriptManager.OnActiveUseTarget( newUseTarget, this.ActiveUnit );
			}

			this.UseTarget = newUseTarget;

			// AutoActivate things are used when in range, within AutoUseDistance if one is set.
			// Only the server or a disconnected client uses them here; on the server, UseThing
			// records an event for clients.
			if( this.UseTarget.Interaction.Data.AutoActivate == true ) {
				bool shouldUse = true;

				if( this.UseTarget.Interaction.Data.AutoUseDistance > 0.0f ) {
					float distance = this.UseTarget.Interaction.Data.AutoUseDistance;

					if( Functions.distanceSqrd( this.ActiveUnit.getLocation(), this.UseTarget.getUseLocation( false ) ) > Functions.sqr( distance ) ) {
						shouldUse = false;
					}
				}

				if( shouldUse == true ) {
					if( Server.IsServer == true ) {
						this.UseThing( doFx );
					}
					else if( Client.State == ClientState.Disconnected ) {
						this.UseThing( doFx );
					}
				}
			} else if( this.UseTarget == this.AutoUseTarget ) {
				// Queued auto-use: the reach is AutoUseDistance plus the unit's UseReach when the
				// thing is not AutoActivate. That is always the case in this branch, since
				// AutoActivate was handled first; e.g. 50 + 30 gives 80.
				bool shouldUse = true;

				if( this.AutoUseTarget.Interaction != null && this.AutoUseTarget.Interaction.Data.AutoUseDistance > 0.0f ) {
					float distance = this.AutoUseTarget.Interaction.Data.AutoUseDistance;
					if( this.AutoUseTarget.Interaction.Data.AutoActivate == false ) {
						distance += this.ActiveUnit.Data.UseReach;
					}

					if( Functions.distanceSqrd( this.ActiveUnit.getLocation(), this.AutoUseTarget.getUseLocation( false ) ) > Functions.sqr( distance ) ) {
						shouldUse = false;
					}
				}


				// Unless the thing allows use while moving, a moving unit or a flying caravan puts
				// the use off to a later frame.
				if( this.AutoUseTarget.Interaction != null && this.AutoUseTarget.Interaction.Data.AutoUseWhileMoving == false && ( this.ActiveUnit.IsMoving == true || ScriptManager.GetBoolValue( "caravanFlying" ) == true ) ) {
					shouldUse = false;
				}

				if( shouldUse == true ) {
					this.UseThing( doFx );

					// The queue is consumed after a use. UseThing may already have emptied it if
					// the target died.
					if( this.AutoUseTarget == this.UseTarget ) {
						this.AutoUseTarget = null;
					}

					// The unit is halted after using, unless a script is steering it.
					if( this.ActiveUnit.WasMoveTargeSetByScript() == false ) {
						this.ActiveUnit.StopMoving();
					}

				}
				else if( this.UseTarget.Interaction.Data.AutoUseWhileMoving == true || this.ActiveUnit.IsMoving == false || ScriptManager.GetBoolValue( "caravanFlying" ) == true ) {
					// While waiting, the thing is highlighted and its info icon shown, but only
					// when it may be used while moving, the unit is still, or the caravan flies.
					this.UseTarget.SetAnimation( this.UseTarget.Interaction.Data.CurrentUseTargetAnimation, false, true );

					if( this.UseTarget.Interaction.Data.ShowInfo == true ) {
						App.GetScreenManager().GetInGameUI().GetPlayerUI( this.ControllerIndex ).showUseIcon( this.UseTarget );
					}
				}

			}
			else {
				// An ordinary target is only highlighted. Using it needs an explicit UseThing
				// call.
				this.UseTarget.SetAnimation( this.UseTarget.Interaction.Data.CurrentUseTargetAnimation, false, true );

				if( this.UseTarget.Interaction.Data.ShowInfo == true ) {
					App.GetScreenManager().GetInGameUI().GetPlayerUI( this.ControllerIndex ).showUseIcon( this.UseTarget );
				}
			}

		}	//	UpdateUse

		//	----------------------------------------------------------------------------

		public Thing FindAutoUseTarget( Vector2 location, bool useParallax ) {
			// Searches around the given location without adding the unit's reach, using
			// unit-activated extents. Cursor-activated things are skipped, since
			// CheckCursorActivated keeps its default false. The result replaces any queued target,
			// even when it is null.
			UseableSearchOptions searchOptions = new UseableSearchOptions {
				UseParallax				= useParallax,
				Angle					= NoAngleSearch,
				UseReach				= false,
				CheckUnitActivated		= true,
				UseUnitActivatedExtents	= true
			};
			this.AutoUseTarget = this.FindUseableThing( this.ActiveUnit, location, searchOptions );

			if( this.AutoUseTarget != null ) {
				// A found target is flashed and announced to scripts.
				this.AutoUseTarget.flashForDuration( Color.White, 4, this.AutoUseTarget.Interaction.Data.UseQueuedFlashDuration );
				ScriptManager.OnAutoUseQueued( this.AutoUseTarget );
			}

			return this.AutoUseTarget;
		}	//	FindAutoUseTarget

		//	----------------------------------------------------------------------------

		private Thing FindUseableThing() {
			// Searches at the active unit's own position, so ActiveUnit must be set. UpdateUse
			// ensures this through ShouldClearUseTarget.
			return this.FindUseableThing( this.ActiveUnit, this.ActiveUnit.getLocation() );
		}	//	FindUseableThing

		//	--------------------

		public Thing StableRandomUseableThing { get; set; }

		//	--------------------

		private static List<Thing>	s_useableThings = new List<Thing>();

		/// <summary>
		/// Returns the same thing across calls until one of the checks below drops it, so the
		/// fast-forward cursor keeps heading for one target. A new one is drawn with
		/// Deterministic.RandomItem from the candidates in the search area.
		/// </summary>
		public Thing GetStableRandomUseableThing( PlayerUnit playerUnit ) {

			if( playerUnit == null ) {
				return null;
			}

			// The stored choice is dropped if it lost its interaction, was disabled, is a
			// cursor-only thing that is no longer important, is in a Wagon group before the
			// caravan is opened, or is a swath point while the star map shows.
			if( this.StableRandomUseableThing != null ) {
				if( this.StableRandomUseableThing.Interaction == null ) {
					this.StableRandomUseableThing = null;
				}
				else if( this.StableRandomUseableThing.Interaction.Enabled == false ) {
					this.StableRandomUseableThing = null;
				}
				else if( this.StableRandomUseableThing.Interaction.Data.CursorOnly == true && IsImportantUseable( this.StableRandomUseableThing ) == false ) {
					this.StableRandomUseableThing = null;
				}
				else if( this.StableRandomUseableThing.getFirstGroupName().Contains( "Wagon" ) && !ScriptManager.GetBoolValue( "openedCaravan" ) ) {
					this.StableRandomUseableThing = null;
				}
				else if( this.StableRandomUseableThing.GetName().Contains( "SwathInteractPoint" ) && ScriptManager.GetBoolValue( "showStarMap" ) ) {
					this.StableRandomUseableThing = null;
				}
				else {
					return this.StableRandomUseableThing;
				}
			}

			// Static scratch list shared by all players. It is cleared and refilled within each
			// call.
			s_useableThings.Clear();

			// Camera area normally, but the camera's clamp area while the star map shows or the
			// caravan flies.
			Rectangle searchArea = Camera.GetArea();

			if( ScriptManager.GetBoolValue( "showStarMap" ) || ScriptManager.GetBoolValue( "caravanFlying" ) ) {
				searchArea = Camera.GetClampArea();
			}

			foreach( Thing thing in UseableManager.GetUseable( searchArea ) ) {
				if( thing.isUseableBy( playerUnit ) == false ) {
					continue;
				}

				if( thing.Opacity <= 0.0f ) {
					continue;
				}

				//	only sort group things that are visible
				if( World.GroupVisible( thing.getFirstGroupName() ) == false ) {
					continue;
				}

				// Cursor-only things count only if IsImportantUseable accepts them. Any other
				// thing with Rival in its name is skipped.
				if( thing.Interaction.Data.CursorOnly == true ) {
					if( IsImportantUseable( thing ) == false ) {
						continue;
					}
				}
				else if( thing.GetName().Contains( "Rival" ) == true ) {
					continue;
				}
				s_useableThings.Add( thing );
			}

			if( s_useableThings.Count == 0 ) {
				this.StableRandomUseableThing = null;
				return null;
			}

			this.StableRandomUseableThing = Deterministic.RandomItem<Thing>( s_useableThings );
			return this.StableRandomUseableThing;
		}	//	GetStableRandomUseableThing

		//	--------------------

		public Thing GetClosestUseableThing( PlayerUnit playerUnit, Vector2 location ) {
			// Distance is measured from the given location, except that cursor-only things, and
			// only the important ones, are measured from the world point under the native screen
			// center. Squared distances are compared, and ties keep the first thing found.
			Thing result = null;
			float closestDist = float.MaxValue;

			foreach( Thing thing in UseableManager.GetUseable( Camera.GetArea() ) ) {
				//	check cursor first because this is the most expensive test
				if( Camera.intersects( thing.getArea() ) == false ) {
					continue;
				}

				if( thing.isUseableBy( playerUnit ) == false ) {
					continue;
				}

				if( thing.Opacity <= 0.0f ) {
					continue;
				}

				Vector2 point = location;
				if( thing.Interaction.Data.CursorOnly == true ) {
					if( IsImportantUseable( thing ) == false ) {
						continue;
					}
					point = Functions.screenToWorldLocation( GUIConstants.NATIVE_CENTER );
				}

				float dist = Functions.distanceSqrd( point, thing.getUseLocation( true ) );
				if( dist < closestDist ) {
					result = thing;
					closestDist = dist;
				}
			}

			return result;
		}	//	GetClosestUseableThing

		//	----------------------------------------------------------------------------

		private bool IsImportantUseable( Thing thing ) {
			// Decides by name substrings and script flags. Arena stars count while the star map
			// shows, forage points and constellation stars always count, caravan screen openers
			// count by id, and constellation things count while picking.
			string name = thing.GetName();

			//	--------------------
			//	StarMap things
			//	--------------------

			if( ScriptManager.GetBoolValue( "showStarMap" ) ) {
				if( name.Contains( "ArenaStar" ) ) {
					return true;
				}
			}

			//	--------------------
			//	Cursor things
			//	--------------------

			if( name.Contains( "ForageInteractPoint" ) || name.Contains( "StarMapConstellationStar" ) ) {
				return true;
			}

			//	--------------------
			//	Caravan things
			//	--------------------

			if( ScriptManager.GetBoolValue( "openedCaravan" ) ) {
				// The Lua table CaravanScreenOpeners is scanned, and a thing matches when an
				// entry's Id converts to the thing's Id.
				LuaTable caravanScreenOpeners = ScriptManager.LuaInterface["CaravanScreenOpeners"] as LuaTable;
				if( caravanScreenOpeners != null ) {
					foreach( System.Collections.DictionaryEntry item in caravanScreenOpeners ) {
						LuaTable table = item.Value as LuaTable;
						int id = Convert.ToInt32( table["Id"] );
						if( id == thing.Id ) {
							return true;
						}
					}
				}
			}

			//	--------------------
			//	Constellation things
			//	--------------------

			if( ScriptManager.GetBoolValue( "constellationPick" ) ) {
				if( name.Contains( "Constellation" ) || name.Contains( "EclipseHalo01" ) ) {
					return true;
				}
			}

			return false;
		}	//	IsImportantUseable

		//	----------------------------------------------------------------------------

		public Thing FindUseableThing( PlayerUnit unit, Vector2 location ) {
			// Default unit search: nearest thing, with the unit's reach added and no cursor
			// search.
			UseableSearchOptions searchOptions = new UseableSearchOptions {
				Angle					= NoAngleSearch,
				UseReach				= true,
				CheckUnitActivated		= true,
				UseUnitActivatedExtents	= false
			};

			return this.FindUseableThing( unit, location, searchOptions );
		}	//	FindUseableThing

		//	----------------------------------------------------------------------------

		public struct UseableSearchOptions {
			/// <summary>
			/// Chooses parallax-adjusted use locations, and for cursor searches gathers candidates
			/// from a parallax band around the cursor.
			/// </summary>
			public bool				UseParallax { get; set; }
			public float			Angle { get; set; }							// Angle is set to NoAngleSearch if searching for nearest
			/// <summary>
			/// When true, unit.Data.UseReach is added to the radius of non-AutoActivate things in
			/// the nearest search.
			/// </summary>
			public bool				UseReach { get; set; }
			public bool				CheckCursorActivated { get; set; }			// Check if things can be used by/with the cursor
			public bool				CheckUnitActivated { get; set; }			// Check if things can be used by/with a unit
			public bool				UseUnitActivatedExtents { get; set; }		// Check if a unit activated thing's extent are used
		}

		//	----------------------------------------------------------------------------

		public Thing FindUseableThing( PlayerUnit unit, Vector2 location, UseableSearchOptions searchOptions ) {
			// Candidates come from the cursor (mouse controller only) and from the search
			// location, and each is judged by one of several tests. In the cursor and extent tests
			// a higher group index wins, and distance only breaks ties within a layer. Textbox and
			// touch matches return at once.
			if( unit == null ) {
				return null;
			}

			Thing closestThing = null;
			float closestDistance = float.MaxValue;
			float closestAngle = float.MaxValue;
			int closestLayer = 0;

			// The pooled set is released when the using block ends, including on the early returns
			// inside it.
			using( PooledSet<Thing> things = PooledSet<Thing>.create() ) {
				Vector2 mousePos		= CursorManager.GetCursor( this.ControllerIndex ).Location;
				Vector2 worldPosition	= Functions.screenToWorldLocation( mousePos );

				//	Get things to search
				if( searchOptions.CheckCursorActivated == true && this.ControllerIndex == InputHandler.MouseControllerIndex ) {
					things.AddRange( UseableManager.GetUseable( mousePos ) );

					if( searchOptions.UseParallax == true ) {
						// The band spans the world points projected at parallax 0.75 and 1.333, so
						// things drawn at depths in that range under the cursor are gathered.
						Vector2 parallaxWorldPosUpper	= Functions.ParallaxWorldlocation( worldPosition, 0.75f );
						Vector2 paraallaxWorldPosLower	= Functions.ParallaxWorldlocation( worldPosition, 1.333f );
						float parallaxUpper = Math.Max( parallaxWorldPosUpper.X, paraallaxWorldPosLower.X );
						float parallaxRight = Math.Max( parallaxWorldPosUpper.Y, paraallaxWorldPosLower.Y );
						float parallaxLower = Math.Min( parallaxWorldPosUpper.X, paraallaxWorldPosLower.X );
						float parallaxLeft	= Math.Min( parallaxWorldPosUpper.Y, paraallaxWorldPosLower.Y );
						Rectangle parallaxArea = new RectangleF( parallaxLower, parallaxLeft, parallaxUpper - parallaxLower, parallaxRight - parallaxLeft ).ToRectangle();
						things.AddRange( UseableManager.GetUseable( parallaxArea ) );
					}
					else {
						things.AddRange( UseableManager.GetUseable( worldPosition ) );
					}
				}

				if( searchOptions.CheckUnitActivated == true ) {
					things.AddRange( UseableManager.GetUseable( location ) );
				}

				foreach( Thing currentThing in things ) {
					// Things in hidden groups are skipped. Every other candidate is told through
					// onUseable or onUnuseable whether this unit can use it, so searching has side
					// effects.
					if( World.GroupVisible( currentThing.getFirstGroupName() ) == false ) {
						continue;
					}

					if( currentThing.isUseableBy( unit ) == false ) {
						currentThing.onUnuseable();
						continue;
					}

					currentThing.onUseable();

					//	Search for things within the cursor
					if( currentThing.Interaction.Data.CursorOnly == true ) {
						if( searchOptions.CheckCursorActivated == true && this.ControllerIndex == InputHandler.MouseControllerIndex ) {

							//	third option for cursor things is a textbox
							//	it is the things responsibility to be useable,
							//	we only need to check if it has the cursor in it
							if( currentThing.Interaction.TextBox != null ) {
								GUIComponent textBoxOwner;
								bool cursorInTextBox;
								if( App.GetScreenManager().HasAnyTooltip( out textBoxOwner, out cursorInTextBox ) == true && textBoxOwner == currentThing.Interaction.TextBox ) {
									return currentThing;
								}
								// Don't bother with default things if they don't have a tooltip, minor optimization
							}

							//	cursor controlled things
							//	first option: use extents if they exist and not, 0,0
							else if( currentThing.Interaction.Data.UseExtents == true ) {
								// Extent test: the cursor's world point is reprojected by the
								// inverse of the thing's parallax and lifted by its Z shift, and
								// must fall inside the thing's polygon scaled by that parallax.
								Vector2 adjustedWorldPosition = worldPosition;
								float parallaxAmount = currentThing.GetParallaxAmount();
								adjustedWorldPosition = Functions.ParallaxWorldlocation( adjustedWorldPosition, 1.0f / parallaxAmount );
								float distanceToObject = Functions.distanceSqrd( currentThing.getUseLocation(), adjustedWorldPosition );

								int groupIndex = World.GetGroupIndex( currentThing.getFirstGroupName() );
								if( groupIndex > closestLayer || ( groupIndex == closestLayer && distanceToObject < closestDistance ) ) {
									float extentOffsetY = Functions.calcZShift( currentThing.getZLocation() ) * parallaxAmount;
									adjustedWorldPosition.Y += extentOffsetY;
									// The clone is scaled so the thing's own geometry is
									// untouched, and it is disposed in finally.
									Polygon poly = currentThing.getGeometry().getPolygon().clone();
									try {
										poly.scale( poly.Center, parallaxAmount );
										if( PolygonHelpers.PointInPolygon( poly, adjustedWorldPosition ) == true ) {
											closestThing = currentThing;
											closestDistance = distanceToObject;
											closestLayer = groupIndex;
										}
									}
									finally {
										if (poly != null) ((IDisposable)poly).Dispose();
									}
								}
							}

							//	second option: find the closest thing using the info from the world
							else {
								// Radius test: the use distance, plus the gamepad cursor radius
								// when the gamepad drives the cursor; e.g. 30 + 40 = 70, compared
								// squared as 4900.
								float distance = currentThing.getUseDistance();
								if( ConfigOptions.UseMouse == false && ConfigOptions.GamepadCursorControl == true ) {
									distance += ConfigOptions.GamepadCursorRadius;
								}
								float distSqrd = Functions.sqr( distance );
								// Screen Locations
								Vector2 activationLocation = currentThing.UseScreenLocation ? mousePos : worldPosition;
								float distanceToObject = Functions.distanceSqrd( currentThing.getUseLocation( searchOptions.UseParallax ), activationLocation );
								if( distanceToObject < distSqrd ) {
									int groupIndex = World.GetGroupIndex( currentThing.getFirstGroupName() );
									if( groupIndex > closestLayer || ( groupIndex == closestLayer && distanceToObject < closestDistance ) ) {
										closestThing = currentThing;
										closestDistance = distanceToObject;
										closestLayer = groupIndex;
									}
								}
							}
						}
					}
					//	Search for things a unit is close to
					else if( searchOptions.CheckUnitActivated == true ) {
						// Touch things need the unit's polygon to overlap the thing's, after the
						// thing's area is lifted by its Z. The shift is undone right after, so the
						// thing's geometry is left as it was.
						if( currentThing.Interaction.Data.RequiresTouch == true ) {

							Area thingArea			= currentThing.getGeometry();
							float zLocation			= currentThing.getZLocation();
							thingArea.shiftLocationNoPreciseLocation( new Vector2( 0.0f, -zLocation ) );
							PolygonHelpers.PolygonCollisionResult r = PolygonHelpers.PolygonCollision( unit.getGeometry().getPolygon(), thingArea.getPolygon(), Vector2.Zero );
							thingArea.shiftLocationNoPreciseLocation( new Vector2( 0.0f, zLocation ) );
							if( r.Intersect == true ) {
								return currentThing;
							}

						}
						else if( currentThing.Interaction.Data.UseExtents == true && searchOptions.UseUnitActivatedExtents == true ) {
							// Unit-activated extents test the cursor world point, minus the
							// interaction's offsets divided by zoom and parallax, against the
							// polygon. With gamepad cursor or tooltip radius on, the polygon first
							// grows by twice the cursor radius.
							Vector2 activationPoint	= worldPosition;
							float parallaxAmount	= currentThing.GetParallaxAmount();
							Vector2 extentOffset	= new Vector2( currentThing.Interaction.Data.OffsetX, currentThing.Interaction.Data.OffsetY + currentThing.Interaction.Data.ExtentOffsetY );
							if( currentThing.m_animation != null && currentThing.m_animation.Data.ScreenScaling == true ) {
								extentOffset /= Camera.Zoom;
							}
							extentOffset /= parallaxAmount;
							activationPoint -= extentOffset;
							activationPoint = Functions.ParallaxWorldlocation( activationPoint, 1.0f / parallaxAmount );
							float distanceToObject = Functions.distanceSqrd( currentThing.getUseLocation(), activationPoint );

							int groupIndex = World.GetGroupIndex( currentThing.getFirstGroupName() );
							if( groupIndex > closestLayer || ( groupIndex == closestLayer && distanceToObject < closestDistance ) ) {
								float extentOffsetY = Functions.calcZShift( currentThing.getZLocation() ) * parallaxAmount;
								activationPoint.Y += extentOffsetY;
								Polygon poly = currentThing.getGeometry().getPolygon().clone();
								try {
									if( ( ConfigOptions.UseMouse == false && ConfigOptions.GamepadCursorControl == true ) || ConfigOptions.TooltipsOnPlayerRadius > 0.0f ) {
										poly.Expand( poly.Center, ConfigOptions.GamepadCursorRadius * 2 );
									}

									poly.scale( poly.Center, parallaxAmount );

									if( currentThing.m_animation != null && currentThing.m_animation.Data.ScreenScaling == true ) {
										poly.scale( poly.Center, 1.0f / Camera.Zoom );
									}

									if( PolygonHelpers.PointInPolygon( poly, activationPoint ) == true ) {
										closestThing = currentThing;
										closestDistance = distanceToObject;
										closestLayer = groupIndex;
									}
								}
								finally {
									if (poly != null) ((IDisposable)poly).Dispose();
								}
							}
						}
						else if( searchOptions.Angle != NoAngleSearch ) {
							// Angle search keeps things whose use location lies within ArcDistance
							// degrees of the requested angle, measured from the search location.
							float angle			= MathHelper.ToRadians( currentThing.Interaction.Data.ArcDistance );
							float pointingAngle	= Functions.GetAngle( location, currentThing.getUseLocation( searchOptions.UseParallax ) );

							float distanceAngle = Functions.arcDistance( searchOptions.Angle, pointingAngle );
							if( distanceAngle < angle && distanceAngle < closestAngle ) {
								closestThing = currentThing;
								closestDistance = closestAngle;
							}
						}
						else {
							// Nearest search: squared distance to the use location within the
							// combined radius. A use distance of 20, reach 30 and cursor radius 40
							// give 90, or 8100 squared.
							float distance = currentThing.getUseDistance();
							if( searchOptions.UseReach == true && currentThing.Interaction.Data.AutoActivate == false ) {
								distance += unit.Data.UseReach;
							}
							if( ConfigOptions.UseMouse == false && ConfigOptions.GamepadCursorControl == true ) {
								distance += ConfigOptions.GamepadCursorRadius;
							}
							float dist = Functions.sqr( distance );

							float distanceToObject = Functions.distanceSqrd( location, currentThing.getUseLocation( searchOptions.UseParallax ) );
							if( distanceToObject < dist && distanceToObject < closestDistance ) {
								closestThing = currentThing;
								closestDistance = distanceToObject;
							}
						}
					}
				}
			}

			return closestThing;
		}	//	FindUseableThing

		//	----------------------------------------------------------------------------

		public bool UseThing( bool doFx ) {
			// A connected client reports success without acting. The server records an event for
			// clients before applying the use locally.
			if( this.UseTarget == null ) {
				return false;
			}

			if( Server.IsServer == false && Client.State != ClientState.Disconnected ) {
				return true;
			}

			if( Server.IsServer == true ) {
				// Create event the clients must replicate
				Server.AddEvent( new Event { EventType = EventType.UseThing, UserId = this.ActiveUnit.Id, UsedId = this.UseTarget.Id } );
			}
			this.ActiveUnit.Use( this.UseTarget, doFx );

			// A target that is no longer alive after use is cleared along with any queued
			// auto-use.
			if( this.UseTarget.isAlive() == false ) {
				this.ClearUseTarget( true );
			}
			return true;
		}	//	UseThing

		//	----------------------------------------------------------------------------

		public void RequestPersistentRumble( float fraction, float duration ) {
			// Same intensity on both motors.
			this.RequestPersistentRumble( fraction, fraction, duration );
		}	//	RequestPersistentRumble

		//	----------------------------------------------------------------------------

		public void RequestPersistentRumble( float leftFraction, float rightFraction, float duration ) {
			// Ignored when both sides are zero or less, or the duration is not positive, so no
			// empty entries enter the list.
			if( leftFraction <= 0.0f && rightFraction <= 0.0f ) {
				return;
			}
			if( duration <= 0.0f ) {
				return;
			}

			RumbleRequest rumbleRequest = new RumbleRequest();
			rumbleRequest.LeftIntensity = leftFraction;
			rumbleRequest.RightIntensity = rightFraction;
			// EndTime is absolute: at 12.0 s with a duration of 0.5 s, the request ends at 12.5 s.
			rumbleRequest.EndTime = (float)ScreenManager.ElapsedTime + duration;

			this._rumbleRequests.Add( rumbleRequest );
		}	//	RequestPersistentRumble

		//	----------------------------------------------------------------------------

		public void RequestRumble( float fraction ) {
			// Requests of zero or less are dropped before the config and pad checks.
			if( fraction <= 0.0f ) {
				return;
			}
			this.RequestRumble( fraction, fraction );
		}	//	RequestRumble

		//	----------------------------------------------------------------------------

		public void RequestRumble( float leftFraction, float rightFraction ) {
			if( ConfigOptions.Rumble == false ) {
				return;
			}

			// If Player owns the gamepad, but that gamepad is not being used this frame, do not produce rumble.
			if( PlayerManager.Inputs[this.Index] == null || PlayerManager.Inputs[this.Index].UsingMouse ) {
				return;
			}

			// PS4
			if ( ConfigOptions.PS4Gamepad ) {
				// The pad-type multiplier is applied before clamping, so a multiplier above 1
				// reaches full strength sooner; e.g. 0.6 × 2 = 1.2 clamps to 1.0.
				leftFraction  *= ConfigOptions.PS4GamepadRumbleMultiplier;
				rightFraction *= ConfigOptions.PS4GamepadRumbleMultiplier;
			} else {		// XB1
				leftFraction  *= ConfigOptions.NonPS4GamepadRumbleMultiplier;
				rightFraction *= ConfigOptions.NonPS4GamepadRumbleMultiplier;
			}

			leftFraction = MathHelper.Clamp( leftFraction, 0.0f, 1.0f);
			rightFraction = MathHelper.Clamp( rightFraction, 0.0f, 1.0f);

			// Combined by maximum, not by sum: two requests of 0.5 give 0.5.
			this._leftRumbleFraction = Math.Max( this._leftRumbleFraction, leftFraction );
			this._rightRumbleFraction = Math.Max( this._rightRumbleFraction, rightFraction );
		}	//	RequestRumble

		//	----------------------------------------------------------------------------

		public void StopRumble() {
			// Unlike the silent catch in UpdateRumble, a failed vibration call trips a debug
			// assert here. Persistent requests are cleared too.
			this._leftRumbleFraction = 0.0f;
			this._rightRumbleFraction = 0.0f;

			try {
				GamePad.SetVibration( this.ControllerIndex, this._leftRumbleFraction, this._rightRumbleFraction );
			}
			catch( Exception e ) {
				System.Diagnostics.Debug.Assert( false, e.Message );
			}

			this._rumbleRequests.Clear();
		}	//	StopRumble

		//	----------------------------------------------------------------------------

		private static List< LivingThing >		s_nearbyTargets = new List< LivingThing >();

		public LivingThing GetMouseoverTarget( Vector2 worldLocation ) {

			// Collects living auto-lockable things whose selection shape contains the point. It
			// then returns the active unit's current target if that is among them, and otherwise
			// the nearest one by squared distance. An active unit is assumed.
			Point point = Functions.getPoint( worldLocation );

			s_nearbyTargets.Clear();
			foreach( LivingThing livingThing in ThingManager.AutoLockable ) {
				LivingThing		unit = livingThing;
				if( unit.isAlive() == false ) {
					continue;
				}

				// The active unit can still be selected if its data allows selecting itself, or if
				// its reticle weapon can target self.
				if( unit == this.ActiveUnit && unit.m_thingData.CanSelectSelf == false ) {			// Never allow the active unit to be selected
					Weapon weapon = this.ActiveUnit.GetReticleWeapon();

					if( weapon == null || weapon.Data.CanTargetSelf == false ) {
						continue;
					}
				}

				// Selection sizes are scaled by the unit's scale. A rectangle (width and height
				// both nonzero) is used first, then a radius, then the unit's own area.
				float	selectionRadius	= unit.m_thingData.SelectionRadius * unit.getScale();
				float	selectionWidth	= unit.m_thingData.SelectionWidth  * unit.getScale();
				float	selectionHeight	= unit.m_thingData.SelectionHeight * unit.getScale();

				//	Prefer Area to Circle.

				if( selectionWidth != 0.0f && selectionHeight != 0.0f ) {
					// The rectangle is raised by half its height and shifted by SelectionShiftY; a
					// height of 100 and shift of 10 at scale 1 give an offset of -40.
					Vector2 heightOffset = new Vector2( 0.0f, ( selectionHeight * -0.5f ) + ( unit.m_thingData.SelectionShiftY * unit.getScale() ) );

					Rectangle area = Functions.getRectangle( unit.getLocation() + heightOffset, new Point( (int)selectionWidth, (int)selectionHeight ) );
					if( area.Contains( point ) == true ) {
						s_nearbyTargets.Add( unit );
					}
				}
				else if( selectionRadius != 0.0f ) {
					if( unit == this.ActiveUnit.GetTargetThing() ) {	// Activeunit's target is a little more sticky than other things
						// A radius of 50 becomes 70 for the active unit's current target.
						selectionRadius *= 1.4f;
					}

					if( Functions.withinDistance( worldLocation, unit.getLocation(), selectionRadius ) ) {
						s_nearbyTargets.Add( unit );
					}
				}
				else if( unit.getArea().Contains( point ) == true ) {
					s_nearbyTargets.Add( unit );
				}
			}

			//	Now we have all the things we could possibly select, select the closest one to the mouse.

			LivingThing	closestTarget		= null;
			float		closestDistanceSqrd	= float.MaxValue;

			// If the active unit's target is another unit, we always select that unit, no matter its distance
			foreach( LivingThing livingThing in s_nearbyTargets ) {
				LivingThing		unit = livingThing;
				if( unit == this.ActiveUnit.GetTargetThing() ) {
					return unit;
				}

				float distanceToUnitSqrd = Functions.distanceSqrd( worldLocation, unit.getLocation() );

				if( distanceToUnitSqrd < closestDistanceSqrd ) {
					closestTarget		= unit;
					closestDistanceSqrd	= distanceToUnitSqrd;
				}
			}

			return closestTarget;
		}	//	GetMouseoverTarget

		//	----------------------------------------------------------------------------

		public Weapon GetWeapon( string name ) {
			// These forwarders assume an active unit.
			return this.ActiveUnit.GetWeapon( name );
		}	//	GetWeapon

		//	----------------------------------------------------------------------------

		public Weapon GetWeapon( string weaponName, int slot ) {
			return this.ActiveUnit.GetWeapon( weaponName, slot );
		}	//	GetWeapon

		//	----------------------------------------------------------------------------

		public Weapon GetPrimaryWeapon() {
			return this.ActiveUnit.GetPrimaryWeapon();
		}	//	GetPrimaryWeapon

		//	----------------------------------------------------------------------------

		public void AutoSelectWeaponSlot() {

			//	Special weapon override.

			if( this.ReticleSlot != Weapon.SlotType.SPECIAL ) {
				// Unless the slot is SPECIAL, a reticle weapon for the current slot keeps the
				// selection; SPECIAL always picks again. Otherwise the first equipped weapon among
				// slots 0 to 3 sets the slot and records the time, and with none equipped nothing
				// changes.
				Weapon currentReticleWeapon = this.ActiveUnit.GetReticleWeapon();
				if( currentReticleWeapon != null ) {
					return;
				}
			}

			//	Try to select the first equipped weapon.

			for( int i = 0 ; i < 4 ; ++i ) {
				Weapon weapon = this.ActiveUnit.Arsenal.getEquippedWeapon( i );

				if( weapon != null ) {
					this.ReticleSlot = weapon.Data.SlotType;
					this.ReticleSlotSetTime = World.ElapsedTime;
					break;
				}

			}

		}	//	AutoSelectWeaponSlot

		//	----------------------------------------------------------------------------

		public override string ToString() {
			// Reports the one-based PlayerIndex rather than Index.
			return string.Format( "Player Index = {0}, Controller Index = {1}, ActiveUnit = {2}", this.PlayerIndex, this.ControllerIndex, this.ActiveUnit.ToShortString() );
		}	//	ToString

		//	----------------------------------------------------------------------------

	}	//	Player

	//	----------------------------------------------------------------------------

}	//	FENRELIX.Code.Players
