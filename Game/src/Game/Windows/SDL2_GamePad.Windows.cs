/*
 * Connects SDL2 game controllers to the game's shared `GamePad.GamePads` slot array and turns each
 * controller's SDL state into a `GamePadState`. `Init` registers controller mappings and opens the
 * controllers that are already connected. After that, `OnAdded` and `OnRemoved` fill and clear
 * slots as devices come and go, and `Cleanup` disposes every slot. `Update` pumps SDL's controller
 * state, which each instance's `ReadState` then samples. `SetVibration` drives rumble using
 * whichever haptic mode `OnAdded` found to be supported. `SetLightBarColor` writes to a sysfs LED
 * path that `OnAdded` may assign on Linux.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SDL2;
using FENRELIX;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Helpers;
using System.Runtime.InteropServices;

namespace Game.Windows
{
	public sealed class SDL2_GamePad : IPlatformGamePad, IDisposable
	{

        /// <summary>
        /// How `SetVibration` drives the haptic device, chosen once per controller in `OnAdded`
        /// from what SDL reports as supported.
        /// </summary>
        public enum HapticType
        {
            Simple,
            LeftRight,
            LeftRightMacHack
        }

		/// <summary>
		/// One effect description shared by every instance, so it is shared static state.
		/// `SetVibration` overwrites its length and magnitudes just before each
		/// `SDL_HapticNewEffect` call. The length set here is only the value used when `OnAdded`
		/// tests whether the effect is supported.
		/// </summary>
		private static SDL.SDL_HapticEffect leftRightEffect = new SDL.SDL_HapticEffect
		{
            type = 4, // SDL_HAPTIC_LEFTRIGHT
            leftright = new SDL.SDL_HapticLeftRight
			{
                type = 4, // SDL_HAPTIC_LEFTRIGHT
                length = 4292967295u,
                large_magnitude = ushort.MaxValue,
                small_magnitude = ushort.MaxValue
			}
		};
		/// <summary>
		/// The two magnitudes for the custom effect, left then right, written by `SetVibration`.
		/// </summary>
		private static ushort[] leftRightMacHackData = new ushort[2];
		/// <summary>
		/// Pinned so the array never moves and the raw pointer stored in the custom effect stays
		/// valid for SDL to read. The handle is never freed, so the array stays pinned for the life
		/// of the process.
		/// </summary>
		private static GCHandle leftRightMacHackPArry = GCHandle.Alloc(leftRightMacHackData, GCHandleType.Pinned);
		private static IntPtr leftRightMacHackPtr = leftRightMacHackPArry.AddrOfPinnedObject();

		private static SDL.SDL_HapticEffect leftRightMacHackEffect = new SDL.SDL_HapticEffect
		{
			type = 2048, // SDL_HAPTIC_CUSTOM
			custom = new SDL.SDL_HapticCustom
			{
				type = 2048, // SDL_HAPTIC_CUSTOM
				length = 4292967295u,
				channels = 2,
				period = 1,
				samples = 2,
				data = leftRightMacHackPtr
			}
		};

		public static ulong[] SteamControllerHandles = new ulong[16];

		public IntPtr Controller;
		public IntPtr Haptic;

		/// <summary>
		/// Fixed at construction; selects the branch taken in `SetVibration`.
		/// </summary>
		private HapticType HapticMode;
		/// <summary>
		/// A sysfs LED path prefix ending in ':', or empty when the pad has no light bar. `OnAdded`
		/// also reads it on other instances to count which light bars are already taken.
		/// </summary>
		private string LightBar;

		/// <summary>
		/// Id of the effect last created on this device, or -1 when there is none. It is kept so
		/// the old effect can be destroyed before a new one is made.
		/// </summary>
		private int _lastHapticEffectId;

		/// <summary>
		/// True only when `ScePad.Init` returned 0 in `Init`; `OnAdded` then wraps matching pads in
		/// `Sce_GamePad` instead of this class.
		/// </summary>
		private static bool s_scePadEnabled;
		
		private string _Name;
		public string Name
		{
			get { return _Name; }
			private set { _Name = value; }
		}
		
		private string _GUID;
		public string GUID
		{
			get { return _GUID; }
			private set { _GUID = value; }
		}


		public SDL2_GamePad(string name, string guid, IntPtr controller, IntPtr haptic, HapticType hapticType, string lightBar)
		{
			Name = name;
			GUID = guid;
			Controller = controller;
			Haptic = haptic;
            HapticMode = hapticType;
			LightBar = lightBar;
			_lastHapticEffectId = -1;
		}
		
		/// <summary>
		/// Runs `Dispose` if the object was never disposed explicitly; `Dispose` suppresses this
		/// finalizer once it has run.
		/// </summary>
		~SDL2_GamePad()
		{
			Dispose();
		}

		// some controllers have haptic subcomponent but SDL haptic operations fail
		public bool SetVibration(float left, float right, uint duration)
		{
			// Without a haptic handle there is nothing to drive, so the call reports failure.
			if (Haptic == IntPtr.Zero)
			{
				return false;
			}

			// Zero or negative on both motors stops every effect on the device. This path then
			// falls through to the final `return false`.
			if (left <= 0.0f && right <= 0.0f)
			{
				SDL.SDL_HapticStopAll(Haptic);
			}
			else if (HapticMode == HapticType.LeftRight)
			{
                // Destroys the previous effect first so at most one effect per device exists
                // between calls.
                if (_lastHapticEffectId >= 0)
                {
                    SDL.SDL_HapticDestroyEffect(Haptic, _lastHapticEffectId);
                    _lastHapticEffectId = -1;
                }

                leftRightEffect.leftright.length = duration;
                // Magnitudes are scaled assuming 0 to 1, and the cast truncates: 0.5 gives 65535 *
                // 0.5 = 32767.5, which becomes 32767.
                leftRightEffect.leftright.large_magnitude = (ushort)(ushort.MaxValue * left);
                leftRightEffect.leftright.small_magnitude = (ushort)(ushort.MaxValue * right);
                _lastHapticEffectId = SDL.SDL_HapticNewEffect(Haptic, ref leftRightEffect);
                return SDL.SDL_HapticRunEffect(Haptic, _lastHapticEffectId, 1) == 0;
			}
			else if (HapticMode == HapticType.LeftRightMacHack)
			{
                if (_lastHapticEffectId >= 0)
                {
                    SDL.SDL_HapticDestroyEffect(Haptic, _lastHapticEffectId);
                    _lastHapticEffectId = -1;
                }

				// Same destroy-then-create sequence as the branch above, but the magnitudes go
				// into the pinned array that the custom effect points at.
				leftRightMacHackEffect.custom.length = duration;
				leftRightMacHackData[0] = (ushort)(ushort.MaxValue * left);
				leftRightMacHackData[1] = (ushort)(ushort.MaxValue * right);
				_lastHapticEffectId = SDL.SDL_HapticNewEffect(Haptic, ref leftRightMacHackEffect);
				return SDL.SDL_HapticRunEffect(Haptic, _lastHapticEffectId, 1) == 0;
			}
			else
			{
				// Simple rumble has a single strength, so the stronger of the two motors wins, for
				// example left 0.2 and right 0.7 plays at 0.7. It relies on `SDL_HapticRumbleInit`
				// having been called in `OnAdded`.
				return SDL.SDL_HapticRumblePlay(Haptic, Math.Max(left, right), duration) == 0;
			}

			return false;
		}

		public void SetLightBarColor(Color color)
		{
			// Pads without a light-bar path ignore colour changes.
			if (string.IsNullOrEmpty(LightBar))
			{
				return;
			}

			try
			{
				// The path ends in ':', so "red/brightness" etc. complete it to each colour's LED
				// directory and brightness file. Each channel gets its 0–255 byte written as text.
				File.WriteAllText(LightBar + "red/brightness", color.R.ToString());
				File.WriteAllText(LightBar + "green/brightness", color.G.ToString());
				File.WriteAllText(LightBar + "blue/brightness", color.B.ToString());
			}
			catch
			{
				// Any write failure disables the light bar for good, so later calls return early.
				// It also stops this pad from counting as holding a light bar in `OnAdded`.
				LightBar = string.Empty;
			}
		}

		public GamePadState ReadState(GamePadDeadZone deadZone, float deadZoneSize = 0.27f)
		{
			short rawAXStickLeftX = SDL.SDL_GameControllerGetAxis(Controller, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTX);
			// Axes are signed 16-bit; dividing by 32767 maps them to about -1..1, for example
			// 16384 becomes roughly 0.5. -32768 lands just below -1.
			float stickLeftX = rawAXStickLeftX / 32767.0F;

			short rawAXStickLeftY = SDL.SDL_GameControllerGetAxis(Controller, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY);
			float stickLeftY = rawAXStickLeftY / 32767.0F;

			short rawAXStickRightX = SDL.SDL_GameControllerGetAxis(Controller, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTX);
			float stickRightX = rawAXStickRightX / 32767.0F;

			short rawAXStickRightY = SDL.SDL_GameControllerGetAxis(Controller, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTY);
			float stickRightY = rawAXStickRightY / 32767.0F;

			// Y is negated so that pushing a stick up gives a positive Y. SDL reports up as
			// negative.
			GamePadThumbSticks thumbStics = new GamePadThumbSticks(new Vector2(stickLeftX, -stickLeftY), new Vector2(stickRightX, -stickRightY));
			thumbStics.ApplyDeadZone(deadZone, deadZoneSize);

			short rawAXTriggerL = SDL.SDL_GameControllerGetAxis(Controller, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_TRIGGERLEFT);
			// SDL trigger axes only run from 0 to 32767, so this yields 0..1. The dead zone is not
			// applied to the trigger values themselves, only to the trigger buttons derived below.
			float triggerLeft = rawAXTriggerL / 32767.0F;

			short rawAXTriggerR = SDL.SDL_GameControllerGetAxis(Controller, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_TRIGGERRIGHT);
			float triggerRight = rawAXTriggerR / 32767.0F;

			GamePadTriggers triggers = new GamePadTriggers(triggerLeft, triggerRight);

			// map all to buttons
			Buttons buttons = ReadButtons(Controller);
            // The sticks have already been through `ApplyDeadZone`, so `deadZoneSize` is compared
            // against the adjusted values, not the raw ones.
            buttons |= StickToButtons(thumbStics.Left, Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight, Buttons.LeftThumbstickUp, Buttons.LeftThumbstickDown, deadZoneSize);
			buttons |= StickToButtons(thumbStics.Right, Buttons.RightThumbstickLeft, Buttons.RightThumbstickRight, Buttons.RightThumbstickUp, Buttons.RightThumbstickDown, deadZoneSize);
			buttons |= TriggerToButtons(triggers.Left, Buttons.LeftTrigger, deadZoneSize);
			buttons |= TriggerToButtons(triggers.Right, Buttons.RightTrigger, deadZoneSize);
						
			GamePadButtons gamePadButtons = new GamePadButtons(buttons);
			// The D-pad is built from the same combined mask, so it reflects the four D-pad bits
			// read from SDL.
			GamePadDPad gamePadDPad = new GamePadDPad(buttons);

			GamePadState gamePadState = new GamePadState(thumbStics, triggers, gamePadButtons, gamePadDPad);
			return gamePadState;
		}
		
		public void Dispose()
		{
			// Closes the haptic device before the controller it was opened from. Each handle is
			// zeroed so a second call, such as from the finalizer, skips the close.
			if (Haptic != IntPtr.Zero)
			{
				SDL.SDL_HapticClose(Haptic);
				Haptic = IntPtr.Zero;
			}

			if (Controller != IntPtr.Zero)
			{
				SDL.SDL_GameControllerClose(Controller);
				Controller = IntPtr.Zero;
			}
			// Clears any SDL error left by the closes so it is not reported by a later
			// `SDL_GetError` call.
			SDL.SDL_ClearError();

			LightBar = string.Empty;
			GC.SuppressFinalize(this);
		}

        public static void Init()
        {
            // Init the controller PS3/PS4 subsystem
            try
            {
                // The secondary pad library counts as usable only when its init returns 0. Any
                // exception leaves it disabled and is logged.
                s_scePadEnabled = 0 == ScePad.Init();
            }
            catch (Exception e)
            {
                // Can't initialize Sce Pad.
                Log.Error("Unabled to initialize scePad {0}", e);
                s_scePadEnabled = false;
            }

            // Built-in mappings are registered before any controller is opened, so the devices
            // enumerated below already use them.
            SDL.SDL_GameControllerAddMapping("6d0416c2000000000000504944564944,Logitech Dual Action,a:b1,b:b2,y:b3,x:b0,start:b9,guide:b12,back:b8,dpup:h0.1,dpleft:h0.8,dpdown:h0.4,dpright:h0.2,leftshoulder:b4,rightshoulder:b5,leftstick:b10,rightstick:b11,leftx:a0,lefty:a1,rightx:a2,righty:a3,lefttrigger:b6,righttrigger:b7");
            SDL.SDL_GameControllerAddMapping("4c05c405000000000000504944564944,PLAYSTATION(R)4,a:b1,b:b2,y:b3,x:b0,start:b9,guide:b12,back:b8,leftstick:b10,rightstick:b11,leftshoulder:b4,rightshoulder:b5,dpup:h0.1,dpleft:h0.8,dpdown:h0.4,dpright:h0.2,leftx:a0,lefty:a1,rightx:a2,righty:a5,lefttrigger:b6,righttrigger:b7,");
            SDL.SDL_GameControllerAddMapping("4c05cc09000000000000504944564944,PLAYSTATION(R)4 DS4v2,a:b1,b:b2,y:b3,x:b0,start:b9,guide:b12,back:b8,leftstick:b10,rightstick:b11,leftshoulder:b4,rightshoulder:b5,dpup:h0.1,dpleft:h0.8,dpdown:h0.4,dpright:h0.2,leftx:a0,lefty:a1,rightx:a2,righty:a5,lefttrigger:b6,righttrigger:b7,");		// Ahh why can't we just have 1 P4 :(
            SDL.SDL_GameControllerAddMapping("4c056802000000000000504944564944,PLAYSTATION(R)3 Controller,a:b14,b:b13,x:b12,y:b15,start:b3,guide:b16,back:b0,leftstick:b1,rightstick:b2,leftshoulder:b10,rightshoulder:b11,dpup:b4,dpleft:b6,dpdown:b7,dpright:b5,leftx:a0,lefty:a1,rightx:a2,righty:a3,lefttrigger:b8,righttrigger:b9"); // Ps3 controller

            // An optional mapping database next to the executable is loaded after the built-in
            // entries when the file exists.
            string sdlDBPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gamecontrollerdb.txt");
            if (File.Exists(sdlDBPath))
            {
                SDL.SDL_GameControllerAddMappingsFromFile(sdlDBPath);
            }
			
			SDL.SDL_Event[] events = new SDL.SDL_Event[1];
			SDL.SDL_PumpEvents();
			// Takes only device-added events off the SDL queue, one at a time, for controllers
			// already present at start-up. Each event's `which` is the device index that `OnAdded`
			// opens.
			while (SDL.SDL_PeepEvents(events, 1, SDL.SDL_eventaction.SDL_GETEVENT, SDL.SDL_EventType.SDL_CONTROLLERDEVICEADDED, SDL.SDL_EventType.SDL_CONTROLLERDEVICEADDED) == 1)
			{
				// open controller
				OnAdded(events[0].cdevice.which);
			}
        }

        // Open controller and add it to GamePad.Pads array if there is a free index
        public static void OnAdded(int index)
        {
            int freeIndex = -1;
            // Takes the first empty slot. When all slots are full the device is never opened and
            // is ignored.
            for (int i = 0; i < GamePad.GamePads.Length; ++i)
            {
                if (GamePad.GamePads[i] == null)
                {
                    freeIndex = i;
                    break;
                }
            }

            if (freeIndex == -1)
            {
                // return since we don't have any free players
                return;
            }

			string systemName = SDL.SDL_GetPlatform();
	        // Cleared so that a failure reported by `SDL_GetError` below comes from this open
	        // call.
	        SDL.SDL_ClearError();

			IntPtr controller = SDL.SDL_GameControllerOpen(index);
			if (controller == IntPtr.Zero)
			{
				Console.WriteLine("CONTROLLER OPEN ERROR: " + SDL.SDL_GetError());
			}
			else
			{
				IntPtr joystick = SDL.SDL_GameControllerGetJoystick(controller);
				IntPtr haptic = IntPtr.Zero;
				SDL2_GamePad.HapticType hapticType = SDL2_GamePad.HapticType.Simple;

                // A haptic open failure is only logged; the controller is still added, just
                // without rumble.
                if (SDL.SDL_JoystickIsHaptic(joystick) == 1)
                {
                    haptic = SDL.SDL_HapticOpenFromJoystick(joystick);
                    if (haptic == IntPtr.Zero)
                    {
                        Console.WriteLine("HAPTIC OPEN ERROR: " + SDL.SDL_GetError());
                    }
                }

                if (haptic != IntPtr.Zero)
                {
                    // test haptic support and select type
                    // seems the SDL2 team changed LeftRight effect to unsupported on Mac to force fallback to simple
                    // these hacks not required anymore but maybe useful in the future
                    if (systemName.Equals("Mac OS X") && SDL.SDL_HapticEffectSupported(haptic, ref leftRightMacHackEffect) == 1)
                    {
                        hapticType = SDL2_GamePad.HapticType.LeftRightMacHack;
                    }
                    else if (!systemName.Equals("Mac OS X") && SDL.SDL_HapticEffectSupported(haptic, ref leftRightEffect) == 1)
                    {
                        hapticType = SDL2_GamePad.HapticType.LeftRight;
                    }
                    else if (SDL.SDL_HapticRumbleSupported(haptic) == 1)
                    {
                        hapticType = SDL2_GamePad.HapticType.Simple;
                        SDL.SDL_HapticRumbleInit(haptic);
                    }
                    else
                    {
                        SDL.SDL_HapticClose(haptic);
                        haptic = IntPtr.Zero;
                    }
                }
				
                string name = SDL.SDL_GameControllerName(controller);
				
				string guidString;
				// Off Windows the id is built from vendor and product ids as low byte then high
				// byte in lowercase hex. For example, vendor 0x1234 and product 0xABCD give
				// "3412cdab". A zero vendor and product fall back to the literal "xinput".
				if (!systemName.Equals("Windows"))
				{
	                ushort vendorPId = SDL.SDL_JoystickGetVendor(joystick);
	                ushort productPId = SDL.SDL_JoystickGetProduct(joystick);

	                // 360 controller doesn't seem to be unique via guid?
	                if (vendorPId == 0 && productPId == 0)
	                {
		                guidString = "xinput";
	                }
	                else
	                {
		                guidString = string.Format("{0:x2}{1:x2}{2:x2}{3:x2}",
	                                               vendorPId & 0xff, vendorPId >> 8,
	                                               productPId & 0xff, productPId >> 8);
	                }
				}
				else
				{
					// windows doesn't give out a guid with lowercase chars so we cannot use the SDL_JoystickGetGUIDString as it will not match keys in gun.json

	                StringBuilder builder = new StringBuilder();
					// 33 bytes holds SDL's 32-character GUID text plus its terminator.
					byte[] raw = new byte[33];
					SDL.SDL_JoystickGetGUIDString(SDL.SDL_JoystickGetGUID(joystick), raw, raw.Length);
					bool allZeros = true;
					// A GUID made only of '0' characters and terminators counts as empty.
					foreach (byte c in raw)
					{
						if (c != '0' && c != '\0')
						{
							allZeros = false;
							break;
						}
					}					
					if (allZeros)
					{
						// x-input doesn't give out any vid or pid
						builder.Append("xinput");
					}
					else
					{
						// Only the first eight characters of the GUID text form the id, matching
						// the eight-character form built on other platforms.
						builder.Append((char)raw[0]);
						builder.Append((char)raw[1]);
						builder.Append((char)raw[2]);
						builder.Append((char)raw[3]);
						builder.Append((char)raw[4]);
						builder.Append((char)raw[5]);
						builder.Append((char)raw[6]);
						builder.Append((char)raw[7]);
					}										
					guidString = builder.ToString();
				}

				string lightBarPath = string.Empty;
				
				// Only on Linux, and only for one specific id, does the code look for sysfs LED
				// directories whose names contain a fixed identifier. It keeps those ending in
				// "blue" and trims each to the prefix up to and including the last ':'.
				if (systemName.Equals("Linux") && guidString.Equals("4c05c405"))
				{
					// compute number of existing sony light bars
					List<string> lightbars = new List<string>();
	                var dirs = Directory.GetDirectories("/sys/class/leds/");

					foreach (var dir in dirs)
					{
						if (dir.Contains("054C:05C4") && dir.EndsWith("blue"))
						{
							lightbars.Add(dir.Substring(0, dir.LastIndexOf(':') + 1));
						}
					}

					// Counts the pads that already hold a light bar and gives this pad the next
					// unused directory in enumeration order. For example, with two found and one
					// already taken, it gets the second one. If all are taken, it gets none.
					int c = 0;
					for (int i = 0; i < GamePad.GamePads.Length; ++i)
					{
						SDL2_GamePad sibling = GamePad.GamePads[i] as SDL2_GamePad;

						if (sibling != null)
						{
							if (!string.IsNullOrEmpty(sibling.LightBar))
							{
								c++;
							}
						}						
					}

					if (c < lightbars.Count)
					{
						lightBarPath = lightbars[c];
					}
				}

                // With the secondary pad library enabled, a pad with this exact name goes into the
                // slot as `Sce_GamePad`. Its haptic handle and light-bar path are not passed on.
                if (s_scePadEnabled && name == "PLAYSTATION(R)4")
				{
					GamePad.GamePads[freeIndex] = new Sce_GamePad(name, guidString, freeIndex, controller);
				}
                else
					GamePad.GamePads[freeIndex] = new SDL2_GamePad(name, guidString, controller, haptic, hapticType, lightBarPath);
			}
		}

		// Close controller and remove it from GamePads array
		public static void OnRemoved(int id)
		{
			// `id` is an SDL instance id, not the device index used by `OnAdded`, so it is turned
			// back into the controller handle for matching.
			IntPtr controller = SDL.SDL_GameControllerFromInstanceID(id);

			for (int i = 0; i < GamePad.GamePads.Length; ++i)
			{
				SDL2_GamePad gp = GamePad.GamePads[i] as SDL2_GamePad;
				// Slots holding either pad type with a different controller handle are skipped.
				// Matching slots are disposed and cleared, and empty slots are simply set to null
				// again.
				if (gp != null &&
				    gp.Controller != controller)
				{
					continue;
				}

				Sce_GamePad sgp = GamePad.GamePads[i] as Sce_GamePad;
				if (sgp != null &&
				    sgp.Controller != controller)
				{
					continue;
				}

				if (GamePad.GamePads[i] != null)
					GamePad.GamePads[i].Dispose();
				GamePad.GamePads[i] = null;
			}
		}
		
		public static void Update()
		{
			// Refreshes SDL's controller state; `ReadState` samples whatever this last pumped.
			SDL.SDL_GameControllerUpdate();
		}

		public static void Cleanup()
		{
			// Disposes every occupied slot and empties it, whichever pad type it holds.
			for (int i = 0; i < GamePad.GamePads.Length; ++i)
			{
				IPlatformGamePad gp = GamePad.GamePads[i];
				if (gp == null)
				{
					continue;
				}

				gp.Dispose();

				GamePad.GamePads[i] = null;
			}
		}

        private static Buttons StickToButtons(Vector2 stick, Buttons left, Buttons right, Buttons up, Buttons down, float deadZoneSize)
        {
            Buttons buttons = (Buttons)0;
            // Each direction is a separate bit, so a diagonal past the threshold on both axes sets
            // two buttons. For example, (0.5, 0.5) with 0.27 sets right and up.
            if (stick.X > deadZoneSize) buttons |= right;
            if (stick.X < -deadZoneSize) buttons |= left;
            if (stick.Y > deadZoneSize) buttons |= up;
            if (stick.Y < -deadZoneSize) buttons |= down;
            return buttons;
        }

        private static Buttons TriggerToButtons(float trigger, Buttons button, float deadZoneSize)
        {
            Buttons buttons = (Buttons)0;
            // Strictly greater than the threshold: a trigger at exactly `deadZoneSize` does not
            // press.
            if (trigger > deadZoneSize) buttons |= button;
            return buttons;
        }

        private static Buttons ReadButtons(IntPtr device)
        {
            Buttons buttons = (Buttons)0;

            // SDL reports 1 for pressed, and each pressed button ORs its own flag into the mask.
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A) == 1) buttons |= Buttons.A;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_B) == 1) buttons |= Buttons.B;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_X) == 1) buttons |= Buttons.X;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_Y) == 1) buttons |= Buttons.Y;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSHOULDER) == 1) buttons |= Buttons.LeftShoulder;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSHOULDER) == 1) buttons |= Buttons.RightShoulder;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_BACK) == 1) buttons |= Buttons.Back;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_START) == 1) buttons |= Buttons.Start;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSTICK) == 1) buttons |= Buttons.LeftStick;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSTICK) == 1) buttons |= Buttons.RightStick;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_UP) == 1) buttons |= Buttons.DPadUp;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_DOWN) == 1) buttons |= Buttons.DPadDown;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_LEFT) == 1) buttons |= Buttons.DPadLeft;
            if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_RIGHT) == 1) buttons |= Buttons.DPadRight;

            return buttons;
        }


    }
}
