// The common part of the replacement servers in this folder: an HTTP server on 127.0.0.1 that
// answers from a folder of files. Port 0 picks a free port, read back from Port (and Address) before
// Start. Started by the host or a test; Stop (or Dispose) takes it down, and the game's clients then
// find it unreachable; Start brings it up again on the same port.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.Servers
{
	public abstract class ReplacementServer : IDisposable
	{
		HttpListener listener;

		protected ReplacementServer(string folder, int port)
		{
			Folder = folder;
			Port = port;
			if (Port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
		}

		/// <summary>The folder the answers come from.</summary>
		public string Folder { get; private set; }
		public int Port { get; private set; }
		/// <summary>"127.0.0.1:port", the form the engine stand-in's HostMap takes.</summary>
		public string Address { get { return "127.0.0.1:" + Port; } }

		public void Start()
		{
			listener = new HttpListener();
			listener.Prefixes.Add("http://" + Address + "/");
			listener.Start();
			HttpListener running = listener;
			new Thread(() => Serve(running)) { IsBackground = true, Name = GetType().Name }.Start();
		}

		public void Stop()
		{
			if (listener != null)
			{
				listener.Close();
				listener = null;
			}
		}

		public void Dispose()
		{
			Stop();
		}

		void Serve(HttpListener running)
		{
			while (running.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = running.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context.Request, context.Response);
				}
				catch (Exception e)
				{
					context.Response.StatusCode = 500;
					Console.Error.WriteLine(GetType().Name + ": " + e.Message);
				}
				context.Response.Close();
			}
		}

		protected abstract void Answer(HttpListenerRequest request, HttpListenerResponse response);

		/// <summary>Sends the file at the path under Folder, or 404 Not Found.</summary>
		protected void SendFile(HttpListenerResponse response, params string[] path)
		{
			string file = Path.GetFullPath(Path.Combine(Folder, Path.Combine(path)));
			if (!file.StartsWith(Path.GetFullPath(Folder), StringComparison.Ordinal) || !File.Exists(file))
			{
				response.StatusCode = 404;
				return;
			}
			Send(response, File.ReadAllBytes(file));
		}

		protected static void Send(HttpListenerResponse response, byte[] body)
		{
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}
	}
}
