/*
 * Runs two game instances in one process against each other over loopback sockets, from the join
 * handshake to input and events flowing both ways. Other tests drive the live editor's move, undo
 * and redo, and type console commands through simulated keyboard frames. The last two read content
 * files through HostessClient from a local HostessServer, and from disk when no server is
 * listening. Every test changes shared statics such as ConfigOptions, World,
 * PlatformNetwork.Service and the working folder, and puts the old values back in its finally
 * block.
 */
using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Threading;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Network;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Things;
using Game.Windows;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
	/// <summary>
	/// The network, live editor, console and Hostess tests share the engine's statics (World,
	/// PlatformNetwork.Service, the working folder), so they run one at a time.
	/// </summary>
	[CollectionDefinition("Engine statics", DisableParallelization = true)]
	public class EngineStaticsCollection
	{
	}

	[Collection("Engine statics")]
	public class NetworkTests
	{
		/// <summary>
		/// Returns the first folder, starting at the test binary's folder and walking up through
		/// its parents, that has a Content subfolder. The shipped game data is read from that
		/// folder.
		/// </summary>
		internal static string Root()
		{
			var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!Directory.Exists(Path.Combine(dir.FullName, "Content"))) dir = dir.Parent;
			return dir.FullName;
		}

		/// <summary>
		/// Starts on port 0 and fails the test at once if no socket results. The server's actual
		/// endpoint is later read back from Socket.LocalEndPoint.
		/// </summary>
		private static WindowsNetwork Listen()
		{
			var net = new WindowsNetwork();
			net.Start(0);
			Assert.NotNull(net.Socket);
			return net;
		}

		/// <summary>
		/// One frame of one of the two game instances (both live in this process, so each frame
		/// runs only its own side).
		/// </summary>
		private static void Frame(WindowsNetwork net, Action side)
		{
			// PlatformNetwork.Service is one static shared by both sides. It must point at this
			// side's instance before the network updates, or this frame would send and receive on
			// the other side's socket.
			PlatformNetwork.Service = net;
			PlatformNetwork.Update();
			NetworkManager.Update();
			side();
		}

		/// <summary>
		/// Alternates one client frame and one server frame, sleeping 5 ms between rounds, until
		/// done returns true. After 5000 ms the assert fails, and its message names the awaited
		/// step and the client's state.
		/// </summary>
		private static void RunUntil(string what, Func<bool> done, WindowsNetwork server, WindowsNetwork client)
		{
			var clock = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(clock.ElapsedMilliseconds < 5000, "timed out waiting for " + what + " in client state " + Client.State);
				Frame(client, Client.Update);
				Frame(server, Server.Update);
				Thread.Sleep(5);
			}
		}

		[Fact]
		public void ClientJoinsServerOverLoopbackAndTheyExchangeInputAndEvents()
		{
			// The old address is kept so the finally block can restore it.
			string localAddress = ConfigOptions.LocalAddress;
			ConfigOptions.LocalAddress = "127.0.0.1";
			bool inEditor = World.IN_EDITOR;
			WindowsNetwork server = Listen(), client = Listen();
			try
			{
				// The client is given the server's bound endpoint, because the port was only
				// settled by Start(0).
				var serverAddress = new WindowsNetworkAddress { EndPoint = server.Socket.LocalEndPoint };
				// Service is set to the server while Server.Start runs and to the client while
				// Client.Connect runs, because each call works through whichever instance Service
				// holds.
				PlatformNetwork.Service = server;
				Server.Start("NetMap");
				PlatformNetwork.Service = client;
				Client.Connect(serverAddress, new[] { 7, 9 });

				// Connect, ReadyToLoad: the server names its map and the client asks for it.
				RunUntil("LoadMap", () => Client.State == ClientState.Loading, server, client);
				// The client's request shows up in World as a pending begin request for the map's
				// full name. The test takes it and performs the load itself below.
				Assert.Equal(FENRELIX.Map.getFullName("NetMap"), World.StealBeginRequest());

				// The game loads it; MapLoaded is answered by ClientInfo and the client is in.
				World.IN_EDITOR = true;
				World.getMap().Load(new MapData { Name = "NetMap", Size = new Point(64, 64) });
				World.BeginWorld();
				RunUntil("ClientInfo", () => Client.State == ClientState.Active, server, client);
				// The server time at joining is kept for the final check, which shows that later
				// snapshots kept advancing it.
				float joined = Client.ServerTime;

				// In-band both ways: the client's input reaches the server, a server event comes
				// back in a snapshot (an event the client does not replay is logged).
				Client.Input = new InputState { CursorLocation = new Vector2(12, 34), UsingMouse = true };
				InputState got = default(InputState);
				// The test does not know the client's id, so it probes ids 1 to 64 until one holds
				// input with UsingMouse set. The out variable got keeps that input.
				RunUntil("input", () => Enumerable.Range(1, 64).Any(id => Server.TryGetInput(id, out got) && got.UsingMouse), server, client);
				Assert.Equal(new Vector2(12, 34), got.CursorLocation);
				// The client does not replay ServerCommand events, so this event's arrival is
				// visible only as the Network log line awaited next.
				Server.AddEvent(new Event { EventType = EventType.ServerCommand, UserId = 5, UsedId = 6 });
				RunUntil("event", () => DebugOverlay.GetLines(DebugOverlay.Category.Network).Contains("event ServerCommand is not replayed"), server, client);
				Assert.True(Client.ServerTime > joined);
			}
			finally
			{
				// The game-level server and client are stopped before their sockets. Every static
				// changed above is then restored, so later tests in the collection see the values
				// they had before.
				Server.Stop();
				Client.Reset();
				Client.Input = default(InputState);
				PlatformNetwork.Service = null;
				ConfigOptions.LocalAddress = localAddress;
				server.Stop();
				client.Stop();
				World.Reset();
				World.IN_EDITOR = inEditor;
			}
		}

		/// <summary>
		/// One frame with keys held, then one with none, through the given debug key map.
		/// </summary>
		private static void Press(InputHandler input, System.Collections.Generic.Dictionary<Debug.KeyModifier, System.Collections.Generic.Dictionary<Keys, DebugAction>> keyMap, params Keys[] keys)
		{
			// The first update sees the keys held and the second sees them released, so the next
			// Press registers as a fresh key-down.
			Keyboard.Keys.Clear();
			Keyboard.Keys.AddRange(keys);
			input.Update();
			Assert.True(Debug.HandleDebugKeys(input, 0f, keyMap, true), "no binding ran for " + string.Join("+", keys));
			Keyboard.Keys.Clear();
			input.Update();
		}

		[Fact]
		public void LiveEditorMoveToTheCursorIsUndoneAndRedoneByItsKeys()
		{
			bool inEditor = World.IN_EDITOR;
			// Making a handler adds its cursor to CursorManager.Cursors. The finally block removes
			// it so it does not linger into later tests.
			var input = new InputHandler(ControllerIndex.One);
			try
			{
				// Game data from the shipped Content and an empty editor map to put a rock in.
				Directory.SetCurrentDirectory(Root());
				PlatformFile.Initialize(new WindowsFile());
				Renderer.Instance = RenderTests.NoDevice();
				GameDataManager.ReadGameData();
				World.IN_EDITOR = true;
				World.Reset();
				World.getMap().Load(new MapData { Name = "EditMap" });
				Thing rock = World.CreateThing(new MapThing(GameDataType.Obstacle, "Rock", new Vector2(300, 400), "Obstacles", 41), false, true);
				LiveEditor.Select(rock);
				// The cursor is placed away from the rock so that G visibly moves it. The test
				// checks only that the rock left (300, 400) and that its MapThing agrees, not the
				// exact spot.
				CursorManager.GetActiveCursor().Location = new Vector2(900, 700);

				Press(input, LiveEditor.DebugKeyMap, Keys.G);
				Vector2 moved = rock.Location;
				Assert.NotEqual(new Vector2(300, 400), moved);
				Assert.Equal(moved, rock.MapThing.Location);
				Assert.True(LiveEditor.UnsavedChanges);

				// Ctrl+Z puts both the live Thing and its MapThing back to (300, 400), and Ctrl+Y
				// reapplies the same moved position to both.
				Press(input, LiveEditor.DebugKeyMap, Keys.LeftControl, Keys.Z);
				Assert.Equal(new Vector2(300, 400), rock.Location);
				Assert.Equal(new Vector2(300, 400), rock.MapThing.Location);
				Press(input, LiveEditor.DebugKeyMap, Keys.LeftControl, Keys.Y);
				Assert.Equal(moved, rock.Location);
				Assert.Equal(moved, rock.MapThing.Location);
			}
			finally
			{
				Keyboard.Keys.Clear();
				LiveEditor.ClearSelection(false);
				CursorManager.Cursors.Remove(input.Cursor);
				World.Reset();
				World.IN_EDITOR = inEditor;
			}
		}

		/// <summary>
		/// Types text and Enter, one key a time: press holds the keys for a frame, then none.
		/// </summary>
		internal static void Type(string text, Action<Keys[]> press)
		{
			// Keys' letter and digit values equal the ASCII codes of upper-case letters and
			// digits, so a character is cast straight to Keys. Lower case is upper-cased first,
			// and upper case adds LeftShift. For example, "ListenPort 27123" sends Shift+L, I, S
			// and so on, Space and D2. '.' maps to OemPeriod and the appended newline to Enter.
			foreach (char c in text + "\n")
				press(char.IsUpper(c) ? new[] { Keys.LeftShift, (Keys)c } : new[] { c == '\n' ? Keys.Enter : c == '.' ? Keys.OemPeriod : (Keys)char.ToUpperInvariant(c) });
		}

		[Fact]
		public void ConsoleOpensOnItsKeyAndRunsFunctionsAndSetsOptions()
		{
			bool keysEnabled = ConfigOptions.DebugKeysEnabled, extents = ConfigOptions.DrawExtents;
			int port = ConfigOptions.ListenPort;
			var input = new InputHandler(ControllerIndex.One);
			try
			{
				ConfigOptions.DebugKeysEnabled = true;
				DebugFunctions.RegisterKeys();
				Press(input, null, Keys.LeftControl, Keys.OemTilde);
				Assert.Equal(DebugOverlay.Category.Console, ConfigOptions.DebugDisplay);
				// Unlike Press, each frame here also runs DebugOverlay.Update, which is how typed
				// keys reach the open console. 0.016 s is about one 60 Hz frame.
				Action<Keys[]> press = keys =>
				{
					foreach (Keys[] down in new[] { keys, new Keys[0] })
					{
						Keyboard.Keys.Clear();
						Keyboard.Keys.AddRange(down);
						input.Update();
						DebugOverlay.Update(input, 0.016f);
					}
				};

				// A function name on its own runs the function, and ToggleExtents flips
				// DrawExtents.
				Type("ToggleExtents", press);
				Assert.Equal(!extents, ConfigOptions.DrawExtents);
				// An option name followed by a value sets the option, and the console echoes
				// "ListenPort = 27123".
				Type("ListenPort 27123", press);
				Assert.Equal(27123, ConfigOptions.ListenPort);
				// Not an action, function or option: echoed back.
				Type("NoSuchCommand 5", press);
				string[] lines = DebugOverlay.GetLines(DebugOverlay.Category.Console);
				// Only the last two console lines are checked: the option's echo and the unknown
				// command repeated as typed.
				Assert.Equal(new[] { "ListenPort = 27123", "NoSuchCommand 5" }, lines.Skip(lines.Length - 2));
			}
			finally
			{
				Keyboard.Keys.Clear();
				ConfigOptions.DebugDisplay = DebugOverlay.Category.None;
				ConfigOptions.DebugKeysEnabled = keysEnabled;
				ConfigOptions.DrawExtents = extents;
				ConfigOptions.ListenPort = port;
				CursorManager.Cursors.Remove(input.Cursor);
			}
		}

		[Fact]
		public void FilesAreReadThroughHostessClientFromTheStandInServer()
		{
			// Both temp folders get unique names. game becomes the working folder and has an empty
			// Content/Game, while served is the server's root and holds Game/Note.txt, so the note
			// can only arrive through the server.
			string game = Path.Combine(Path.GetTempPath(), "hostess-" + Guid.NewGuid().ToString("N"));
			string served = Path.Combine(Path.GetTempPath(), "served-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(game, "Content", "Game"));
			Directory.CreateDirectory(Path.Combine(served, "Game"));
			File.WriteAllText(Path.Combine(served, "Game", "Note.txt"), "from the server");
			var server = new Hostess.HostessServer(served);
			// The server starts on port 0, and the port it ends up on is read from server.Port
			// when DataSource.xml is written.
			server.Start(0);
			bool keysEnabled = ConfigOptions.DebugKeysEnabled;
			try
			{
				// The game's setting names the server; the local Content has no Note.txt.
				File.WriteAllText(Path.Combine(game, "Content", "Game", "DataSource.xml"),
					"<DataSource Type=\"Hostess\" HostessIP=\"127.0.0.1\" HostessPort=\"" + server.Port + "\"/>");
				Directory.SetCurrentDirectory(game);
				// init reads DataSource.xml from the working folder set just above. CanUseHostess
				// then shows that the server was reached.
				FileFactory.init();
				Assert.True(FileFactory.CanUseHostess);
				using (var reader = FileFactory.CreateStreamReader("Content/Game/Note.txt"))
					Assert.Equal("from the server", reader.ReadToEnd());
				// A file the server does not have comes back as null from the blocking request.
				Assert.Null(HostessClient.hostessClient.FileRequestBlocking("Content/Game/Missing.txt"));
			}
			finally
			{
				// FileFactory is shut down before the server stops. The working folder and
				// FileFactory are then set back to the shipped Content so later tests read it.
				FileFactory.shutdown();
				server.Stop();
				Directory.SetCurrentDirectory(Root());
				FileFactory.init();
				ConfigOptions.DebugKeysEnabled = keysEnabled;
				Directory.Delete(game, true);
				Directory.Delete(served, true);
			}
		}

		[Fact]
		public void StartupWithTheHostessServerNotRunningFallsBackToTheLocalContent()
		{
			string game = Path.Combine(Path.GetTempPath(), "hostess-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(game, "Content", "Game"));
			File.WriteAllText(Path.Combine(game, "Content", "Game", "Note.txt"), "from the disk");
			// A listener bound to port 0 and stopped at once leaves a loopback port with nothing
			// listening, so the connection attempt made during init fails.
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int closedPort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			bool keysEnabled = ConfigOptions.DebugKeysEnabled;
			try
			{
				File.WriteAllText(Path.Combine(game, "Content", "Game", "DataSource.xml"),
					"<DataSource Type=\"Hostess\" HostessIP=\"127.0.0.1\" HostessPort=\"" + closedPort + "\"/>");
				Directory.SetCurrentDirectory(game);
				FileFactory.init();
				// Because the server is unreachable, CanUseHostess is false and the read goes to
				// the local copy.
				Assert.False(FileFactory.CanUseHostess);
				using (var reader = FileFactory.CreateStreamReader("Content/Game/Note.txt"))
					Assert.Equal("from the disk", reader.ReadToEnd());
			}
			finally
			{
				FileFactory.shutdown();
				Directory.SetCurrentDirectory(Root());
				FileFactory.init();
				ConfigOptions.DebugKeysEnabled = keysEnabled;
				Directory.Delete(game, true);
			}
		}
	}
}
