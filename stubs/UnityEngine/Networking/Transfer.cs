// The engine stand-in: one HTTP (or file://) transfer on a background thread, polled by WWW and
// UnityWebRequest from coroutines. The URL's host goes through HostMap.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	internal sealed class Transfer
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		long m_Received, m_Expected = -1;

		public volatile bool IsDone;
		public string Error;
		public byte[] Data;

		public float Progress
		{
			get
			{
				if (IsDone)
					return 1f;
				long expected = Interlocked.Read(ref m_Expected);
				return expected > 0 ? Mathf.Clamp01((float)Interlocked.Read(ref m_Received) / expected) : 0f;
			}
		}

		public Transfer(string url, string method, byte[] body, string contentType)
		{
			Task.Run(() => Run(url, method, body, contentType));
		}

		public void Abort()
		{
			m_Cancel.Cancel();
		}

		void Run(string url, string method, byte[] body, string contentType)
		{
			try
			{
				if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = url.Substring("file://".Length);
					while (path.StartsWith("//"))
						path = path.Substring(1);
					Data = File.ReadAllBytes(Uri.UnescapeDataString(path));
					return;
				}
				using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), HostMap.Rewrite(url)))
				{
					if (body != null)
					{
						request.Content = new ByteArrayContent(body);
						if (contentType != null)
							request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
					}
					using (HttpResponseMessage response = s_Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token).GetAwaiter().GetResult())
					{
						Interlocked.Exchange(ref m_Expected, response.Content.Headers.ContentLength ?? -1);
						MemoryStream buffer = new MemoryStream();
						using (Stream stream = response.Content.ReadAsStreamAsync(m_Cancel.Token).GetAwaiter().GetResult())
						{
							byte[] chunk = new byte[16384];
							int read;
							while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
							{
								buffer.Write(chunk, 0, read);
								Interlocked.Add(ref m_Received, read);
							}
						}
						Data = buffer.ToArray();
						if (!response.IsSuccessStatusCode)
							Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (OperationCanceledException)
			{
				Error = m_Cancel.IsCancellationRequested ? "Request aborted" : "Request timeout";
			}
			catch (Exception e)
			{
				Error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			finally
			{
				IsDone = true;
			}
		}
	}
}
