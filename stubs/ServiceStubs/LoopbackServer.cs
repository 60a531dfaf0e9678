// Part of the stand-ins for the web services the bug reporter calls (Basecamp, SparkPost, Jira): the
// loopback HTTP server that each of them runs on 127.0.0.1 in place of the service's own host.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace ServiceStubs
{
	/// <summary>
	/// Base of the loopback stand-ins: an HttpListener on http://127.0.0.1:port/ whose requests are
	/// answered one at a time, on its own thread, by Handle.
	/// </summary>
	public abstract class LoopbackServer
	{
		private HttpListener _listener;
		private Thread _thread;

		public int Port { get; private set; }
		public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

		public void Start(int port)
		{
			Port = port;
			_listener = new HttpListener();
			_listener.Prefixes.Add(BaseUrl);
			_listener.Start();
			_thread = new Thread(Serve) { IsBackground = true, Name = GetType().Name };
			_thread.Start();
		}

		public void Stop()
		{
			_listener.Close();
			_thread.Join();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return; // the listener was closed by Stop
				}
				try
				{
					Handle(context.Request, context.Response);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("{0}: {1} {2}: {3}", GetType().Name, context.Request.HttpMethod, context.Request.Url, ex);
					try { Reply(context.Response, 500, ex.Message); } catch (Exception) { }
				}
				finally
				{
					context.Response.Close();
				}
			}
		}

		protected abstract void Handle(HttpListenerRequest request, HttpListenerResponse response);

		protected static byte[] ReadBytes(HttpListenerRequest request)
		{
			using (var memory = new MemoryStream())
			{
				request.InputStream.CopyTo(memory);
				return memory.ToArray();
			}
		}

		protected static string ReadText(HttpListenerRequest request)
		{
			return Encoding.UTF8.GetString(ReadBytes(request));
		}

		/// <summary>The user name of a basic Authorization header, or null.</summary>
		protected static string BasicUser(HttpListenerRequest request)
		{
			var header = request.Headers["Authorization"];
			if (header == null || !header.StartsWith("Basic "))
			{
				return null;
			}
			var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
			return pair.Split(':')[0];
		}

		protected static void Reply(HttpListenerResponse response, int status, string text)
		{
			Send(response, status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
		}

		protected static void ReplyJson(HttpListenerResponse response, int status, object value)
		{
			Send(response, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, Formatting.Indented)));
		}

		protected static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
		{
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}
	}
}
