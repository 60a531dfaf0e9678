// Runs the Hostess file server stand-in (see HostessServer.cs) until Ctrl+C (or the process is
// ended).
// Usage: mono HostessServer.exe [PORT (8675)] [FOLDER (./Content)]
// Each line typed is sent to the connected games as a Lua command.
using System;
using System.Threading;
using HostessProtocol;

namespace Hostess
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : HP.TcpServerPort;
			string folder = args.Length > 1 ? args[1] : "Content";

			var server = new HostessServer(folder);
			bool announce = true;
			try
			{
				server.Start(port, announce);
			}
			catch (System.Net.Sockets.SocketException)
			{
				// The announce port is taken (another server runs): serve without it.
				server.Stop();
				announce = false;
				server.Start(port, announce);
			}
			Console.WriteLine("Serving {0} on 127.0.0.1:{1}{2}.", server.Folder, server.Port, announce ? "" : " (no UDP announce)");
			Console.WriteLine("Point the game at it with Content/Game/DataSource.xml:");
			Console.WriteLine("  <DataSource Type=\"Hostess\" HostessIP=\"127.0.0.1\" HostessPort=\"{0}\" />", server.Port);

			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			var input = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					server.SendLuaCommand(line);
			}) { IsBackground = true };
			input.Start();
			stop.WaitOne();

			server.Stop();
			return 0;
		}
	}
}
