using System;
using System.Linq;
using FENRELIX;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
	/// <summary>
	/// The menus as the game runs them: screens on the App's screen manager, a frame of input at a
	/// time from the keyboard, the mouse or a gamepad in the first slot.
	/// </summary>
	[Collection("Engine statics")]
	public class GuiTests : IDisposable
	{
		/// <summary>
		/// A pad in a controller slot whose state the test sets.
		/// </summary>
		private sealed class TestPad : IPlatformGamePad
		{
			public GamePadState State;
			public string Name { get { return "Test pad"; } }
			public string GUID { get { return "test"; } }
			public bool SetVibration(float leftMotor, float rightMotor, uint duration) { return false; }
			public void SetLightBarColor(Color color) { }
			public GamePadState ReadState(GamePadDeadZone deadZone, float deadZoneSize = 0.27f) { return State; }
			public void Dispose() { }
		}

		private readonly ScreenManager _manager;
		private readonly TestPad _pad = new TestPad();

		public GuiTests()
		{
			Engine.Start();
			_manager = App.GetScreenManager();
			Keyboard.Keys.Clear();
			Mouse.State = new MouseState();
			GamePad.GamePads[0] = _pad;
		}

		public void Dispose()
		{
			Keyboard.Keys.Clear();
			Mouse.State = new MouseState();
			GamePad.GamePads[0] = null;
			if (Localization.Lang != "en")
			{
				Localization.SetLang("en");
				ConfigOptions.Language = "en";
				GameDataManager.ReadTextData();
			}
			Engine.Stop();
		}

		/// <summary>
		/// One frame with these keys and pad buttons down, then one with none (the release).
		/// </summary>
		private void Press(Keys[] keys, Buttons[] buttons = null)
		{
			Keyboard.Keys.AddRange(keys);
			if (buttons != null)
			{
				Buttons held = buttons.Aggregate((Buttons)0, (all, b) => all | b);
				_pad.State = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(held & ~(Buttons.DPadUp | Buttons.DPadDown | Buttons.DPadLeft | Buttons.DPadRight)), new GamePadDPad(held));
			}
			_manager.Update(1 / 60f);
			Keyboard.Keys.Clear();
			_pad.State = new GamePadState();
			_manager.Update(1 / 60f);
		}

		private void Press(params Keys[] keys) { Press(keys, null); }

		private void Press(params Buttons[] buttons) { Press(new Keys[0], buttons); }

		private void Run(float seconds)
		{
			for (float t = 0; t < seconds; t += 1 / 60f) _manager.Update(1 / 60f);
		}

		private static string Text(GUIComponentButton button)
		{
			return button.TextBox.RawText;
		}

		[Fact]
		public void PauseMenuSelectionMovesWithKeysAndPadAndItsButtonsOpenMenus()
		{
			var pause = new PauseScreen(_manager, ControllerIndex.One, null);
			_manager.AddScreen(pause);
			Run(0.5f);
			Assert.Equal(ScreenState.Active, pause.ScreenState);
			Assert.True(pause.ResumeButton.Selected);

			// Keyboard: down moves to Language; Enter opens the language menu over the pause menu.
			Press(Keys.Down);
			Assert.True(pause.LanguageButton.Selected);
			Assert.False(pause.ResumeButton.Selected);
			Press(Keys.Enter);
			var language = Assert.IsType<LanguageScreen>(_manager.GetTopMenuScreen(false));

			// Gamepad: B leaves the language menu (its fade ends in a quarter second).
			Run(0.5f);
			Press(Buttons.B);
			Assert.True(language.IsExiting);
			Run(0.5f);
			Assert.False(_manager.HasScreen(typeof(LanguageScreen)));

			// The pad's d-pad moves the pause menu on to Display and A opens the display settings.
			Press(Buttons.DPadDown);
			Assert.True(pause.DisplayButton.Selected);
			Press(Buttons.A);
			var settings = Assert.IsType<GraphicsSettingsScreen>(_manager.GetTopMenuScreen(false));
			Run(0.5f);

			// Vertical sync is the second visible option; right turns it off and the game applies it.
			App.Instance.SwapInterval = 1;
			Press(Keys.Down);
			Press(Keys.Right);
			Assert.Equal(0, App.Instance.SwapInterval);
			Press(Keys.Escape);
			Assert.True(settings.IsExiting);
			Assert.False(ConfigOptions.Vsync);
			ConfigOptions.Vsync = true;
			Run(0.5f);

			// Escape resumes the game.
			Press(Keys.Escape);
			Run(0.5f);
			Assert.False(_manager.HasNonGameplayScreen());
		}

		[Fact]
		public void ShiftedDigitsTypeTheirOwnUsLayoutSymbols()
		{
			Assert.Equal('1', KeyboardHandler.GetChar(Keys.D1, false, false, false));
			Assert.Equal('!', KeyboardHandler.GetChar(Keys.D1, true, false, false));
			Assert.Equal('@', KeyboardHandler.GetChar(Keys.D2, true, false, false));
			Assert.Equal(')', KeyboardHandler.GetChar(Keys.D0, true, false, false));
		}

		[Fact]
		public void ScreensOpenByNameAndCloseWithTheirCancelButton()
		{
			Assert.Null(_manager.AddScreen("NoSuchScreen", null, null));

			var keyMapping = Assert.IsType<KeyMappingScreen>(_manager.AddScreen("KeyMappingScreen", null, null));
			Assert.Same(keyMapping, _manager.GetTopMenuScreen(false));
			Run(0.5f);

			// A click on the back button: the mouse is in window pixels, the GUI in native 1920x1080.
			Vector2 back = keyMapping.CancelButton.getLocation() * Resolution.ScreenWidth / GUIConstants.SCREEN_WIDTH;
			Mouse.State = new MouseState((int)back.X, (int)back.Y, 0, false, false, false, false, false);
			_manager.Update(1 / 60f);
			Mouse.State = new MouseState((int)back.X, (int)back.Y, 0, true, false, false, false, false);
			_manager.Update(1 / 60f);
			Assert.True(keyMapping.IsExiting);
			Run(0.5f);
			Assert.False(_manager.HasScreen(typeof(KeyMappingScreen)));
			Mouse.State = new MouseState();

			// A message screen takes its text from its layout when opened by name; Space closes it.
			var notes = Assert.IsType<PatchNotesScreen>(_manager.AddScreen("PatchNotesScreen", null, null));
			Assert.Equal(GameDataManager.GetDisplayName("PatchNotes"), notes.TitleText.RawText);
			Assert.StartsWith("Changes in this version:", notes.AnnouncementText.RawText);
			Run(0.5f);
			Press(Keys.Space);
			Assert.True(notes.IsExiting);
			Run(0.5f);
			Assert.False(_manager.HasNonGameplayScreen());
		}

		[Fact]
		public void LayoutPlacesComponentsAndALanguageChangeRewritesTheirText()
		{
			var pause = new PauseScreen(_manager, ControllerIndex.One, null);
			_manager.AddScreen(pause);

			// Content/Game/GUI/PauseScreen.xml, after DefaultComponents.xml.
			Assert.Equal(new Vector2(960, 490), pause.LanguageButton.getLocation());
			Assert.Equal("Language", pause.LanguageButton.Data.Text);
			Assert.Equal("GUI\\Widgets\\button_selected", pause.LanguageButton.Data.SelectedGraphic);
			Assert.Equal(Justification.CENTER, pause.LanguageButton.Data.Justification);
			Assert.Equal("GUI\\Widgets\\button", pause.CancelButton.Data.Graphic);
			Assert.Equal("Resume", Text(pause.ResumeButton));

			// The language menu lists a button per language, Spacing apart from the layout's first.
			var language = new LanguageScreen(_manager, ProfileManager.ActiveProfile);
			_manager.AddScreen(language);
			var buttons = (GUIComponentButton[])typeof(LanguageScreen).GetField("_languageButtons", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(language);
			Assert.Equal(new Vector2(960, 260), buttons[0].getLocation());
			Assert.Equal(new Vector2(960, 340), buttons[1].getLocation());
			int german = Array.IndexOf(LanguageScreen.LanguageValues, "de");
			Assert.Equal("Deutsch", Text(buttons[german]));

			// Choosing German rereads every open screen's text ids.
			buttons[german].activate();
			Assert.Equal("de", Localization.Lang);
			Assert.Equal("Weiter", Text(pause.ResumeButton));
			Assert.Equal("Sprache", language.TitleText.RawText);
		}
	}
}
