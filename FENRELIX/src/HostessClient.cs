/*
 * Connects the game to a debug host over TCP, either at a given address or at one found by UDP
 * broadcast discovery, and serves file, directory, existence, key and script requests through it.
 * A background reader thread decodes framed messages and routes them by type. File requests block
 * on an AutoResetEvent until the reader fills and finishes an OpenFile tracked by handle.
 * Existence and directory queries pass their results through shared fields and events. A second
 * thread sends keep-alives, and the reader thread reconnects whenever the connection drops, until
 * Shutdown sets the stop flag and closes the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using Color = Microsoft.Xna.Framework.Color;

namespace FENRELIX
{
	public class HostessClient
	{
		private static int nextHandle = 1;
		private static object handleLock = new object();

		/// <summary>
		/// One in-flight or finished file transfer. The reader thread sizes and fills the buffer,
		/// then calls Finish. The requesting thread waits on finishedLoadingEvent and reads buffer
		/// and error afterwards.
		/// </summary>
		public class OpenFile
        {
            public string filename;
            public int fileHandle;
            public byte[] buffer;
            public HostessProtocol.ErrorType error;
            public bool complete;
            public AutoResetEvent finishedLoadingEvent = new AutoResetEvent(false);

            public bool cacheDataValid;
            public uint cacheHash;
            public DateTime cacheFileDate;

            public OpenFile(string _filename, int _fileHandle)
            {
                filename = _filename;
                fileHandle = _fileHandle;
            }

            public void AddBytes(byte[] newData, int offset, int byteCount)
            {
                // The incoming chunk is always read from its own start and written at offset, so
                // chunks can arrive in any order. Offset plus byteCount must fit in the buffer
                // that the BEGIN message allocated, or Array.Copy throws.
                Array.Copy(newData, 0, buffer, offset, byteCount);
            }

            public void Finish(bool success, HostessProtocol.ErrorType _error)
            {
                // complete is true only for a successful end, which is what lets
                // FileRequestBlocking reuse this buffer. Any error other than ERROR_NO_ERROR drops
                // the buffer, including ERROR_NOT_CHANGED, whose data comes from FileCache.
                complete = success;
                error = _error;

                if (error != HostessProtocol.ErrorType.ERROR_NO_ERROR)
                    buffer = null;

                // An AutoResetEvent releases a single waiter, the thread blocked in
                // FileRequestBlocking for this handle.
                finishedLoadingEvent.Set();
            }

            public void SetCacheData(uint hash, DateTime fileDate)
            {
                cacheDataValid = true;
                cacheHash = hash;
                cacheFileDate = fileDate;
            }
        }

		/// <summary>
		/// Bit masks over a packed key value: the low 16 bits hold the key code and higher bits
		/// hold modifier flags. For example, Control with code 0x41 packs to 0x00020041, and
		/// masking with KeyCode gives 0x41 back.
		/// </summary>
		public enum Keys : int
		{
			KeyCode = (int)0x0000ffff,
            Shift = (int)0x00010000,
            Control = (int)0x00020000,
            Alt = (int)0x00040000,
		}

		/// <summary>
		/// The lock keeps handles unique across threads, so each request's reply maps to exactly
		/// one waiter. Handles start at 1 and count upward, and -1 marks "no request pending".
		/// </summary>
		static int GetNextHandle()
		{
			int handle;
			lock (handleLock)
			{
				handle = nextHandle++;
			}
			return handle;
		}

		public static HostessClient hostessClient;
		private string clientName = GetHostName();

		private const int MaxCacheableFileSize = 1048576;

		/// <summary>
		/// Returns 0 when there is no client or nothing is queued, so 0 means "no key". Keys arrive
		/// from CHEAT_KEY messages on the reader thread.
		/// </summary>
		public static uint PopOneDebugKey()
		{
			if (hostessClient == null || hostessClient.debugKeypresses.Count == 0)
				return 0;
			return hostessClient.debugKeypresses.Dequeue();
		}

		private TcpClient tcpClient;

		/// <summary>
		/// Both checks are needed: the socket can report Connected before OnConnected has set up
		/// the stream, and connectionState moves to AppearsClosed on a failed read before the
		/// socket notices.
		/// </summary>
		public static bool isConnected()
		{
			return hostessClient != null && hostessClient.tcpClient != null && hostessClient.tcpClient.Connected && hostessClient.connectionState == ConnectionState.Connected;
		}

		public static void LogMessage(string message)
		{
			if (isConnected())
			{
				HostessProtocol.HP.SendMessage(hostessClient.tcpClient, new HostessProtocol.DebugLogMessage(message), hostessClient.sendBuffer, true);
			}
		}

		/// <summary>
		/// Handles one discovery datagram and then re-arms BeginReceive, so the UDP listener keeps
		/// running until a SocketException ends the chain. Datagrams shorter than the 3-byte header
		/// are ignored, but they still re-arm the listener.
		/// </summary>
		private static void UdpReceiveCallback(IAsyncResult ar)
		{
			HostessClient self = ar.AsyncState as HostessClient;
			if (self.pollFailed)
				return;

			try
			{
				IPEndPoint remoteEP = null;
				byte[] message = self.udpClient.EndReceive(ar, ref remoteEP);
				if (message.Length >= 3)
				{
					HostessProtocol.MessageType messageType = 0;
					int size = 0;
					HostessProtocol.HP.DecodeHeader(out messageType, out size, message);
					switch (messageType)
					{
						case HostessProtocol.MessageType.SERVER_ANNOUNCE:
							// The lock matters because the reader thread connects to
							// serverEndPoint inside the same lock. The announce's source address
							// is kept, but the TCP port is forced to 8675, whatever port the
							// datagram came from.
							lock (self.serverEndPointLock)
							{
								self.serverEndPoint = remoteEP;
								self.serverEndPoint.Port = 8675;
							}
							break;
						case HostessProtocol.MessageType.SERVER_QUERY:
							// Replies to a server query by re-broadcasting this client's name, so
							// a server that starts later still finds the client.
							HostessProtocol.HP.SendMessageBroadcast(self.udpClient, 3309, new HostessProtocol.ClientAnnounce(self.clientName), self.sendBuffer);
							break;
						case HostessProtocol.MessageType.DEBUG:
							break;
						case HostessProtocol.MessageType.KEEP_ALIVE:
							break;
						case HostessProtocol.MessageType.SERVER_NO_SERVER:
							lock (self.serverEndPointLock)
							{
								// Clearing the endpoint stops the reader thread's reconnect
								// attempts until a new announce arrives.
								self.serverEndPoint = null;
							}
							break;
					}
				}
				if (!self.pollFailed)
				{
					self.udpClient.BeginReceive(UdpReceiveCallback, self);
				}
			}
			catch (SocketException se)
			{
				Console.WriteLine("Socket error in HostessClient startup: {0}", se.Message);
			}
		}

		private void PollForServer()
		{
			// The socket is bound to local port 3310 once and reused, with broadcast enabled so
			// ClientAnnounce can go to port 3309.
			if (udpClient == null)
			{
				udpClient = new UdpClient(3310);
				udpClient.EnableBroadcast = true;
			}
			try
			{
				HostessProtocol.HP.SendMessageBroadcast(udpClient, 3309, new HostessProtocol.ClientAnnounce(clientName), sendBuffer);
				udpClient.BeginReceive(UdpReceiveCallback, this);
			}
			catch (SocketException se)
			{
				Console.WriteLine("Socket error in HostessClient startup: {0}", se.Message);
			}
		}


		/// <summary>
		/// A null hostIP or a negative port selects UDP discovery instead of a fixed address. A
		/// failed first connect is not fatal: the socket is replaced with a fresh one and the
		/// reader thread keeps retrying.
		/// </summary>
		public HostessClient(string hostIP, int hostPort)
		{
			Console.WriteLine("Connecting to " + hostIP + " on port " + hostPort);
			if (hostIP != null && hostPort >= 0)
			{
				// IPAddress.Parse throws FormatException on text that is not an IP address, and
				// that exception escapes the constructor.
				serverEndPoint = new IPEndPoint(IPAddress.Parse(hostIP), hostPort);
			}
			else
			{
				PollForServer();
			}
			tcpClient = new TcpClient();

			try
			{
				lock (serverEndPointLock)
				{
					if (serverEndPoint != null)
						tcpClient.Connect(serverEndPoint);
				}
			}
			catch (SocketException se)
			{
				Console.WriteLine("Socket error in HostessClient startup: {0}", se.Message);
				// A TcpClient that failed to connect is closed and replaced, because the reader
				// thread calls Connect on tcpClient again later.
				tcpClient.Close();
				tcpClient = new TcpClient();
			}
			// Waits one second before checking Connected, so OnConnected only runs here when the
			// connection has actually been made.
			Thread.Sleep(1000);

			if (tcpClient.Connected)
				OnConnected();

			// The threads check the connection through hostessClient, which init sets only after this returns.
			hostessClient = this;
			serverThread = new Thread(ServerThreadProc);
			serverThread.Name = "HostessClient";
			serverThread.IsBackground = true;
			serverThread.Start();

			keepAliveThread = new Thread(KeepAliveThread);
			keepAliveThread.Name = "HostessKeepAlive";
			keepAliveThread.IsBackground = true;
			keepAliveThread.Start();

			ConfigOptions.DebugKeysEnabled = true;
		}

		/// <summary>
		/// FileCache is initialized before the client, because requests started on the reader
		/// thread can consult it.
		/// </summary>
		public static void init(string hostIP, int hostPort)
		{
			FileCache.Initialize();
			hostessClient = new HostessClient(hostIP, hostPort);
		}

		public static void shutdown()
		{
			if (hostessClient != null)
			{
				hostessClient.Shutdown();
			}
            FileCache.Shutdown();
		}

		// shut down the connection thread.
		public void Shutdown()
		{
			// The flag stops both background loops. Closing the socket makes the reader's blocking
			// Read fail, so it leaves its loop instead of waiting forever.
			shuttingDown = true;

			tcpClient.Close();
			tcpClient = null;
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate filename or handle. FileRequestBlocking clears the
		/// tables before adding, which keeps the filename unique.
		/// </summary>
		public void AddOpenFile(OpenFile openFile)
		{
			lock (openFilesLock)
			{
				openFilesByFilename.Add(openFile.filename, openFile);
				openFilesByHandle.Add(openFile.fileHandle, openFile);
			}
		}

		public void RemoveOpenFile(OpenFile openFile)
		{
			lock (openFilesLock)
			{
				openFilesByHandle.Remove(openFile.fileHandle);
				openFilesByFilename.Remove(openFile.filename);
			}
		}

		public void RemoveAllOpenFiles()
		{
			lock (openFilesLock)
			{
				openFilesByHandle.Clear();
				openFilesByFilename.Clear();
			}
		}

        public Stream FileRequestBlocking(string filename)
        {
			OpenFile openFile;
			// Only the most recent successful file can hit here, because every miss clears the
			// whole table before sending a new request.
			if (openFilesByFilename.TryGetValue(filename, out openFile) && openFile.complete)
			{
                return new MemoryStream(openFile.buffer);
			}

			// clear out all of the old files we aren't reusing.
			RemoveAllOpenFiles();

            openFile = new OpenFile(filename, GetNextHandle());
            AddOpenFile(openFile);

            uint cacheHash;
            int cacheSize;
            DateTime cacheFileDate;
            // With a cached copy, the request carries its size, hash and date, so the server can
            // answer ERROR_NOT_CHANGED instead of resending the data.
            if (FileCache.Instance.GetFileData(filename, out cacheHash, out cacheSize, out cacheFileDate))
            {
                HostessProtocol.HP.SendMessage(tcpClient, new HostessProtocol.FileRequestCachedBlocking(filename, cacheSize, cacheHash, openFile.fileHandle, cacheFileDate), sendBuffer);
            }
            else
            {
                HostessProtocol.HP.SendMessage(tcpClient, new HostessProtocol.FileRequestBlocking( filename, openFile.fileHandle), sendBuffer);
            }
            // Blocks until the reader thread calls Finish for this handle. If the connection drops
            // mid-transfer, this wait has no timeout.
            openFile.finishedLoadingEvent.WaitOne();

			// Not changed: the open entry is dropped and the data is served from the local
			// FileCache copy.
			if (openFile.error == HostessProtocol.ErrorType.ERROR_NOT_CHANGED)
			{
				RemoveOpenFile(openFile);
                return FileCache.Instance.GetCachedFile(filename);
			}
			else if (openFile.error == HostessProtocol.ErrorType.ERROR_NO_ERROR)
			{
				MemoryStream stream = new MemoryStream(openFile.buffer);
				// Files over 1,048,576 bytes are handed back but not kept for reuse. A 2 MB file
				// is returned and then removed, while a 500 KB file stays until the next different
				// request.
				if (openFile.buffer.Length > MaxCacheableFileSize)
					RemoveOpenFile(openFile);
                return stream;
			}
			else
			{
				RemoveOpenFile(openFile);
				// A missing file gives null. Any other error becomes FileNotFoundException.
				if (openFile.error == HostessProtocol.ErrorType.ERROR_FILE_DOES_NOT_EXIST)
				{
					return null;
				}
				else
				{
					throw new FileNotFoundException("Hostess file request error.");
				}
			}
        }
		private int openDirectoryGetFilesHandle = -1;
		public AutoResetEvent finishedDGFEvent = new AutoResetEvent(false);

		private int fileExistsHandle = -1;
		public AutoResetEvent finishedFEREvent = new AutoResetEvent(false);

		/// <summary>
		/// The result arrives through ferResponse and ferError, which are shared with
		/// DirectoryExistsRequestblocking, so only one existence query can be outstanding at a
		/// time. The returned bool reports whether the query succeeded, not whether the file
		/// exists.
		/// </summary>
		public bool FileExistsRequestBlocking(out bool fileExists, string path)
		{
			fileExistsHandle = GetNextHandle();
			HostessProtocol.HP.SendMessage(tcpClient, new HostessProtocol.FileExistsRequest(path, fileExistsHandle, false), sendBuffer);

			// the only way to get out of this should be the thread with the response.
			finishedFEREvent.WaitOne();
			fileExistsHandle = -1;

			fileExists = ferResponse;
			return ferError == HostessProtocol.ErrorType.ERROR_NO_ERROR;
		}

		public bool DirectoryExistsRequestblocking(out bool dirExists, string path)
		{
			fileExistsHandle = GetNextHandle();
			// Same exchange as the file query, with the final flag set to true so the server
			// checks for a directory instead.
			HostessProtocol.HP.SendMessage(tcpClient, new HostessProtocol.FileExistsRequest(path, fileExistsHandle, true), sendBuffer);

			// the only way to get out of this should be the thread with the response.
			finishedFEREvent.WaitOne();
			fileExistsHandle = -1;

			dirExists = ferResponse;
			return ferError == HostessProtocol.ErrorType.ERROR_NO_ERROR;
		}

		private HostessProtocol.ErrorType dgfError;
		private string[] dgfResponse;

		private HostessProtocol.ErrorType ferError;
		private bool ferResponse;


		/// <summary>
		/// Returns null when the path does not exist and throws on any other error. The handle is
		/// reset to -1 once the reply event fires.
		/// </summary>
		public string[] DirectoryGetFilesRequestBlocking(string path, string searchPattern)
		{
			openDirectoryGetFilesHandle = GetNextHandle();
			HostessProtocol.HP.SendMessage(tcpClient, new HostessProtocol.DirectoryGetFiles(path, searchPattern, openDirectoryGetFilesHandle), sendBuffer);

			// the only way to get out of this should be the thread with the response.
			finishedDGFEvent.WaitOne();
			openDirectoryGetFilesHandle = -1;

			if (dgfError != HostessProtocol.ErrorType.ERROR_NO_ERROR)
			{
				// The failed result is cleared, so a stale file list from an earlier call cannot
				// be returned.
				dgfResponse = null;
				if (dgfError == HostessProtocol.ErrorType.ERROR_FILE_DOES_NOT_EXIST)
				{
					return null;
				}
				else
				{
					throw new FileNotFoundException("Hostess directory request error.");
				}
			}
			return dgfResponse;
		}

		private void SendBuffer(byte[] tosend, int size)
		{
			clientStream.Write(tosend, 0, size);
			clientStream.Flush();
		}

		// handle understanding the message received.
		// is called after next byte is parsed into a complete message.
		private void HandleMessage(HostessProtocol.MessageType messageType, int size, byte[] message, TcpClient tcpClient)
		{
			switch (messageType)
			{
				case HostessProtocol.MessageType.FILE_RESPONSE_BEGIN:
					// when a message begins, allocate the required space.
					HostessProtocol.FileResponseBegin frBegin = new HostessProtocol.FileResponseBegin();
					frBegin.Decode(message);
					{
						// The dictionary lookup throws if the handle is no longer tracked, for
						// example after RemoveAllOpenFiles. The reader loop's catch absorbs that
						// exception.
						OpenFile openFile = openFilesByHandle[frBegin.clientHandle];
						openFile.buffer = new Byte[frBegin.fileSize];
					}
					break;

                case HostessProtocol.MessageType.FILE_RESPONSE_CACHED_BEGIN:
                    // when a message begins, allocate the required space.
                    HostessProtocol.FileResponseCachedBegin frcBegin = new HostessProtocol.FileResponseCachedBegin();
                    frcBegin.Decode(message);
                    {
                        OpenFile openFile = openFilesByHandle[frcBegin.clientHandle];
                        openFile.buffer = new Byte[frcBegin.fileSize];
                        // Marks the transfer as cacheable. FILE_RESPONSE_END checks this flag to
                        // store the finished buffer in FileCache.
                        openFile.SetCacheData(frcBegin.hash, frcBegin.fileDate);
                    }
                    break;


                case HostessProtocol.MessageType.FILE_RESPONSE_DATA:
					// while a message transmits, copy the bytes to the file data storage location
					HostessProtocol.FileResponseData frData = new HostessProtocol.FileResponseData();
					frData.Decode(message);

					{
						OpenFile openFile = openFilesByHandle[frData.clientHandle];
						openFile.AddBytes(frData.data, frData.fileOffset, frData.byteCount);
					}
					break;

				case HostessProtocol.MessageType.FILE_RESPONSE_END:
					// when a message ends, notify all threads that it is complete.
					HostessProtocol.FileResponseEnd frEnd = new HostessProtocol.FileResponseEnd();
					frEnd.Decode(message);
					{
						OpenFile openFile = openFilesByHandle[frEnd.clientHandle];
                        if (openFile.cacheDataValid)
                        {
                            // The cache copy is written before Finish wakes the waiter, so the
                            // cache already holds this file by the time the request returns.
                            FileCache.Instance.AddFile(openFile.filename, openFile.buffer, openFile.cacheHash, openFile.cacheFileDate);
                        }
                        openFile.Finish(true, HostessProtocol.ErrorType.ERROR_NO_ERROR);
					}
					break;

				case HostessProtocol.MessageType.FILE_RESPONSE_FAILURE:
					// when a message ends, notify all threads that it is complete.
					HostessProtocol.FileResponseFailure frFail = new HostessProtocol.FileResponseFailure();
					frFail.Decode(message);
					{
						OpenFile openFile = openFilesByHandle[frFail.clientHandle];
						openFile.Finish(false, frFail.errorType);
					}
					break;

				case HostessProtocol.MessageType.DIRECTORY_GET_FILES_RESPONSE:
					HostessProtocol.DirectoryGetFilesResponse dGFResponse = new HostessProtocol.DirectoryGetFilesResponse();
					dGFResponse.Decode(message);
					// The error is stored before the event is set, so the waiting
					// DirectoryGetFilesRequestBlocking sees both fields filled in.
					dgfError = dGFResponse.errorType;
					dgfResponse = dGFResponse.files;
					finishedDGFEvent.Set();
					break;

				case HostessProtocol.MessageType.CHEAT_KEY:
					HostessProtocol.CheatKey cheatKey = new HostessProtocol.CheatKey();
					cheatKey.Decode(message);
					debugKeypresses.Enqueue(cheatKey.key);
					break;

				case HostessProtocol.MessageType.FILE_EXISTS_RESPONSE:
					HostessProtocol.FileExistsResponse fileExistsResponse = new HostessProtocol.FileExistsResponse();
					fileExistsResponse.Decode(message);
					ferError = fileExistsResponse.errorType;
					ferResponse = fileExistsResponse.exists;
					finishedFEREvent.Set();
					break;

				case HostessProtocol.MessageType.SERVER_NO_SERVER:
					lock (serverEndPointLock)
					{
						serverEndPoint = null;
					}
					break;
				case HostessProtocol.MessageType.SERVER_IS_GRACEFULLY_CLOSING:
					break;
				case HostessProtocol.MessageType.LUA_COMMAND:
					HostessProtocol.LuaCommand msg = new HostessProtocol.LuaCommand();
					msg.Decode(message);
					// Lua code is only queued here; ScriptManager runs it on its own schedule, off
					// this network thread.
					ScriptManager.QueueCommand(msg.luaCode);
					break;
			}
		}

		private NetworkStream clientStream;
		private Thread serverThread;
		private Thread keepAliveThread;
		private object serverEndPointLock = new object();
		private IPEndPoint serverEndPoint;
		private bool pollFailed;
		private bool shuttingDown;
		/// <summary>
		/// Startup is the initial state, Connected is set by OnConnected, AppearsClosed marks a
		/// read of zero bytes, Reconnecting follows a socket disconnect, and Shutdown is set when
		/// the reader thread exits.
		/// </summary>
		private enum ConnectionState { Startup, Connected, AppearsClosed, Reconnecting, Shutdown };
		private ConnectionState connectionState;

		private UdpClient udpClient;
		// helper function that handles all logic for being newly connected.
		private void OnConnected()
		{
			Console.WriteLine("OnConnected");
			clientStream = tcpClient.GetStream();
			connectionState = ConnectionState.Connected;
			HostessProtocol.HP.SendMessage(tcpClient, new HostessProtocol.SetClientName(clientName), sendBuffer, false);
			HostessProtocol.HP.SendMessage(tcpClient, new HostessProtocol.DebugLogMessage("Client connected!"), sendBuffer);
			Console.WriteLine("OnConnected Sent");
		}

		// Thread proc that reads messages from the server and processes them.
		public void ServerThreadProc()
		{
			// Each pass first reconnects if needed, then reads frames until the connection fails.
			// Any exception just restarts the pass.
			while (!shuttingDown)
			{
				if (!shuttingDown && !isConnected())
				{
					bool fail = false;
					try
					{
						// The 100 ms pause limits reconnect attempts to about ten per second while
						// no server is reachable.
						Thread.Sleep(100);
						if (connectionState == ConnectionState.AppearsClosed)
						{
							// The disconnect is called with reuse set to true, so the same socket
							// can Connect again without creating a new TcpClient.
							tcpClient.Client.Disconnect(/*reuse socket flag*/true);
							connectionState = ConnectionState.Reconnecting;
						}
						bool doConnect = false;
						lock (serverEndPointLock)
						{
							if (serverEndPoint != null)
							{
								doConnect = true;
								tcpClient.Connect(serverEndPoint);
							}
						}

						if (doConnect && tcpClient.Connected)
							OnConnected();
					}
					catch (System.Exception)
					{
						fail = true;
					}

					if (fail)
					{
						// After any failed connect the socket is replaced with a fresh one,
						// because a TcpClient that failed to connect is not reused.
						try { tcpClient.Close(); tcpClient = null;} catch (System.Exception) { }
						tcpClient = new TcpClient();
					}
				}

				try
				{
					while (!shuttingDown && isConnected())
					{
						int numbytes = 0;
						// The first loop reads exactly the 3-byte header, since Read may return
						// fewer bytes than asked. A return of zero or less means the peer closed,
						// so the state is set and the pass is abandoned.
						while (numbytes < 3)
						{
							int thisRead = clientStream.Read(rcvBuffer, numbytes, 3 - numbytes);
							if (thisRead <= 0)
							{
								connectionState = ConnectionState.AppearsClosed;
								throw new ApplicationException("No bytes to read.  Closed socket.");
							}
							numbytes += thisRead;
						}
						HostessProtocol.MessageType messageType = 0;
						int size = 0;
						HostessProtocol.HP.DecodeHeader(out messageType, out size, rcvBuffer);
						// size counts the whole frame, header included, because numbytes already
						// holds 3. A size of 10 reads 7 more bytes, and a size of 3 or less reads
						// nothing more.
						while (numbytes < size)
						{
							int thisRead = clientStream.Read(rcvBuffer, numbytes, size - numbytes);
							if (thisRead <= 0)
							{
								connectionState = ConnectionState.AppearsClosed;
								throw new ApplicationException("No bytes to read.  Closed socket.");
							}
							numbytes += thisRead;
						}
						HandleMessage(messageType, size, rcvBuffer, tcpClient);
					}
				}
				catch (System.Exception)
				{
				}
			}

			// After Shutdown, tcpClient is already null, so this cleanup only runs when the loop
			// ended some other way.
			if (tcpClient != null)
			{
				if (!shuttingDown)
				{
					tcpClient.GetStream().Close();
					tcpClient.Close();
				}
				tcpClient = null;
			}

			connectionState = ConnectionState.Shutdown;
			lock (openFilesLock)
			{
				// Taking openFilesLock again inside RemoveAllOpenFiles is allowed, because C#
				// locks are re-entrant on the same thread.
				RemoveAllOpenFiles();
			}
		}

		public void KeepAliveThread()
		{
			const int KeepAlivesPerMinute = 6;
			const int MillisecondsPerMinute = 60 * 1000;
			// 60,000 ms divided by 6 gives one keep-alive every 10,000 ms. Send failures are
			// ignored, since the reader thread handles reconnecting.
			int millisecondsPerKeepAlive = MillisecondsPerMinute / KeepAlivesPerMinute;
			while (!shuttingDown)
			{
				Thread.Sleep(millisecondsPerKeepAlive);
				try
				{
					if (isConnected())
						HostessProtocol.HP.SendMessage(hostessClient.tcpClient, new HostessProtocol.KeepAlive(), hostessClient.sendBuffer);
				}
				catch (System.Exception)
				{
				}
			}
		}

		private Object openFilesLock = new Object();
		/// <summary>
		/// Two indexes over the same OpenFile objects: requests look up by filename, and replies
		/// from the reader thread look up by handle. Both must change together under openFilesLock.
		/// </summary>
		private Dictionary<string, OpenFile> openFilesByFilename = new Dictionary<string, OpenFile>();
		private Dictionary<int, OpenFile> openFilesByHandle = new Dictionary<int, OpenFile>();

		/// <summary>
		/// One send buffer is shared by all senders, including the keep-alive thread, the UDP
		/// callback and request callers, and received frames must fit in the 8192-byte rcvBuffer.
		/// </summary>
		private byte[] sendBuffer = new byte[8192];
		private byte[] rcvBuffer = new byte[8192];
		private Queue<uint> debugKeypresses = new Queue<uint>();

		private static string GetHostName()
		{
			return System.Net.Dns.GetHostName();
		}
	}
}
