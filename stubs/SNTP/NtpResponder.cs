// A small replacement NTP server for this machine: answers SNTP requests on a loopback UDP port
// (12300 unless told otherwise) with this machine's clock moved by OffsetSeconds. Started by the
// host, a test or .ci/run; the SNTP client stand-in sends its queries here (see SNTPClient).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DaveyM69.Components.SNTP;

namespace Stubs.Ntp
{
	public class NtpResponder : IDisposable
	{
		public const int DefaultPort = 12300;

		UdpClient udp;
		Thread thread;
		int requestCount;

		public NtpResponder(int port = DefaultPort)
		{
			Port = port;
			StratumNumber = 1;
		}

		public int Port { get; private set; }
		/// <summary>Seconds added to this machine's clock in the answers.</summary>
		public double OffsetSeconds { get; set; }
		/// <summary>The stratum answered (1 primary, 2-15 secondary).</summary>
		public byte StratumNumber { get; set; }
		public int RequestCount { get { return requestCount; } }

		public void Start()
		{
			if (udp != null)
				return;
			udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
			Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
			UdpClient socket = udp;
			thread = new Thread(() => Serve(socket)) { IsBackground = true, Name = "NtpResponder" };
			thread.Start();
		}

		public void Stop()
		{
			UdpClient socket = udp;
			udp = null;
			if (socket != null)
				socket.Close();
			if (thread != null)
				thread.Join(1000);
			thread = null;
		}

		public void Dispose()
		{
			Stop();
		}

		void Serve(UdpClient socket)
		{
			for (;;)
			{
				IPEndPoint client = null;
				byte[] request;
				try
				{
					request = socket.Receive(ref client);
				}
				catch (SocketException)
				{
					if (udp != socket) return;
					continue;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				DateTime receivedAt = DateTime.UtcNow.AddSeconds(OffsetSeconds);
				if (request.Length < 48 || (request[0] & 0x7) != 3)
					continue;

				Interlocked.Increment(ref requestCount);
				byte[] answer = new byte[48];
				answer[0] = (byte)((request[0] & 0x38) | 4); // LI 0, the client's version, mode 4 (server)
				answer[1] = StratumNumber;
				answer[2] = request[2];
				answer[3] = 0xEC; // precision about 2^-20 s
				answer[12] = (byte)'L'; answer[13] = (byte)'O'; answer[14] = (byte)'C'; answer[15] = (byte)'L';
				Array.Copy(request, 40, answer, 24, 8); // originate = the client's transmit time
				SNTPData.WriteTimestamp(answer, 16, receivedAt);
				SNTPData.WriteTimestamp(answer, 32, receivedAt);
				SNTPData.WriteTimestamp(answer, 40, DateTime.UtcNow.AddSeconds(OffsetSeconds));
				try
				{
					socket.Send(answer, answer.Length, client);
				}
				catch (SocketException)
				{
				}
				catch (ObjectDisposedException)
				{
					return;
				}
			}
		}
	}
}
