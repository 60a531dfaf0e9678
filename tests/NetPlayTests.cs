using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using FENRELIX;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Network;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using Game.Windows;
using Microsoft.Xna.Framework;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
	[Collection("Engine statics")]
	public class NetPlayTests : IDisposable
	{
		readonly WindowsNetwork _server, _client;
		readonly string _localAddress = ConfigOptions.LocalAddress;

		public NetPlayTests()
		{
			Engine.Start();
			ConfigOptions.LocalAddress = "127.0.0.1";
			_server = new WindowsNetwork();
			_server.Start(0);
			_client = new WindowsNetwork();
			_client.Start(0);
		}

		public void Dispose()
		{
			Server.Stop();
			Client.Reset();
			Client.Input = default(InputState);
			PlatformNetwork.Service = null;
			ConfigOptions.LocalAddress = _localAddress;
			_server.Stop();
			_client.Stop();
			Engine.Stop();
		}

		/// <summary>
		/// One game's frame of network play as Program's loop and the App's update run it, with no
		/// local player input: the test sets the client's input itself.
		/// </summary>
		static void Frame(WindowsNetwork net)
		{
			PlatformNetwork.Service = net;
			PlatformNetwork.Update();
			typeof(App).GetMethod("UpdateNetwork", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null });
		}

		/// <summary>
		/// Both games share this process's world: the client's frames only handle its network,
		/// the server's run the network and the screens (the world and the players).
		/// </summary>
		void RunUntil(string what, Func<bool> done, bool serverFrames = true)
		{
			var clock = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(clock.ElapsedMilliseconds < 5000, "timed out waiting for " + what);
				Frame(_client);
				if (serverFrames)
				{
					Frame(_server);
					App.GetScreenManager().Update(1 / 60f);
				}
				Thread.Sleep(5);
			}
		}

		/// <summary>
		/// The server starts on Campaign and the client joins it.
		/// </summary>
		void StartAndJoin()
		{
			Engine.LoadMap("Campaign");
			World.BeginWorld();
			World.start();
			PlatformNetwork.Service = _server;
			Server.Start("Campaign");
			PlatformNetwork.Service = _client;
			Client.Connect(new WindowsNetworkAddress { EndPoint = _server.Socket.LocalEndPoint }, new int[0]);
			RunUntil("the client to join", () => Client.State == ClientState.Active);
		}

		[Fact]
		public void ClientsMoveInputMovesItsUnitOnTheServerAndTheSnapshotMovesItOnTheClient()
		{
			StartAndJoin();

			// The stick held right: the server's second player takes the partner and walks it.
			PlayerUnit partner = UnitManager.getOriginalPlayerUnit().Partner;
			Vector2 start = partner.getLocation();
			Client.Input = new InputState { LeftStickLocation = new Vector2(1, 0) };
			RunUntil("the partner to move", () => partner.getLocation().X > start.X + 100);
			Assert.Same(partner, PlayerManager.GetPlayer(1).ActiveUnit);
			Client.Input = default(InputState);
			RunUntil("the partner to stop", () => partner.GetPreviousSpeed() == 0f);

			// A snapshot sent now puts the unit, seen where it started, where the server has it.
			Vector2 moved = partner.getLocation();
			Thread.Sleep(60);
			Frame(_server);
			partner.SetLocation(start);
			RunUntil("the snapshot", () => partner.getLocation() == moved, false);
		}

		/// <summary>
		/// A snapshot's angle stays on the client: its unit does not turn back to the angle it
		/// was turning to there.
		/// </summary>
		[Fact]
		public void SnapshotsAngleStaysOnTheClient()
		{
			StartAndJoin();

			PlayerUnit unit = UnitManager.getOriginalPlayerUnit();
			unit.SetCompleteAngle(2f);
			Thread.Sleep(60);
			Frame(_server);
			// The client had the unit turning to another angle.
			unit.SetCompleteAngle(-1f);
			RunUntil("the snapshot", () => Math.Abs(unit.getAngle() - 2f) < 0.01f, false);
			Engine.Run(0.5f);
			Assert.Equal(2f, unit.getAngle(), 2);
		}
	}
}
