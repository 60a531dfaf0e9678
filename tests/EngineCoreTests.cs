using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FENRELIX;
using FENRELIX.Code.Helpers;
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

		private static Entity[] Entities(Query query) => query.Chunks.SelectMany(c => c.Entities.Items.Take(c.Entities.Count)).ToArray();

		[Fact]
		public void CommandBufferMovesEntitiesBetweenChunksAndSkipsDeadOnes()
		{
			using (var em = new EntityManager())
			{
				var speedOnly = em.Query(typeof(Speed), ComponentType.Exclude<Acceleration>());
				var e = Enumerable.Range(1, 4).Select(i => em.CreateEntity(typeof(Speed))).ToArray();
				for (int i = 0; i < e.Length; ++i)
					em.SetComponentData(e[i], new Speed { Value = i + 1 });

				em.CmdBuffer.SetValue(e[1], new Acceleration { Value = 5 });
				em.CmdBuffer.RemoveComponent(e[2], typeof(Speed));
				em.CmdBuffer.RunCustom(e[0], em.DestroyEntity);
				em.CmdBuffer.SetValue(e[0], new ZLocation { Value = 9 });
				Assert.Equal(4, Entities(speedOnly).Length);
				em.CmdBuffer.RunCommands();

				Assert.False(em.IsAlive(e[0]));
				Assert.Equal(new[] { e[3] }, Entities(speedOnly));
				Assert.Equal(4f, Speed(em, e[3]));
				// The entity swapped into a freed slot is found there, as systems walk the chunk.
				em.SetComponentData(e[3], new Speed { Value = 40 });
				Assert.Equal(40f, speedOnly.Chunks.Single(c => c.Entities.Count > 0).Get<Speed>(typeof(Speed)).Value[0].Value);
				// Adding a component carries the old values into the new chunk.
				Assert.Equal(new[] { e[1] }, Entities(em.Query(typeof(Speed), typeof(Acceleration))));
				Assert.Equal(2f, Speed(em, e[1]));
				Assert.Equal(5f, em.GetComponentData<Acceleration>(e[1]).Value);
				Assert.False(em.HasComponent(e[2], typeof(Speed)));
				Assert.Throws<InvalidOperationException>(() => em.GetComponentData<Speed>(e[2]));

				// The freed index comes back under a new generation; the old handle stays dead.
				var reused = em.CreateEntity(typeof(Speed));
				Assert.Equal(e[0].Index, reused.Index);
				Assert.NotEqual(e[0], reused);
				Assert.Throws<ArgumentException>(() => em.GetComponentData<Speed>(e[0]));
				Assert.True(em.IsAlive(e[2]));
				Assert.Equal(4, em.EntityCount);
			}
		}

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

		private sealed class Work : IWork
		{
			public int ThreadId;
			public Exception Error;

			public void Run()
			{
				Thread.Sleep(1);
				ThreadId = Thread.CurrentThread.ManagedThreadId;
				if (Error != null)
					throw Error;
			}
		}

		[Fact]
		public void WorkRunsOnWorkerThreadsAndRethrowsItsError()
		{
			int self = Thread.CurrentThread.ManagedThreadId;
			var alone = new Work();
			var handle = WorkerManager.AddWorkerCmd(alone);
			Assert.True(SpinWait.SpinUntil(() => handle.IsDone, 10000));
			Assert.NotEqual(self, alone.ThreadId);

			var handles = new WorkList<WorkHandle>(4);
			var items = Enumerable.Range(0, 40).Select(i => new Work()).ToList();
			items[7].Error = new InvalidOperationException("item 7");
			foreach (var item in items)
				handles.Add(WorkerManager.AddWorkerCmd(item));
			var error = Assert.Throws<InvalidOperationException>(() => WorkerManager.TryToHelpWhileWaiting(handles.Items, handles.Count));
			Assert.Equal("item 7", error.Message);
			// Every item has run by then, the failing one included.
			Assert.All(items, w => Assert.NotEqual(0, w.ThreadId));

			// Scheduling: fewer than 4 run at once, up to 16 wait for RunSmallBatches, more go to a
			// worker with a handle.
			handles.Clear();
			var tiny = new Work();
			var small = new Work();
			var large = new Work();
			SystemsManager.Schedule(tiny, 3, handles);
			SystemsManager.Schedule(small, 16, handles);
			Assert.Equal(self, tiny.ThreadId);
			Assert.Equal(0, small.ThreadId);
			SystemsManager.RunSmallBatches();
			Assert.Equal(self, small.ThreadId);
			SystemsManager.Schedule(large, 17, handles);
			Assert.Equal(1, handles.Count);
			WorkerManager.TryToHelpWhileWaiting(handles.Items, handles.Count);
			Assert.NotEqual(0, large.ThreadId);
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
