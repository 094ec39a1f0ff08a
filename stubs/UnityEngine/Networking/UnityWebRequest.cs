// The engine stand-in: UnityWebRequest and its handlers (the Unity 5 "Experimental" namespace the
// code imports). Send starts a real HTTP transfer on a background thread; coroutines poll isDone.
// GetAssetBundle keeps downloaded bundles in Caching by file name and version, and checks the CRC
// (CRC-32 of the bundle file) when one is given.
using System;
using UnityEngine.Networking;

namespace UnityEngine.Experimental.Networking
{
	/// <summary>
	/// The two-argument constructor attaches a DownloadHandlerBuffer here, so downloadHandler is
	/// never null after it; Unity's constructor with url and method attaches no download handler.
	/// </summary>
	public class UnityWebRequest
	{
		Transfer m_Transfer;
		byte[] m_Body;
		string m_ContentType;
		string m_CacheKey;
		uint m_Crc;
		bool m_Aborted;

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
			downloadHandler = new DownloadHandlerBuffer();
		}

		public string url { get; set; }
		public string method { get; set; }
		DownloadHandler m_Handler;

		public DownloadHandler downloadHandler
		{
			get { return m_Handler; }
			set
			{
				m_Handler = value;
				if (value != null)
					value.m_Request = this;
			}
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			UnityWebRequest request = new UnityWebRequest(uri, "POST");
			request.m_Body = formData.data;
			request.m_ContentType = WWWForm.ContentType;
			return request;
		}

		public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
		{
			return GetAssetBundle(uri, "v" + version, crc);
		}

		public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
		{
			return GetAssetBundle(uri, "h" + hash, crc);
		}

		static UnityWebRequest GetAssetBundle(string uri, string version, uint crc)
		{
			UnityWebRequest request = new UnityWebRequest(uri, "GET");
			request.downloadHandler = new DownloadHandlerAssetBundle();
			request.m_CacheKey = Caching.Key(uri, version);
			request.m_Crc = crc;
			return request;
		}

		/// <summary>
		/// Send returns nothing here, so there is no AsyncOperation to yield, and a valid cached
		/// bundle completes the request inside this call; Unity's Send returns an AsyncOperation.
		/// </summary>
		public void Send()
		{
			if (m_CacheKey != null)
			{
				byte[] cached = Caching.Get(m_CacheKey);
				if (cached != null && (m_Crc == 0 || Caching.Crc32(cached) == m_Crc))
				{
					((DownloadHandlerAssetBundle)downloadHandler).Complete(cached, null);
					return;
				}
				if (cached != null)
					Caching.Remove(m_CacheKey);
			}
			m_Transfer = new Transfer(url, method, m_Body, m_ContentType);
		}

		internal void Poll()
		{
			if (m_Transfer == null || !m_Transfer.IsDone || downloadHandler.Done || m_Aborted)
				return;
			string error = m_Transfer.Error;
			byte[] data = m_Transfer.Data ?? new byte[0];
			if (error == null && m_CacheKey != null && m_Crc != 0 && Caching.Crc32(data) != m_Crc)
				error = "CRC Mismatch";
			if (error == null && m_CacheKey != null)
				Caching.Put(m_CacheKey, data);
			downloadHandler.Complete(data, error);
		}

		public bool isDone
		{
			get
			{
				Poll();
				return m_Aborted || downloadHandler.Done;
			}
		}

		public string error
		{
			get
			{
				if (m_Aborted)
					return "Request aborted";
				Poll();
				return downloadHandler.Done ? downloadHandler.error : null;
			}
		}

		public float downloadProgress
		{
			get
			{
				Poll();
				if (downloadHandler.Done)
					return 1f;
				return m_Transfer != null ? m_Transfer.Progress : 0f;
			}
		}

		public void Abort()
		{
			m_Aborted = true;
			if (m_Transfer != null)
				m_Transfer.Abort();
		}
	}

	public class DownloadHandler
	{
		internal UnityWebRequest m_Request;
		bool m_Done;
		byte[] m_Data;
		internal string error;

		/// <summary>Done once the whole response is in (polled through the request).</summary>
		public bool isDone
		{
			get
			{
				if (!m_Done && m_Request != null)
					m_Request.Poll();
				return m_Done;
			}
		}

		public string text { get { return isDone ? WWWForm.DecodeText(m_Data) : null; } }

		internal bool Done { get { return m_Done; } }

		internal virtual void Complete(byte[] received, string failure)
		{
			m_Data = received;
			error = failure;
			m_Done = true;
		}
	}

	public class DownloadHandlerBuffer : DownloadHandler
	{
	}

	public class DownloadHandlerAssetBundle : DownloadHandler
	{
		AssetBundle m_Bundle;

		/// <summary>The bundle read from the response, or null if it is no bundle.</summary>
		public AssetBundle assetBundle { get { return isDone ? m_Bundle : null; } }

		internal override void Complete(byte[] received, string failure)
		{
			if (failure == null)
				m_Bundle = AssetBundle.LoadFromMemory(received);
			base.Complete(received, failure);
		}
	}
}
