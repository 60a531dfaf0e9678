using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Rendering;
using Game.Windows;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
	/// <summary>
	/// The engine as Program.Main starts it, without a window or GL (textures are plain objects)
	/// unless a renderer is given:
	/// the game's file service, an App on the game's platform service with its device, then
	/// App.Initialize and the launch screen's boot load of a new game (--reset) to its end.
	/// </summary>
	internal static class Engine
	{
		static IPlatformRenderer s_renderer;
		static Player[] s_players;

		public static void Start(IPlatformRenderer renderer = null)
		{
			Directory.SetCurrentDirectory(NetworkTests.Root());
			PlatformFile.Initialize(new WindowsFile());
			s_renderer = Renderer.Instance;
			Renderer.Instance = renderer ?? RenderTests.NoDevice();
			DropEffects();
			s_players = PlayerManager.Players;
			App.CommandLineReset = true;
			var app = new App(new SDL2_Service(IntPtr.Zero), Path.Combine("Win", "Packages"));
			App.Instance = app;
			app.CreateDevice(1024, 576, false);
			app.Initialize();
			for (int frame = 0; frame < 6000 && !Launched(app); frame++)
			{
				app.ScreenManager.Update(1 / 60f);
				// GL work the boot load queued, run as the render thread runs it.
				Microsoft.Xna.Framework.Graphics.OpenGLThreadHelper.Run();
				System.Threading.Thread.Sleep(1);
			}
			Assert.True(Launched(app), "the launch screen did not finish");
			// The "Press Start" screen the launch hands on to, passed with a key as a player does.
			for (int frame = 0; frame < 600 && (app.ScreenManager.HasScreen(typeof(ControllerStartScreen)) || app.ScreenManager.HasScreen(typeof(GameStartScreen))); frame++)
			{
				if (frame % 2 == 0) Keyboard.Keys.Add(Keys.Enter); else Keyboard.Keys.Clear();
				app.ScreenManager.Update(1 / 60f);
			}
			Keyboard.Keys.Clear();
			Mouse.State = new MouseState();
			Assert.False(app.ScreenManager.HasScreen(typeof(ControllerStartScreen)), "the start screen did not pass");
			// Each test then begins from a new game's world, progress, scripts and players.
			World.Reset();
			ProgressManager.Reset();
			ScriptManager.Reset();
			PlayerManager.init();
		}

		static bool Launched(App app)
		{
			return App.InitialLoadComplete && app.ScreenManager.HasScreen(typeof(GameplayScreen)) && !app.ScreenManager.HasScreen(typeof(LaunchScreen));
		}

		/// <summary>
		/// Loads a map the way the launch screen does, then builds its things.
		/// </summary>
		public static void LoadMap(string name)
		{
			string map = Path.Combine(MapData.getDefaultMapPath(), name + MapData.MapExtension);
			MapData data = MapData.LoadMapData(MapData.Serializer, map);
			var things = MapData.LoadMapThings(MapData.Serializer, Path.ChangeExtension(map, MapData.ThingExtension));
			things = MapData.LoadPrefabs(MapData.Serializer, data, things);
			MapData.RemoveImposters(data, things);
			data.AddThings(things);
			PoolManager.Init();
			World.Reset();
			World.getMap().Load(data);
			World.PostLoad(data);
		}

		/// <summary>
		/// Frames of the game (the screens, whose gameplay screen runs the world) until done.
		/// </summary>
		public static void Run(float seconds, Func<bool> until = null)
		{
			for (float t = 0; t < seconds && (until == null || !until()); t += 1 / 60f) App.GetScreenManager().Update(1 / 60f);
		}

		/// <summary>
		/// One frame with these keys down, then one with none (the release).
		/// </summary>
		public static void Press(params Keys[] keys)
		{
			Keyboard.Keys.AddRange(keys);
			App.GetScreenManager().Update(1 / 60f);
			Keyboard.Keys.Clear();
			App.GetScreenManager().Update(1 / 60f);
		}

		/// <summary>
		/// As Press, through the App's frame update (the screens, then the debug keys or the
		/// console) without its drawing, which needs a device.
		/// </summary>
		public static void PressInApp(params Keys[] keys)
		{
			var update = typeof(App).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(float) }, null);
			Keyboard.Keys.AddRange(keys);
			update.Invoke(App.Instance, new object[] { 1 / 60f });
			Keyboard.Keys.Clear();
			update.Invoke(App.Instance, new object[] { 1 / 60f });
		}

		public static void Stop()
		{
			Keyboard.Keys.Clear();
			Mouse.State = new MouseState();
			// The hints shown once per run (the hand's, the shrine's) show again in the next test.
			((System.Collections.Generic.HashSet<string>)typeof(MenuScreen).GetField("s_shownInfoPanels", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
			World.Reset();
			typeof(PlayerManager).GetProperty(nameof(PlayerManager.Players)).SetValue(null, s_players);
			App.Instance = null;
			App.CommandLineReset = false;
			App.InitialLoadComplete = false;
			AssetManager.Initialize(null);
			Renderer.Instance = s_renderer;
			DropEffects();
		}

		/// <summary>
		/// Effects are made by the renderer and kept for the process: a start or stop drops them.
		/// </summary>
		static void DropEffects()
		{
			((System.Collections.IDictionary)typeof(AssetManager).GetField("s_effects", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
		}
	}

	[Collection("Engine statics")]
	public class WorldTests : IDisposable
	{
		public WorldTests()
		{
			Engine.Start();
		}

		public void Dispose()
		{
			Engine.Stop();
		}

		static PlayerUnit Player()
		{
			return UnitManager.GetPlayerControlled().Single(u => u.GetName() == "_PlayerUnit");
		}

		/// <summary>
		/// Spawns an enemy the way spawn weapons and detonations do.
		/// </summary>
		static Unit Enemy(Vector2 location)
		{
			return UnitManager.Create(GameDataManager.getUnitData("1_BaseAttacker"), location, null, null);
		}

		static void Run(float seconds, Func<bool> until = null)
		{
			for (float t = 0; t < seconds && (until == null || !until()); t += 1 / 60f) World.Update(1 / 60f);
		}

		[Fact]
		public void MapThingsBecomeUnitsAndObstaclesOfTheirData()
		{
			Engine.LoadMap("Campaign");
			PlayerUnit player = Player();
			Assert.Equal(new Vector2(1024, 1024), player.getLocation());
			Assert.Equal(new[] { "_PartnerUnit", "1_BaseAttacker", "1_BaseAttacker" }, UnitManager.GetAll().Where(u => u != player).Select(u => u.GetName()));
			Assert.Same(player.Partner.Partner, player);
			Assert.Equal("Sidearm", player.GetPrimaryWeapon().getName());
			Assert.Equal(100f, player.Life.Health);
		}

		[Fact]
		public void UnitWalkingIntoARockStopsAtItsEdge()
		{
			Engine.LoadMap("Campaign");
			PlayerUnit player = Player();
			Vector2 rock = new Vector2(860, 820);
			World.start();
			player.MoveInput(rock, 1f, true);
			Run(2);
			Vector2 gap = player.getLocation() - rock;
			Assert.True(Math.Max(Math.Abs(gap.X), Math.Abs(gap.Y)) >= 51.9f, "inside the rock at " + player.getLocation());
			Assert.True(Vector2.Distance(player.getLocation(), rock) < 80, "stopped short at " + player.getLocation());
		}

		[Fact]
		public void ProjectileFlyingIntoAnEnemyDealsItsDamageOnce()
		{
			Engine.LoadMap("Campaign");
			PlayerUnit player = Player();
			Unit enemy = Enemy(player.getLocation() + new Vector2(200, 0));
			World.start();
			var gun = player.GetPrimaryWeapon();
			gun.setAngle(0);
			gun.pullTrigger();
			Run(1, () => enemy.Life.Health < 40);
			Assert.Equal(30f, enemy.Life.Health);
			Assert.Same(player, enemy.Life.LastDamageSource);
			Run(0.5f);
			Assert.Equal(30f, enemy.Life.Health);
		}

		[Fact]
		public void EnemyShotToZeroHealthDiesAndLeavesTheWorldAndGrid()
		{
			Engine.LoadMap("Campaign");
			PlayerUnit player = Player();
			Unit enemy = Enemy(player.getLocation() + new Vector2(150, 0));
			World.start();
			var gun = player.GetPrimaryWeapon();
			for (int frame = 0; frame < 300 && enemy.isAlive(); frame++)
			{
				gun.setAngle(FENRELIX.Functions.GetAngle(player.getLocation(), enemy.getLocation()));
				gun.pullTrigger();
				World.Update(1 / 60f);
			}
			Assert.False(enemy.isAlive());
			Assert.Equal(0f, enemy.Life.Health);
			Run(0.1f);
			Assert.True(enemy.IsDisposed);
			Assert.DoesNotContain(UnitManager.GetAll(), u => ReferenceEquals(u, enemy));
			Assert.Null(World.GetActiveThing(enemy.Id));
			Assert.DoesNotContain(Enumerable.Range(0, 64).SelectMany(i => GridManager.GetGridSquare(i).getUnits()), u => ReferenceEquals(u, enemy));
		}

		[Fact]
		public void EnemyAiTargetsThePlayerInRangeAndClosesIn()
		{
			Engine.LoadMap("Campaign");
			PlayerUnit player = Player();
			Unit enemy = Enemy(player.getLocation() + new Vector2(400, 0));
			World.start();
			Run(3, () => Vector2.Distance(enemy.getLocation(), player.getLocation()) < 150);
			Assert.Same(player, enemy.GetTargetThing());
			Assert.True(Vector2.Distance(enemy.getLocation(), player.getLocation()) < 150);
		}

		[Fact]
		public void RequestedMapLoadsThroughTheLaunchScreenAndBegins()
		{
			Engine.LoadMap("Menus");
			World.start();
			World.RequestBegin(Map.getFullName("Between"), World.BeginRequest.NORMAL);
			ScreenManager screens = App.GetScreenManager();
			// Each frame as the gameplay screen runs it: the world, then the screens over it.
			for (int frame = 0; frame < 600 && !World.isInProgress(); frame++)
			{
				World.Update(1 / 60f);
				screens.Update(1 / 60f);
				System.Threading.Thread.Sleep(5);
			}
			Assert.True(World.isInProgress());
			Assert.Equal("Between", World.getMap().getName());
			Assert.Equal("Menus", World.getMap().PreviousMapName);
		}

		[Fact]
		public void RestartedMapComesBackWholeWithItsBackdrop()
		{
			Engine.LoadMap("Campaign");
			World.start();
			int things = World.s_activeThings.Count;
			Enemy(Player().getLocation() + new Vector2(300, 0));
			Assert.Equal(things + 1, World.s_activeThings.Count);
			// The death screen's Try Again: the world resets, and its next frame begins the map again.
			FENRELIX.Code.Players.Player.RestartMap();
			World.Update(1 / 60f);
			Assert.True(World.isInProgress());
			Assert.Equal(things, World.s_activeThings.Count);
			Assert.Equal(World.getMap().Data.BackdropColor, World.getMap().Background.BackdropColor);
		}

		[Fact]
		public void LosingThePlayersLastUnitOpensTheDeathScreenWhoseButtonRestartsTheMap()
		{
			Engine.LoadMap("Campaign");
			World.start();
			ScreenManager screens = App.GetScreenManager();
			PlayerUnit player = Player();
			player.Partner.Life.TakeDamage(1000, null);
			Run(0.1f);
			Assert.False(screens.HasNonGameplayScreen());
			player.Life.TakeDamage(1000, null);
			Run(0.1f);
			MenuScreen death = screens.GetTopMenuScreen(false);
			Assert.Equal("DeathScreen", death?.GetType().Name);

			// A click on its first button: the world restarts the map on its next frame.
			for (float t = 0; t < 0.5f; t += 1 / 60f) screens.Update(1 / 60f);
			var tryAgain = (GUIComponentButton)death.GetType().GetProperty("ContinueWithoutLimiters").GetValue(death);
			Vector2 at = tryAgain.getLocation() * Resolution.ScreenWidth / GUIConstants.SCREEN_WIDTH;
			Mouse.State = new MouseState((int)at.X, (int)at.Y, 0, false, false, false, false, false);
			screens.Update(1 / 60f);
			Mouse.State = new MouseState((int)at.X, (int)at.Y, 0, true, false, false, false, false);
			screens.Update(1 / 60f);
			Mouse.State = new MouseState();
			Assert.False(screens.HasNonGameplayScreen());
			World.Update(1 / 60f);
			Assert.True(Player().isAlive());
			Assert.NotSame(player, Player());
		}

		[Fact]
		public void F5TogglesTheLiveEditorInAGameWithDebugKeys()
		{
			bool keysEnabled = ConfigOptions.DebugKeysEnabled;
			Engine.LoadMap("Menus");
			World.start();
			try
			{
				ConfigOptions.DebugKeysEnabled = true;
				Engine.PressInApp(Keys.F5);
				Assert.True(ConfigOptions.EditingMode);
				Engine.PressInApp(Keys.F5);
				Assert.False(ConfigOptions.EditingMode);
			}
			finally
			{
				Keyboard.Keys.Clear();
				ConfigOptions.EditingMode = false;
				ConfigOptions.DebugKeysEnabled = keysEnabled;
			}
		}

		[Fact]
		public void KeysTypedInTheOpenConsoleGoToItAlone()
		{
			bool keysEnabled = ConfigOptions.DebugKeysEnabled;
			ScriptManager.Load(ScriptManager.ScriptsFile("Between"));
			Engine.LoadMap("Between");
			World.BeginWorld();
			World.start();
			try
			{
				ConfigOptions.DebugKeysEnabled = true;
				Engine.PressInApp(Keys.LeftControl, Keys.OemTilde);
				// With the console closed, H opens the hand and P pauses the world.
				NetworkTests.Type("help", Engine.PressInApp);
				Assert.Equal("help", DebugOverlay.GetLines(DebugOverlay.Category.Console).Last());
				Assert.False(App.GetScreenManager().HasNonGameplayScreen());
				Assert.False(World.isPaused());
				Engine.PressInApp(Keys.LeftControl, Keys.OemTilde);
				Assert.Equal(DebugOverlay.Category.None, ConfigOptions.DebugDisplay);
			}
			finally
			{
				ConfigOptions.DebugDisplay = DebugOverlay.Category.None;
				ConfigOptions.DebugKeysEnabled = keysEnabled;
			}
		}

		[Fact]
		public void WeaponWaitsOutItsCooldownAndReloadsAnEmptyClip()
		{
			Engine.LoadMap("Campaign");
			var snipe = FENRELIX.Code.Combat.Weapon.Create("Snipe", Player());
			Assert.Equal(5, snipe.getAmmo());
			snipe.pullTrigger();
			Assert.Equal(4, snipe.getAmmo());
			Assert.True(snipe.isCoolingDown());
			snipe.update(0.5f);
			snipe.pullTrigger();
			Assert.Equal(4, snipe.getAmmo());
			for (int shot = 0; shot < 4; shot++)
			{
				snipe.update(1f);
				snipe.pullTrigger();
			}
			Assert.Equal(0, snipe.getAmmo());
			Assert.True(snipe.isReloading());
			snipe.update(1.5f);
			snipe.pullTrigger();
			Assert.False(snipe.canFire());
			snipe.update(0.6f);
			Assert.Equal(5, snipe.getAmmo());
			Assert.True(snipe.canFire());
		}
	}
}
