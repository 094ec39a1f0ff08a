// The engine stand-in: WWW and WWWForm. A WWW starts a real HTTP (or file://) transfer at once; a
// coroutine that yields it resumes when it is done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
	public class WWW : IEnumerator
	{
		readonly Transfer m_Transfer;

		public WWW(string url)
		{
			this.url = url;
			m_Transfer = new Transfer(url, "GET", null, null);
		}

		public string url { get; }
		public bool isDone { get { return m_Transfer.IsDone; } }
		public string error { get { return m_Transfer.IsDone ? m_Transfer.Error : null; } }
		public byte[] bytes { get { return m_Transfer.IsDone && m_Transfer.Data != null ? m_Transfer.Data : new byte[0]; } }
		public string text { get { return WWWForm.DecodeText(bytes); } }

		/// <summary>The downloaded image, or null if the data is no PNG or JPEG.</summary>
		public Texture2D texture
		{
			get
			{
				Texture2D texture = new Texture2D(2, 2);
				return texture.LoadImage(bytes) ? texture : null;
			}
		}

		// A coroutine yielding this waits while it returns true.
		object IEnumerator.Current { get { return null; } }
		bool IEnumerator.MoveNext() { return !isDone; }
		void IEnumerator.Reset() { }
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>The fields, url-encoded.</summary>
		public byte[] data
		{
			get
			{
				StringBuilder body = new StringBuilder();
				foreach (KeyValuePair<string, string> entry in m_Fields)
				{
					if (body.Length > 0)
						body.Append('&');
					body.Append(Uri.EscapeDataString(entry.Key)).Append('=').Append(Uri.EscapeDataString(entry.Value));
				}
				return Encoding.UTF8.GetBytes(body.ToString());
			}
		}

		internal const string ContentType = "application/x-www-form-urlencoded";

		internal static string DecodeText(byte[] data)
		{
			if (data == null)
				return "";
			int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
			return Encoding.UTF8.GetString(data, start, data.Length - start);
		}
	}
}
