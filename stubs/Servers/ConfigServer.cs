// Stands in for the studio's config server and its mirror: answers GET .../catalog_{version}.json.gz
// (any path; the file name counts) with that file from its folder, as make_catalog.py writes it, or
// 404 Not Found when it has none. The host maps the catalog URL's and mirror's hosts here.
using System.IO;
using System.Net;

namespace Stubs.Servers
{
	public class ConfigServer : ReplacementServer
	{
		public ConfigServer(string folder, int port = 0) : base(folder, port)
		{
		}

		protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
		{
			SendFile(response, Path.GetFileName(request.Url.AbsolutePath));
		}
	}
}
