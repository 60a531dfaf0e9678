using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FENRELIX;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
	/// <summary>
	/// Engine core and game data tests: they change the current directory and statics (config
	/// options, game data) that other tests read, so they run on their own.
	/// </summary>
	[CollectionDefinition("Core statics", DisableParallelization = true)]
	public class CoreStaticsCollection
	{
	}

	[Collection("Core statics")]
	public class EngineCoreTests
	{
		static EngineCoreTests()
		{
			// Component types must be registered before anything asks for a ComponentType, or the
			// registry indices and the constructors get out of step.
			ComponentManager.Initialize();
		}

		private static float Speed(EntityManager em, Entity e) => em.GetComponentData<Speed>(e).Value;

		[Fact]
		public void SystemsUpdateComponentsOverFrames()
		{
			using (var em = new EntityManager())
			{
				var systems = new SystemsManager(em);
				// Enough entities in one chunk for the acceleration work to go to the workers.
				var moving = Enumerable.Range(0, 200).Select(i => em.CreateEntity(typeof(Speed), typeof(Acceleration))).ToArray();
				foreach (var m in moving)
					em.SetComponentData(m, new Acceleration { Value = 10 });
				var frozen = em.CreateEntity(typeof(Speed), typeof(Acceleration), typeof(ModifiedTime), typeof(TimeFreeze));
				em.SetComponentData(frozen, new Acceleration { Value = 10 });
				var timer = em.CreateEntity(typeof(TimeRemaining));
				em.SetComponentData(timer, new TimeRemaining { Value = 1 });
				var fastTimer = em.CreateEntity(typeof(TimeRemaining), typeof(PlaySpeedMultiplier));
				em.SetComponentData(fastTimer, new TimeRemaining { Value = 1 });
				em.SetComponentData(fastTimer, new PlaySpeedMultiplier { Value = 2 });

				for (int frame = 0; frame < 3; ++frame)
					systems.RunSystems(0.1f);
				Assert.All(moving, m => Assert.Equal(3f, Speed(em, m), 3));
				Assert.Equal(0f, Speed(em, frozen));
				Assert.Equal(0.7f, em.GetComponentData<TimeRemaining>(timer).Value, 3);
				Assert.Equal(0.4f, em.GetComponentData<TimeRemaining>(fastTimer).Value, 3);

				// Unfrozen, the entity advances on its own modified time from the next frame.
				em.RemoveComponent(frozen, typeof(TimeFreeze));
				systems.RunSystems(0.1f);
				Assert.Equal(1f, Speed(em, frozen), 3);
				Assert.Equal(4f, Speed(em, moving[199]), 3);
			}
		}

		[Fact]
		public void CommandLineOverridesConfigFilesAsTheProgramSetsThemUp()
		{
			var saved = typeof(ConfigOptions).GetProperties(BindingFlags.Public | BindingFlags.Static)
				.Where(p => p.CanWrite).ToDictionary(p => p, p => p.GetValue(null));
			string oldDirectory = Directory.GetCurrentDirectory();
			string dir = Path.Combine(Path.GetTempPath(), "EngineCoreTests_" + Guid.NewGuid().ToString("N"));
			string configDir = Path.Combine(dir, "Content", "Config");
			Directory.CreateDirectory(configDir);
			File.WriteAllText(Path.Combine(configDir, "Default.cfg"), "FullScreen = true\nX = 1920\nY = 1080\nDeadZone = 0.1\nUserName = default\n");
			File.WriteAllText(Path.Combine(configDir, "Rig.cfg"),
				"# this machine\nY = 1000\nDeadZone = 0.4\nUserName = \"  Ada Tester \"\nDebugLog =\nNoSuchOption = 1\nX = wide\nno equals sign\n");
			try
			{
				Directory.SetCurrentDirectory(dir);
				App.CommandLineReset = false;

				// Game.Windows.Program.Main's option set.
				string configFileName = "host", content = null;
				var optionSet = (ConfigOptionsSet)typeof(Game.Windows.Program).GetMethod("CreateOptionSet", BindingFlags.NonPublic | BindingFlags.Static)
					.Invoke(null, new object[] { (Action<string>)(c => content = c), (Action<string>)(c => configFileName = c), (Action)(() => { }), (Action)(() => { }) });
				Assert.Throws<ArgumentException>(() => optionSet.AddAltOption("z", "NoSuchOption", false));

				var optionArgs = optionSet.Parse(new[] { "-c", dir, "--config", "Rig", "-windowed", "--x=800", "/reset", "-isomovement", "-orthomovement-", "MasterVolume=0.5", "stray" });
				Assert.Equal(new[] { "MasterVolume=0.5", "stray" }, optionArgs);
				Assert.Equal(dir, content);
				Assert.Equal("Rig", configFileName);
				Assert.True(App.CommandLineReset);
				Assert.False(ConfigOptions.FullScreen);
				Assert.Equal(800, ConfigOptions.X);
				Assert.True(ConfigOptions.IsometricMovement);

				ConfigOptions.OptionSet = optionSet;
				ConfigOptions.OptionArgs = optionArgs;
				ConfigOptions.SetConfigOptions(configFileName);
				Assert.True(ConfigOptions.FullScreen);
				Assert.Equal(1920, ConfigOptions.X);
				Assert.Equal(1000, ConfigOptions.Y);
				Assert.Equal(0.4f, ConfigOptions.DeadZone);
				Assert.Equal("  Ada Tester ", ConfigOptions.UserName);
				Assert.Null(ConfigOptions.DebugLog);

				ConfigOptions.ParseCommandLineOptions();
				Assert.False(ConfigOptions.FullScreen);
				Assert.Equal(800, ConfigOptions.X);
				Assert.Equal(1000, ConfigOptions.Y);
				Assert.True(ConfigOptions.IsometricMovement);
				Assert.Equal(0.5f, ConfigOptions.MasterVolume);
			}
			finally
			{
				Directory.SetCurrentDirectory(oldDirectory);
				foreach (var pair in saved)
					pair.Key.SetValue(null, pair.Value);
				App.CommandLineReset = false;
				Directory.Delete(dir, true);
			}
		}
	}
}
