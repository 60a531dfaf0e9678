using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace Game.Windows
{
	/// <summary>
	/// DLL binding class for Scarlet's ScePad library.
	/// Duck typed the documentation from the DualSense SDK for the XINPUT equivalent, but the facts haven't been 100% validated.
	/// Official SDK for the PlayStation consoles is provided under the <a href="https://www.playstation.com/en-us/legal/psdevsdk/">PlayStation SDK Policy</a> and <a href="https://www.sie.com/en/corporate/privacypolicy/eu_ukprivacy.html#eu_notice">EU & UK Notice</a>
	/// </summary>
	public static class ScePad
	{
		#region library internal configuration
		/// <summary>
		/// Official Windows ScePad x64 runtime and build library, provided by PlayStation for Scarlet.
		/// </summary>
		const string _nativeLibName = "libScePad_x64.dll";
		#endregion

		#region DLL Exposed Structures
		/// <summary>
		/// Analog buttons representation of the on-gamepad numeric data for diffrent trigger presses.
		/// </summary>
		public struct AnalogButtons
		{
			/// <summary>
			/// The left bumper, while not pressed is 0 and becomes 255 when fully pressed. Because it takes an analog value, this allows partial presses.
			/// Typically, fully-pressed is considered 'Tightening' a brake or accelerating a car. This has been simulated into the Input system by ObsoleteInput.CreateFromScePad for continuity to other controller types.
			/// </summary>
			public byte L2;
			/// <summary>
			/// The right bumper, while not pressed is 0 and becomes 255 when fully pressed. Because it takes an analog value, this allows partial presses.
			/// Typically, fully-pressed is considered 'Tightening' a brake or accelerating a car. This has been simulated into the Input system by ObsoleteInput.CreateFromScePad for continuity to other controller types.
			/// </summary>
			public byte R2;
			/// <summary>
			/// The two padding bytes bring the struct up to the native size alongside the two
			/// trigger bytes. Removing them would shift Orientation and every later field of Data
			/// by two bytes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			/// <summary>
			/// Padding still present from native code.
			/// </summary>
			public byte[] Padding;

			/// <summary>
			/// Converts this to a Vector2, which is a helpful conversion for compatability with controllers that use standard format data.
			/// An approximation of sorts and a translation, as the range of motion is [0:255] and needed to be translated to [0.0:1.0] for common usage.
			/// </summary>
			/// <returns>
			/// A conversion of this that represents the [0:255] L2 and R2 bumper values as a Vector2's [0.0f:1.0f] X and Y. X is the Left bumper.
			/// </returns>
			public Vector2 ToVector2()
			{
				// Divides by 255f, not 255, so the division is done in floating point; integer
				// division would give only 0 or 1. Example: L2 = 128 gives X = 128 / 255f ≈ 0.502,
				// and 255 gives exactly 1.0f.
				return new Vector2(L2 / 255f, R2 / 255f);
			}
		}
		/// <summary>
		/// Analog stick representation of the on-gamepad numeric data for diffrent stick states.
		/// </summary>
		public struct AnalogStick
		{
			/// <summary>
			/// Because data appears to always be reported between [0:255], the center of the boundary range is always reflected at 127.5f.
			/// </summary>
			const float CENTER = 127.5f;
			/// <summary>
			/// This is the X orientation of the given stick, from [0:255] where CENTER is 127.5f.
			/// </summary>
			public byte X;
			/// <summary>
			/// This is the Y orientation of the given stick, from [0:255] where CENTER is 127.5f.
			/// </summary>
			public byte Y;

			/// <summary>
			/// Converts this to a Vector2, which is a helpful conversion for compatability with controllers that use standard format data.
			/// An approximation of sorts and a translation, as the range of motion is [0:255] and needed to be translated to [-1.0:1.0] for common usage.
			/// </summary>
			/// <returns>
			/// A conversion of this that represents the [0:255] stick values as a Vector2 [-1.0f:1.0f]
			/// </returns>
			public Vector2 ToVector2()
			{
				// Y is subtracted from CENTER, not the other way round, so a raw value below
				// center becomes positive Y. This flips the raw byte axis into the Vector2
				// convention where up is positive. Example: Y = 0 gives (127.5 - 0) / 127.5 = 1.0
				// and Y = 255 gives -1.0. Because the center falls between two byte values, a
				// resting stick never maps to exactly zero. Raw 127 gives about -0.0039 on X and
				// raw 128 gives about 0.0039, so callers that test for zero need their own dead
				// zone.
				return new Vector2((X - CENTER) / CENTER, (CENTER - Y) / CENTER);
			}
		}
		/// <summary>
		/// This is the main native data representation that Getreide's Input system uses to abstract away some of the diffrences in the DualSense gamepad.
		/// </summary>
		public struct Data
		{
			/// <summary>
			/// Generated from a System.Flags enumeration, this is a standard bitfield format that Getreide utilizes to detect diffrent gamepad state changes.
			/// </summary>
			public uint Buttons;
			/// <summary>
			/// The DualSense stick, closest to the left side of the controller.
			/// </summary>
			public AnalogStick LeftStick;
			/// <summary>
			/// The DualSense stick, closest to the right side of the controller.
			/// </summary>
			public AnalogStick RightStick;
			/// <summary>
			/// Abstracts the 0:255 range of the diffrent trigger types into one representation.
			/// </summary>
			public AnalogButtons AnalogButtons;
			/// <summary>
			/// Gyroscopic orientation data for the gamepad, currently unused by Getreide Input.
			/// According to DuelSense Windows SDK, a quaternion rotation.
			/// </summary>
			public Quaternion Orientation;
			/// <summary>
			/// According to DuelSense Windows SDK, the direct raw speed of the gyroscope.
			/// </summary>
			public Vector3 Acceleration;
			/// <summary>
			/// According to DuelSense Windows SDK, the calculated rotational orientation of the gyroscope.
			/// </summary>
			public Vector3 AngularVelocity;
			/// <summary>
			/// Native code regarding data concerning the touchpad, currently not exposed to Getreide Input.
			/// </summary>
			public TouchData TouchData;
			/// <summary>
			/// Internal state return from OS indicating whether the controller is desruptfully unplugged or voluntarily placed into idle.
			/// </summary>
			public bool IsConnected;
			/// <summary>
			/// Internal timestamping from Windows boot time in ticks. Return value in milliseconds when converted/divided by 1000000.
			/// </summary>
			public long Timestamp;
			/// <summary>
			/// If the DualSense gamepad is connected to an extension attachment, this gives you information on the type of accessory attached and the data required to assert it's state.
			/// Currently not supported by Getreide Input system.
			/// </summary>
			public ExtensionUnitData ExtensionUnitData;
			/// <summary>
			/// Asserts exactly how many controllers are connected to the system. If changed forcably this can be used to indicate a change in device count (gamepad plugged in mid-run)
			/// </summary>
			public byte ConnectedCount;
			/// <summary>
			/// The Reserve array is part of the marshalled layout, so its SizeConst of 15 must stay
			/// in step with the native struct. Changing it, or reordering any field above it, would
			/// shift every field that follows in the ReadState result. The marshaller only fills
			/// this array when ReadState copies the struct back. A Data created with default has a
			/// null Reserve, while ToString never touches this array.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
			/// <summary>
			/// Padding for native code of Getreide Input system, considered reserve.
			/// </summary>
			public byte[] Reserve;
			
			/// <summary>
			/// ToString magic in order to debug the underlying data structures in the simplest way available. This is especially useful because this struct type is the dataset for both input polling and rumble/lightbar API calls.
			/// </summary>
			/// <returns>Multi-line (\n split) string format that breaks down the struct into a more human readable version.</returns>
			public override string ToString()
			{
				// The text covers only buttons, sticks, triggers and connection state. Motion,
				// touch, timestamp and extension data are left out, so a diff of two ToString
				// results will not show changes in those fields.
				return $"{nameof(ScePad)}.{nameof(Data)}:\n{nameof(Buttons)}: {Buttons}\n{nameof(LeftStick)}: {LeftStick.X} {LeftStick.Y}\n{nameof(RightStick)}: {RightStick.X} {RightStick.Y}\n{nameof(AnalogButtons)}: {AnalogButtons.L2} {AnalogButtons.R2}\n{nameof(IsConnected)}: {IsConnected}\n{nameof(ConnectedCount)}: {ConnectedCount}";
			}
		}
		/// <summary>
		/// Standard System.Flags enumeration, representation of the combined gamepad input.
		/// </summary>
		[Flags]
		public enum Button
		{
			/// <summary>
			/// ScePad reported state that a L3 position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			L3 = 2,
			/// <summary>
			/// ScePad reported state that a R3 position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			R3 = 4,
			/// <summary>
			/// ScePad reported state that a Options position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			Options = 8,
			/// <summary>
			/// ScePad reported state that a Dpad Up position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			Up = 16,
			/// <summary>
			/// ScePad reported state that a Dpad Right position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			Right = 32,
			/// <summary>
			/// ScePad reported state that a Dpad Down position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			Down = 64,
			/// <summary>
			/// ScePad reported state that a Dpad Left position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			Left = 128,
			/// <summary>
			/// ScePad reported state that a L2 position has changed.
			/// There is notable bounce with this trigger and a known hardware miscalibration that will constantly call this value changed if the user's pressure is put right on the threshold.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			L2 = 256,
			/// <summary>
			/// ScePad reported state that a R2 position has changed.
			/// There is notable bounce with this trigger and a known hardware miscalibration that will constantly call this value changed if the user's pressure is put right on the threshold.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			R2 = 512,
			/// <summary>
			/// ScePad reported state that a L1 position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			L1 = 1024,
			/// <summary>
			/// ScePad reported state that a R1 position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			R1 = 2048,
			/// <summary>
			/// ScePad reported state that a Triangle position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			Triangle = 4096,
			/// <summary>
			/// ScePad reported state that a Circle position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			Circle = 8192,
			/// <summary>
			/// ScePad reported state that a Cross position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			Cross = 16384, // PlayStation A _NOT_ XBox B
			/// <summary>
			/// ScePad reported state that a Square position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			Square = 32768,
			/// <summary>
			/// ScePad reported state that a Touchpad position has changed.
			/// Use as a System.Flags enumeration, directly bitwise.
			/// </summary>
			TouchPad = 1048576,
		}
		/// <summary>
		/// Data relating to any extension unit that interfaces with the DualSense gamepad. Currently unsupported by Getreide Input.
		/// </summary>
		public struct ExtensionUnitData
		{
			/// <summary>
			/// OS provided id of the extension unit connected to the system
			/// </summary>
			public uint ExtensionUnitId;
			/// <summary>
			/// Padding for native code of Getreide Input system, considered reserve.
			/// </summary>
			public byte Reserve;
			/// <summary>
			/// Size in bytes of ExtensionUnitData.Data's internal reporting data.
			/// </summary>
			public byte DataLength; // 10 max
			/// <summary>
			/// The native side always fills all 10 bytes of this array. Only the first DataLength
			/// bytes carry meaning, so readers should stop at DataLength rather than at
			/// Data.Length.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			/// <summary>
			/// Actual data from the extension unit
			/// </summary>
			public byte[] Data;
		}
		/// <summary>
		/// Used exclusively with scePadSetLightBar for interfacing the lightbar on the controller.
		/// As of this documetnation and implementation of Getreide input system, this LightBarParam type is compatible with nothing else.
		/// </summary>
		public struct LightBarParam
		{
			/// <summary>
			/// Direct value passed straight to LED in the hexidecimal equivalent range of [00-FF].
			/// </summary>
			public byte R;
			/// <summary>
			/// Direct value passed straight to LED in the hexidecimal equivalent range of [00-FF].
			/// </summary>
			public byte G;
			/// <summary>
			/// Direct value passed straight to LED in the hexidecimal equivalent range of [00-FF].
			/// </summary>
			public byte B;
			/// <summary>
			/// Reserved byte required by the native layout.
			/// </summary>
			public byte Rsv;
		}
		/// <summary>
		/// Native code for representing touchpad data from the Scarlet SDK (PlayStation 5). Currently unsupported in Getreide Input.
		/// </summary>
		public struct Touch
		{
			/// <summary>
			/// Position of the touch on the Touchpad X-AXIS.
			/// </summary>
			public short X;
			/// <summary>
			/// Position of the touch on the Touchpad Y-AXIS.
			/// </summary>
			public short Y;
			/// <summary>
			/// Identifier of the touch, as laid out by the native C types.
			/// </summary>
			public byte Id;
			/// <summary>
			/// These three reserve bytes follow the single Id byte so that each Touch entry has the
			/// size the native TouchData array expects. TouchData.Touch is laid out as two
			/// consecutive Touch entries, so any size mismatch here corrupts the second touch as
			/// well.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			/// <summary>
			/// Padding for native code of Getreide Input system, considered reserve.
			/// </summary>
			public byte[] Reserve;
		}
		/// <summary>
		/// Native code for representing touchpad data from the Scarlet SDK (PlayStation 5). Currently unsupported in Getreide Input.
		/// </summary>
		public struct TouchData
		{
			/// <summary>
			/// This is the total ammount of presses registered on the touchpad, were it compatible.
			/// </summary>
			public byte TouchNum;
			/// <summary>
			/// These seven bytes sit between TouchNum and the Touch array so the array starts where
			/// the native layout places it. TouchNum is a count of active touches, while the array
			/// always holds two entries. Entries beyond TouchNum should not be read as live
			/// touches.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
			/// <summary>
			/// Padding for native code of Getreide Input system, considered reserve.
			/// </summary>
			public byte[] Reserve;
			/// <summary>
			/// The array length is fixed at 2 by the marshalling attribute, whatever TouchNum
			/// reports. Indexing beyond 1 throws, even if a future report claims more touches.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			/// <summary>
			/// Array of length 2 houses all of the data regarding a touch on the touchpad. Array length of 2 is provided by SDK.
			/// </summary>
			public Touch[] Touch;
		}
		/// <summary>
		/// Used exclusively with scePadSetVibration for interfacing the motors on the controller.
		/// As of this documetnation and implementation of Getreide input system, this VibrationParam type is compatible with nothing else.
		/// </summary>
		public struct VibrationParam
		{
			/// <summary>
			/// The hexidecimal value, passed directly to the motors, in the range [00-FF] of the larger of the two gamepad motors.
			/// </summary>
			public byte LargeMotor;
			/// <summary>
			/// The hexidecimal value, passed directly to the motors, in the range [00-FF] of the smaller of the two gamepad motors.
			/// </summary>
			public byte SmallMotor;
		}
		#endregion

		#region DLL Imports
		/// <summary>
		/// Initilization magic for ScePad library. Must be called before a gamepad is opened.
		/// </summary>
		/// <returns>
		/// Any failue to initialize returns an error code, which can be compared against the ScePad error constants.
		/// </returns>
		[DllImport(_nativeLibName, EntryPoint = "scePadInit", CallingConvention = CallingConvention.Cdecl)]
		public static extern int Init();
		/// <summary>
		/// This value is passed as the type argument of Open. It is declared as a public constant,
		/// rather than hardcoded at the call site, so every caller opens the same port type.
		/// </summary>
		public const int PortTypeStandard = 0;
		/// <summary>
		/// Opens the gamepad, must be called before any gamepad data will output/report correctly.
		/// </summary>
		/// <param name="userId">
		/// The OS was built into special Sony IPC that associates gamepad output with users, providing them. Plumed from OS and fed into this parameter.
		/// </param>
		/// <param name="type">
		/// Currently hardcoded to type PortTypeStandard for the DualSense. If new hardware is released, you will have to detect the native port type and replace PortTypeStandard with the OS-reported load-order type.
		/// </param>
		/// <param name="index">
		/// Load order type of the pad. If you load multiple DualSense gamepads and open handles for all, they are ordered in chronological opening order by Sony's proprietary implementations.
		/// </param>
		/// <param name="param">
		/// Might not be implemented despite existing on every ScePad<thing> function. Getreide input library considers this unsupported. IntPtr.Zero should almost always be passed.
		/// </param>
		/// <returns>
		/// A handle for the opened pad, or one of the ScePad error codes above (such as ErrorAlreadyOpen).
		/// </returns>
		[DllImport(_nativeLibName, EntryPoint = "scePadOpen", CallingConvention = CallingConvention.Cdecl)]
		public static extern int Open(int userId, int type, int index, IntPtr param);
		/// <summary>
		/// Records indicating a inappropriate argument in one of the ScePad handling procedures
		/// </summary>
		public const int ErrorInvalidArg = unchecked((int)0x80920001);
		/// <summary>
		/// Records indicating a inappropriate handle in one of the ScePad handling procedures
		/// </summary>
		public const int ErrorInvalidHandle = unchecked((int)0x80920003);
		/// <summary>
		/// Records indicating a inappropriate opening attempt in one of the ScePad handling procedures
		/// </summary>
		public const int ErrorAlreadyOpen = unchecked((int)0x80920004);
		/// <summary>
		/// Records indicating a inappropriate scenario in one of the ScePad handling procedures
		/// </summary>
		public const int ErrorNotInitialized = unchecked((int)0x80920005);
		/// <summary>
		/// Records indicating a inappropriate values passed to state-setting setVibration or setLightbar in one of the ScePad handling procedures
		/// </summary>
		public const int ErrorInvalidLightbar = unchecked((int)0x80920006);
		/// <summary>
		/// Represents some type of fatal issue in one of the ScePad handling procedures.
		/// </summary>
		public const int ErrorFatal = unchecked((int)0x809200FF);
		/// <summary>
		/// Closes the DualSense gamepad as to stop asking for input to buzz, especially in the rumble case where you would set the rumble values to 0 and then call ScePad.Close(int)
		/// </summary>
		/// <param name="handle">
		/// Each handle is associated with a capability vector and allotted a unique integer value. Getrerie Input system will clear this handle after a ScePad.Close(int) call and reset to 0x00000, but it means paying attention to the return values.
		/// </param>
		/// <returns>
		/// Returns any of the ScePad Error codes described above, usually related to Invalid state or an invalid handle.
		/// </returns>
		[DllImport(_nativeLibName, EntryPoint = "scePadClose", CallingConvention = CallingConvention.Cdecl)]
		public static extern int Close(int handle);
		/// <summary>
		/// Sets vibration states for the DualSense gamepad.
		/// </summary>
		/// <param name="handle">
		/// Each handle is associated with a capability vector and allotted a unique integer value. Getrerie Input system will clear this handle after a ScePad.Close(int) call and reset to 0x00000, but it means paying attention to the return values.
		/// </param>
		/// <param name="param">
		/// A ScePad.VibrationParam structure type, filled in with arbitrary values in the range [00-FF].
		/// </param>
		/// <returns>
		/// All error values were described above, but selected returns will return any failure from ScePad.Open(int,int,int,IntPtr) call for that particular handle.
		/// </returns>
		[DllImport(_nativeLibName, EntryPoint = "scePadSetVibration", CallingConvention = CallingConvention.Cdecl)]
		public static extern int SetVibration(int handle, ref ScePad.VibrationParam param);
		/// <summary>
		/// Passes values to the DualSense's LED indicators.
		/// </summary>
		/// <param name="handle">
		/// Each handle is associated with a capability vector and allotted a unique integer value. Getrerie Input system will clear this handle after a ScePad.Close(int) call and reset to 0x00000, but it means paying attention to the return values.
		/// </param>
		/// <param name="param">
		/// A ScePad.LightBarParam structure type, filled in with arbitrary values (interprets as RGB) in the range [00-FF].
		/// </param>
		/// <returns>
		/// Error codes are found above, but selected return will be ScePad.ErrorInvalidArg (found above)
		/// </returns>
		[DllImport(_nativeLibName, EntryPoint = "scePadSetLightBar", CallingConvention = CallingConvention.Cdecl)]
		public static extern int SetLightBar(int handle, ref ScePad.LightBarParam param);
		/// <summary>
		/// Reads the ScePad operating system state as a copy of an internal object and houses all of the DualSense data collected as a struct, under the single symbol of ScePad.Data
		/// </summary>
		/// <param name="handle">
		/// Each handle is associated with a capability vector and allotted a unique integer value. Getrerie Input system will clear this handle after a ScePad.Close(int) call and reset to 0x00000, but it means paying attention to the return values.
		/// </param>
		/// <param name="data">
		/// A single ScePad.Data passed by reference that is associated with the attached gamepad handle you specify, filled with subsytem controller data.
		/// </param>
		/// <returns>
		/// Returns a non-zero ScePad error code if the connected gamepad has an error mapping the state into the data structure.
		/// </returns>
		[DllImport(_nativeLibName, EntryPoint = "scePadReadState", CallingConvention = CallingConvention.Cdecl)]
		public static extern int ReadState(int handle, ref ScePad.Data data);
		#endregion
	}
}
