// Stands in for DaveyM69's SNTP client component (DaveyM69.Components.SNTPClient), as TimeManager
// calls it: a small real SNTP (RFC 4330) client over UDP. It keeps the host names it is given but
// sends every query to ServerOverride ("host:port"), taken from the environment variable
// SNTP_SERVER and otherwise 127.0.0.1:12300, where NtpResponder (this project) answers; nothing off
// this machine is asked.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DaveyM69.Components.SNTP;

namespace DaveyM69.Components
{
	public class SNTPClient
	{
		public const string DefaultServer = "127.0.0.1:12300";

		/// <summary>Where every query goes ("host:port").</summary>
		public static string ServerOverride = Environment.GetEnvironmentVariable("SNTP_SERVER") ?? DefaultServer;

		readonly string[] servers;
		readonly object lockObject = new object();
		int serverIndex;
		int failureCount;

		/// <summary>Milliseconds to wait for an answer.</summary>
		public int Timeout { get; set; }

		public event EventHandler<QueryServerCompletedEventArgs> QueryServerCompleted;

		public SNTPClient(string[] servers)
		{
			this.servers = servers;
			Timeout = 3000;
		}

		/// <summary>
		/// Queries the current server on a background thread and raises QueryServerCompleted there.
		/// A handler that sets SkipServer moves the next query to the next server.
		/// </summary>
		public void QueryServerAsync()
		{
			Task.Run(() =>
			{
				SNTPData data = Query();
				QueryServerCompletedEventArgs args;
				lock (lockObject)
				{
					failureCount = data != null ? 0 : failureCount + 1;
					args = new QueryServerCompletedEventArgs(data, failureCount);
				}

				EventHandler<QueryServerCompletedEventArgs> handler = QueryServerCompleted;
				if (handler != null)
					handler(this, args);

				if (args.SkipServer)
				{
					lock (lockObject)
					{
						serverIndex = (serverIndex + 1) % servers.Length;
						failureCount = 0;
					}
				}
			});
		}

		/// <summary>One request and answer; null when there is no valid answer in time.</summary>
		SNTPData Query()
		{
			try
			{
				string[] hostPort = ServerOverride.Split(':');
				using (UdpClient udp = new UdpClient())
				{
					udp.Client.ReceiveTimeout = Timeout;
					udp.Connect(hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : 123);

					byte[] request = new byte[48];
					request[0] = 0x23; // LI 0, version 4, mode 3 (client)
					DateTime sent = DateTime.UtcNow;
					SNTPData.WriteTimestamp(request, 40, sent);
					udp.Send(request, request.Length);

					IPEndPoint from = null;
					byte[] answer = udp.Receive(ref from);
					DateTime received = DateTime.UtcNow;
					return SNTPData.FromAnswer(answer, request, sent, received);
				}
			}
			catch (SocketException)
			{
				return null;
			}
		}
	}
}

namespace DaveyM69.Components.SNTP
{
	public enum Stratum
	{
		Unspecified,
		Primary,
		Secondary,
		Reserved
	}

	public class SNTPData
	{
		static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>Seconds to add to this machine's clock to get the server's time.</summary>
		public double LocalClockOffset { get; private set; }
		public Stratum Stratum { get; private set; }

		/// <summary>
		/// The data of a server answer to request, or null when it is no valid answer to it.
		/// </summary>
		internal static SNTPData FromAnswer(byte[] answer, byte[] request, DateTime sent, DateTime received)
		{
			int mode = answer.Length >= 48 ? answer[0] & 0x7 : 0;
			if (mode != 4 && mode != 5)
				return null;
			for (int i = 0; i < 8; i++)
				if (answer[24 + i] != request[40 + i])
					return null;

			DateTime serverReceived = ReadTimestamp(answer, 32);
			DateTime serverSent = ReadTimestamp(answer, 40);
			int stratum = answer[1];
			return new SNTPData
			{
				LocalClockOffset = ((serverReceived - sent) + (serverSent - received)).TotalSeconds / 2,
				Stratum = stratum == 0 ? Stratum.Unspecified : stratum == 1 ? Stratum.Primary : stratum < 16 ? Stratum.Secondary : Stratum.Reserved,
			};
		}

		internal static DateTime ReadTimestamp(byte[] data, int offset)
		{
			ulong seconds = 0, fraction = 0;
			for (int i = 0; i < 4; i++)
			{
				seconds = (seconds << 8) | data[offset + i];
				fraction = (fraction << 8) | data[offset + 4 + i];
			}
			return NtpEpoch.AddTicks((long)(seconds * TimeSpan.TicksPerSecond + (fraction * TimeSpan.TicksPerSecond >> 32)));
		}

		internal static void WriteTimestamp(byte[] data, int offset, DateTime time)
		{
			long ticks = (time - NtpEpoch).Ticks;
			ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
			ulong fraction = ((ulong)(ticks % TimeSpan.TicksPerSecond) << 32) / TimeSpan.TicksPerSecond;
			for (int i = 3; i >= 0; i--)
			{
				data[offset + i] = (byte)seconds;
				data[offset + 4 + i] = (byte)fraction;
				seconds >>= 8;
				fraction >>= 8;
			}
		}
	}

	public class QueryServerCompletedEventArgs : EventArgs
	{
		public QueryServerCompletedEventArgs(SNTPData data, int failureCount)
		{
			Data = data;
			FailureCount = failureCount;
		}

		public bool Succeeded { get { return Data != null; } }
		/// <summary>The answer; null when the query failed.</summary>
		public SNTPData Data { get; private set; }
		/// <summary>Failed queries of the current server in a row, this one included.</summary>
		public int FailureCount { get; private set; }
		/// <summary>Set by a handler to send the next query to the next server.</summary>
		public bool SkipServer { get; set; }
	}
}
