// Stands in for the studio's app server (the host Rebar.Sauron.Sauron.HostName names), two of its calls:
// - the content server: POST /content with the form fields bucketName and contentName answers
//   {"contentURL", "contentVersion", "contentCRC", "contentSize"} for the bundle file
//   <folder>/content/<bucketName>/<contentName>, or {"error"} when it has none; GET /bundles/<bucket>/<content>
//   (the contentURL) sends the bundle file itself. The version is 1; the CRC is the CRC-32 of the file.
// - the transfer (data recovery) server: GET /transfer?id=<id> answers the save data kept in
//   <folder>/transfer/<id>, or 404 Not Found when it has none.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Stubs.Servers
{
	public class StudioServer : ReplacementServer
	{
		public StudioServer(string folder, int port = 0) : base(folder, port)
		{
		}

		protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
		{
			string path = request.Url.AbsolutePath;
			if (path == "/content" && request.HttpMethod == "POST")
			{
				NameValueCollection form;
				using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				{
					form = HttpUtility.ParseQueryString(reader.ReadToEnd());
				}
				Send(response, Encoding.UTF8.GetBytes(Token(form["bucketName"] ?? "", form["contentName"] ?? "")));
			}
			else if (path.StartsWith("/bundles/", StringComparison.Ordinal))
			{
				SendFile(response, "content", Uri.UnescapeDataString(path.Substring("/bundles/".Length)));
			}
			else if (path == "/transfer")
			{
				SendFile(response, "transfer", Path.GetFileName(request.QueryString["id"] ?? ""));
			}
			else
			{
				response.StatusCode = 404;
			}
		}

		string Token(string bucket, string content)
		{
			string file = Path.GetFullPath(Path.Combine(Folder, "content", bucket, content));
			if (bucket.Length == 0 || content.Length == 0 || !file.StartsWith(Path.GetFullPath(Folder), StringComparison.Ordinal) || !File.Exists(file))
			{
				return "{\"error\": \"No content " + bucket + "/" + content + "\"}";
			}
			byte[] bundle = File.ReadAllBytes(file);
			return "{\"contentURL\": \"http://" + Address + "/bundles/" + bucket + "/" + content + "\", \"contentVersion\": 1, \"contentCRC\": "
				+ Crc32(bundle) + ", \"contentSize\": " + bundle.Length + "}";
		}

		static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			return ~crc;
		}
	}
}
