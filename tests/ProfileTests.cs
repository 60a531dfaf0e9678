using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FENRELIX;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using Game.Windows;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
	/// <summary>
	/// What a player chooses is kept from one start to the next: the profile (language, display
	/// settings), key mappings and progress, in a user data folder of the test's own.
	/// </summary>
	[Collection("Engine statics")]
	public class ProfileTests : IDisposable
	{
		readonly string _userData = Path.Combine(Path.GetTempPath(), "ProfileTests" + Guid.NewGuid().ToString("N"));
		readonly ScreenManager _manager;
		readonly object[] _options;
		readonly TimeSpan _minTime;
		readonly string _userDataOverride = SDL2_Service.UserDataPathOverride;
		static readonly PropertyInfo[] Options = typeof(ConfigOptions).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.CanWrite).ToArray();

		public ProfileTests()
		{
			Engine.Start();
			_manager = App.GetScreenManager();
			_options = Options.Select(p => p.GetValue(null)).ToArray();
			Keyboard.Keys.Clear();
			_minTime = ProgressManager.MinTimeBetweenSaves;
			ProgressManager.MinTimeBetweenSaves = TimeSpan.Zero;
			// The first start as Program.Main makes it, with --UserDataPath set to the test's folder.
			SDL2_Service.UserDataPathOverride = _userData;
			Restart();
		}

		public void Dispose()
		{
			Keyboard.Keys.Clear();
			Controls.RestoreDefaults();
			ScriptManager.StopUpdates();
			PlatformService.LocalSaveDevice = null;
			PlatformService.DevSaveDevice = null;
			PlatformService.RemoteSaveDevice = null;
			SDL2_Service.UserDataPathOverride = _userDataOverride;
			ProgressManager.MinTimeBetweenSaves = _minTime;
			ProfileManager.Initialize();
			for (int i = 0; i < Options.Length; i++) Options[i].SetValue(null, _options[i]);
			if (Localization.Lang != "en")
			{
				Localization.SetLang("en");
				GameDataManager.ReadTextData();
			}
			if (Directory.Exists(_userData)) Directory.Delete(_userData, true);
			Engine.Stop();
		}

		/// <summary>
		/// A start as Program.Main runs it: the save devices, the profile, then the config files.
		/// </summary>
		static void Restart()
		{
			typeof(Program).GetMethod("LoadProfileAndConfig", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null });
		}

		/// <summary>
		/// Frames (the gameplay screen runs the world and the players) until done, as the loads
		/// run on workers.
		/// </summary>
		void RunUntil(Func<bool> done)
		{
			for (int frame = 0; frame < 3000 && !done(); frame++)
			{
				_manager.Update(1 / 60f);
				System.Threading.Thread.Sleep(2);
			}
			Assert.True(done());
		}

		/// <summary>
		/// The launch screen App.Initialize opens, until the start screen it hands on to is up;
		/// a start without --reset, so it loads the save.
		/// </summary>
		void Launch()
		{
			App.CommandLineReset = false;
			_manager.AddScreen(LaunchScreen.Create(_manager));
			RunUntil(() => _manager.HasScreen(typeof(ControllerStartScreen)));
			Engine.Run(0.5f);
		}

		[Fact]
		public void LanguageChosenInItsScreenWinsOverTheConfigAfterARestart()
		{
			_manager.AddScreen(new LanguageScreen(_manager, ProfileManager.ActiveProfile));
			Engine.Run(0.5f);
			// English, French, Italian, German: Enter chooses it; leaving saves the profile.
			for (int i = 0; i < Array.IndexOf(LanguageScreen.LanguageValues, "de"); i++) Engine.Press(Keys.Down);
			Engine.Press(Keys.Enter);
			Engine.Press(Keys.Escape);
			Engine.Run(0.5f);

			// A new process starts in English; Content/Config/Default.cfg says Language = en.
			Localization.SetLang("en");
			ConfigOptions.Language = null;
			Restart();
			Assert.Equal("de", Localization.Lang);
		}

		[Fact]
		public void DisplaySettingSavedInItsScreenWinsOverTheConfigAfterARestart()
		{
			_manager.AddScreen(new GraphicsSettingsScreen(_manager, ProfileManager.ActiveProfile));
			Engine.Run(0.5f);
			// Vertical sync is the second option: right turns it off, Escape keeps it and saves.
			Engine.Press(Keys.Down);
			Engine.Press(Keys.Right);
			Engine.Press(Keys.Escape);
			Engine.Run(0.5f);

			ConfigOptions.Vsync = true;
			Restart();
			Assert.False(ConfigOptions.Vsync);
		}

		[Fact]
		public void RemappedKeySurvivesARestart()
		{
			_manager.AddScreen(new KeyMappingScreen(_manager, null));
			Engine.Run(0.5f);
			KeyMappingScreen.ControlToRemap = Controls.Taunt;
			Engine.Press(Keys.P);
			Engine.Press(Keys.Escape);
			Engine.Run(0.5f);
			Assert.False(_manager.HasScreen(typeof(KeyMappingScreen)));

			// The next start has the default bindings until its start screen reads the profile's.
			Controls.RestoreDefaults();
			Assert.DoesNotContain(Keys.P, Controls.Taunt.OrKeys);
			Launch();
			Engine.Press(Keys.Enter);
			Engine.Run(0.5f);
			Assert.False(_manager.HasScreen(typeof(GameStartScreen)));
			Assert.Equal(new[] { Keys.P }, Controls.Taunt.OrKeys.ToArray());
		}

		[Fact]
		public void DoorsMapChangeWritesTheSave()
		{
			// A new game begun on the Menus map (its first save is there), then its door is walked to.
			Engine.LoadMap("Menus");
			World.BeginWorld();
			World.start();
			Thing door = World.s_activeThings.Values.First(t => t.MapThing != null && t.MapThing.Name == "Sign_LoadBetween");
			PlayerManager.GetFirstPlayerUnit().SetLocation(door.getLocation());
			RunUntil(() => World.isInProgress() && World.getMap().getName() == "Between");

			string file = Path.ChangeExtension(ProfileManager.ActiveProfile, ProgressManager.SaveExtension);
			Assert.Equal(LoadResult.Loaded, ProgressManager.Load(ProfileManager.ActiveProfile, file, out ILoadData data, out IPlatformSaveDevice device));
			ProgressManager.Restore(data);
			Assert.Equal("Between", Path.GetFileNameWithoutExtension(World.StealBeginRequest()));
		}

		[Fact]
		public void ConfirmOnTheDamagedSaveDialogLeavesALoadableSave()
		{
			// Two saves: the second keeps the first as its backup; then the save is damaged.
			Engine.LoadMap("Campaign");
			ProgressManager.save(ProfileManager.ActiveProfile);
			ProgressManager.save(ProfileManager.ActiveProfile);
			string path = ProfileManager.ActiveSaveFilePath;
			byte[] bytes = File.ReadAllBytes(path);
			bytes[bytes.Length / 2] ^= 0xFF;
			File.WriteAllBytes(path, bytes);
			ProfileManager.ActiveSaveFilePath = null;

			// The next start finds it damaged and says so; Confirm puts the backup back.
			Launch();
			var dialog = Assert.IsType<ExitConfirmDialog>(_manager.GetTopMenuScreen(false));
			Assert.Equal(GameDataManager.GetDisplayName("SaveErrorCorrupt"), dialog.Title);
			Engine.Press(Keys.Enter);
			Assert.Equal(LoadResult.Loaded, ProgressManager.Load(ProfileManager.ActiveProfile, Path.GetFileName(path), out ILoadData data, out IPlatformSaveDevice device));
		}
	}
}
