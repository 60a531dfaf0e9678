using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using static FENRELIX.Code.GUI.Input.Controls;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework.Input;
using Newtonsoft.Json;

namespace FENRELIX
{
	public static class DebugFunctions
	{
		public static void RegisterKeys()
		{
			Debug.RegisterDebugKey(Debug.KeyModifier.None, Keys.P,				World.TogglePause,								id:					null, resetsZTesting:true);
			Debug.RegisterDebugKey(Debug.KeyModifier.None, Keys.OemCloseBrackets,		World.StepFrame,								id:					null, resetsZTesting:true);
			Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.OemTilde,	DebugConsole.ToggleDebugConsole,				id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.Shift, Keys.Multiply,		DoCrash,										id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.ControlAlt, Keys.Multiply,	DoException,									id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.ControlShift, Keys.Multiply,		DoAssert,						id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.A,			ToggleMasterVolume,								id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.ControlShift, Keys.A,		ToggleMusicVolume,								id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.ControlAlt, Keys.NumPad1,	AudioManager.KillChannelOne,					id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.ControlAlt, Keys.NumPad2,	AudioManager.KillChannelTwo,					id:					null);

			Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.Insert,	LoadSaveScreen.LoadLastManualLoad,			id:					"LoadLastManualLoad", resetsZTesting:true);

			Debug.RegisterDebugKey(Debug.KeyModifier.None, Keys.F5,				LiveEditor.ToggleEditingMode,				id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.None, Keys.F6,				ToggleLuaVariableSearch,							id:					null, resetsZTesting:true);
			Debug.RegisterDebugKey(Debug.KeyModifier.None, Keys.F7,				ToggleLuaEditDataBreakpoint,			id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.F6,			LiveEditor.ToggleParseTextMarkup,				id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.ShiftAlt, Keys.W,			ToggleWeakMode,									id:					null, resetsZTesting:true);
			Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.G,			ToggleGodMode,									id:					null, resetsZTesting:true);
			Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.E,			ToggleExtents,									id:					null, resetsZTesting:true);
			Debug.RegisterDebugKey(Debug.KeyModifier.ControlAltShift, Keys.F,	ToggleForceFlipMap,								id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.Alt, Keys.S,				LiveEditorDrawing.ToogleDrawSortingIssues,		id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.Right,			() => { NextBloomDebugBuffer(); },			id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.Left,		() => { PrevBloomDebugBuffer(); },				id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.Control, Keys.B,			Camera.ToggleDrawClamps,						id:					null, resetsZTesting:true);

			Debug.RegisterDebugMouseButton(Debug.KeyModifier.None, MouseButtons.WheelDown, ZoomCameraIn,					null,				 "DebugCameraZoom");
			Debug.RegisterDebugMouseButton(Debug.KeyModifier.None, MouseButtons.WheelUp, ZoomCameraOut,					null,				 "DebugCameraZoom");
			Debug.RegisterDebugMouseButton(Debug.KeyModifier.None, MouseButtons.Middle, ResetCameraZoom,				null,				"DebugCameraZoom");

			Debug.RegisterDebugMouseButton(Debug.KeyModifier.ControlAltShift, MouseButtons.WheelDown, () => { TimeScaleDown(); },		null, null, resetsZTesting:true);
			Debug.RegisterDebugMouseButton(Debug.KeyModifier.ControlAltShift, MouseButtons.WheelUp, () => { TimeScaleUp(); },			null, null, resetsZTesting:true);
			Debug.RegisterDebugMouseButton(Debug.KeyModifier.ControlAltShift, MouseButtons.Middle, ResetTimeScale,				null, null, resetsZTesting:true);

			Debug.RegisterDebugKey(Debug.KeyModifier.ControlAltShift, Keys.D,	GameDataManager.DumpUnusedData,					id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.ControlAltShift, Keys.L,	OpenLanguageMenu,								id:					null);
			Debug.RegisterDebugKey(Debug.KeyModifier.ControlShift, Keys.T,		CycleTextBoxDebugModes,							id:					null);
		}

		public static void DoCrash()
		{
			object nully = null;
			Log.Info(nully.ToString());
		}
		
		public static void DoException()
		{
			throw new System.Exception("I am a fake exception! My existence is futile!");
		}

		public static void DoAssert()
		{
			Debug.Assert(false, "Oops");
		}

		public static void GarbageCollect(bool full)
		{
			if (full)
			{
				GC.Collect();
			}
			else
			{
				GC.Collect(0);
			}
		}

		public static void ToggleMasterVolume()
		{
			if (ConfigOptions.MasterVolume > 0)
			{
				ConfigOptions.MasterVolume = 0;
			}
			else
			{
				ConfigOptions.MasterVolume = 1;
			}
		}

		public static void ToggleMusicVolume()
		{
			if (ConfigOptions.MusicVolume > 0)
			{
				ConfigOptions.MusicVolume = 0;
			}
			else
			{
				ConfigOptions.MusicVolume = 1;
			}
		}

		public static void ToggleGodMode()
		{
			Player player = PlayerManager.GetPlayer();
			PlayerUnit unit = player.ActiveUnit;
			if (unit == null)
			{
				return;
			}
			if (!ConfigOptions.UnsafeDebugKeysEnabled)
			{
				ToggleDemiGodMode();
				return;
			}

			if (ConfigOptions.DamageMultiplier <= 1.0f)
			{
				ConfigOptions.DamageMultiplier = 50.0f;
				ConfigOptions.DamageTakenMultiplier = 0.0f;
				ConfigOptions.SpeedMultiplier = 2.0f;
				ConfigOptions.SkipCollisionCheck = true;
				ScriptManager.onHealed(unit, 9999.0f, 9999.0f, "GodMode");
				unit.Arsenal.RefillAllAmmo();
			}
			else
			{
				ConfigOptions.DamageMultiplier = 1.0f;
				ConfigOptions.DamageTakenMultiplier = 1.0f;
				ConfigOptions.SpeedMultiplier = 1.0f;
				ConfigOptions.SkipCollisionCheck = false;
			}
		}

		public static void ToggleDemiGodMode()
		{
			Player player = PlayerManager.GetPlayer();
			PlayerUnit unit = player.ActiveUnit;
			if (unit == null)
			{
				return;
			}
			if (ConfigOptions.DamageMultiplier <= 1.0f)
			{
				ConfigOptions.DamageMultiplier = 10.0f;
				ConfigOptions.DamageTakenMultiplier = 0.1f;
				ConfigOptions.SpeedMultiplier = 1.5f;
			}
			else
			{
				ConfigOptions.DamageMultiplier = 1.0f;
				ConfigOptions.DamageTakenMultiplier = 1.0f;
				ConfigOptions.SpeedMultiplier = 1.0f;
			}
		}

		public static void ToggleWeakMode()
		{
			Player player = PlayerManager.GetPlayer();
			PlayerUnit unit = player.ActiveUnit;
			if (unit == null)
			{
				return;
			}
			if (ConfigOptions.DamageMultiplier >= 1.0f)
			{
				ConfigOptions.DamageMultiplier = 0.1f;
				ConfigOptions.DamageTakenMultiplier = 10.0f;
				ConfigOptions.SpeedMultiplier = 1.0f;
			}
			else
			{
				ConfigOptions.DamageMultiplier = 1.0f;
				ConfigOptions.DamageTakenMultiplier = 1.0f;
				ConfigOptions.SpeedMultiplier = 1.0f;
			}
		}

		public static void ToggleExtents()
		{
			ConfigOptions.DrawExtents = !ConfigOptions.DrawExtents;
			ObstacleManager.MarkAllForUpdate();
			UnitManager.MarkAllForUpdate();
		}

		public static void ToggleForceFlipMap()
		{
			ConfigOptions.ForceFlipMapThings = !ConfigOptions.ForceFlipMapThings;
		}

		public static void NextBloomDebugBuffer()
		{
			BloomComponent bloom = App.getFullscreenBloom();
		}

		public static void PrevBloomDebugBuffer()
		{
			BloomComponent bloom = App.getFullscreenBloom();
		}

		public static void TimeScaleDown()
		{
			App.Instance.TimeScale = App.Instance.TimeScale / 1.15f;
			Debug.s_autoResetTimeScale = false;
			float scale = App.Instance.TimeScale;
		}

		public static void TimeScaleUp()
		{
			App.Instance.TimeScale = App.Instance.TimeScale * 1.15f;
			Debug.s_autoResetTimeScale = false;
			float scale = App.Instance.TimeScale;
		}

		public static void ResetTimeScale()
		{
			App.Instance.TimeScale = 1.0f;
			Debug.s_autoResetTimeScale = true;
		}

		public static void OpenLanguageMenu()
		{
			ScreenManager manager = App.Instance.ScreenManager;
			manager.AddScreen(new LanguageScreen(manager, ProfileManager.ActiveProfile));
		}

		public static void CycleTextBoxDebugModes()
		{
			void ChangeTextBoxDebugMode(GUIComponentTextBox textBox)
			{
                if (textBox.LastHelpTextId != null)
				{
                    string description = "";
                    if (textBox.LastDescriptionId != null)
					{
                        description = GameDataManager.GetDescription(textBox.LastHelpTextId);
					}
					else
					{
                        description = GameDataManager.GetDisplayName(textBox.LastHelpTextId);
					}
					if (ConfigOptions.ZTesting)
                    {
						textBox.SetText("ZZZZZZ");
                    }
					else if (ConfigOptions.TextDebugShowIds)
					{
                        textBox.SetText(textBox.LastHelpTextId);
					}
					else
					{
                        textBox.SetText(description);
					}
                    textBox.ReReadTextImmediately();
                }
			}
			ScreenManager manager = App.GetScreenManager();
			if (ConfigOptions.ZTesting)
			{
				ConfigOptions.ZTesting = false;
				ConfigOptions.TextDebugShowIds = true;
			}
			else if (ConfigOptions.TextDebugShowIds)
			{
				ConfigOptions.TextDebugShowIds = false;
				ConfigOptions.ZTesting = false;
			}
			else
			{
				ConfigOptions.ZTesting = true;
				ConfigOptions.TextDebugShowIds = false;
			}
			if (manager != null)
			{
				manager.ResetAllText();
				ThingSystem system = World.GetSystem(World.System.Text);
				using (PooledStringBuilder builder = PooledStringBuilder.Create())
				{
					for (int i = 0; i < system.Things.Count; i++)
					{
						Thing thing = system.Things[i];
						if (thing.Text.TextBoxes.Count > 0)
						{
							for (int j = 0; j < thing.Text.TextBoxes.Count; j++)
							{
								GUIComponentTextBox guiTextBox = thing.Text.TextBoxes[j];
								ChangeTextBoxDebugMode(guiTextBox);
							}
						}
					}
				}
			}
		}

		public static void ZoomCameraIn()
		{
			if (!World.isInProgress())
			{
				return;
			}
			Camera.zoom(1 / 1.1f);
		}

		public static void ZoomCameraOut()
		{
			if (!World.isInProgress())
			{
				return;
			}
			Camera.zoom(1.1f);
		}

		public static void ResetCameraZoom()
		{
			if (!World.isInProgress())
			{
				return;
			}
			Camera.resetZoom();
			Camera.UseDynamicZoom = false;
		}

		public static void WipeProgressAndRestartCurrentMap()
		{
			if (!World.isInProgress())
			{
				return;
			}

			if (!World.getMap().getName().Contains("Test") && ProfileManager.ActiveSaveFilePath != null)
			{
				ConfigOptions.ResetRoomData = true;
				ScriptManager.StartDevLoad(ProfileManager.ActiveSaveFilePath);
				return;
			}

			if (ScriptManager.RunningScript)
			{
				Debug.WipeProgressAndResetRequest = Debug.ResetRequest.CurrentMap;
				return;
			}

			App.Reset();
			RestartWorld(true);
		}

		public static void RestartWorld(bool keepCurrentMap = false)
		{
			App.GetScreenManager().removeAllNonGameplayScreens(true);
			Player.DebugScreen = null;
#if !CONSOLE

			AudioManager.RunCallbacks();
#endif
			World.Reset(false);
			string bufferLoadName = Map.getFullName(World.getMap().getName());
			if (keepCurrentMap)
			{
				World.RequestBegin(bufferLoadName, World.BeginRequest.NOLOAD);
			}
			else
			{
				string loadName = Map.getFullName(ConfigOptions.DirectLoad);
				World.RequestBegin(loadName, loadName == bufferLoadName ? World.BeginRequest.NOLOAD : World.BeginRequest.WITHLOAD, false, true, true);
			}
		}

		public static void ToggleLuaVariableSearch()
		{
			ConfigOptions.DebugOverlayFilterEdit = !ConfigOptions.DebugOverlayFilterEdit;
			ProfileManager.saveProfile(ProfileManager.ActiveProfile);
		}

		public static void ToggleLuaEditDataBreakpoint()
		{
			ConfigOptions.LuaBreakpointEdit = !ConfigOptions.LuaBreakpointEdit;
			ProfileManager.saveProfile(ProfileManager.ActiveProfile);
		}
    }
}
