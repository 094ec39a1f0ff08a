using System;
using System.IO;
using System.Net;

#pragma warning disable SYSLIB0014 // WebRequest is the API this wrapper mirrors.

namespace Rebar.Util.Net
{
	/// <summary>
	/// A plain HTTP request over HttpWebRequest. Unlike HttpWebRequest, GetResponse gives the response
	/// of an HTTP error status (4xx, 5xx) instead of throwing, so callers read its status code and
	/// body; it throws only when no response arrives.
	/// </summary>
	public class RebarWebRequest
	{
		private readonly HttpWebRequest request;

		private RebarWebRequest( string url )
		{
			request = (HttpWebRequest)WebRequest.Create( url );
		}

		public static RebarWebRequest Create( string url )
		{
			return new RebarWebRequest( url );
		}

		public string Method
		{
			get { return request.Method; }
			set { request.Method = value; }
		}

		public string UserAgent
		{
			get { return request.UserAgent; }
			set { request.UserAgent = value; }
		}

		public string Accept
		{
			get { return request.Accept; }
			set { request.Accept = value; }
		}

		public string ContentType
		{
			get { return request.ContentType; }
			set { request.ContentType = value; }
		}

		public long ContentLength
		{
			get { return request.ContentLength; }
			set { request.ContentLength = value; }
		}

		public WebHeaderCollection Headers
		{
			// Restricted headers such as User-Agent or Content-Type throw here; set them through
			// their properties.
			get { return request.Headers; }
		}

		public Stream GetRequestStream()
		{
			return request.GetRequestStream();
		}

		public RebarWebResponse GetResponse()
		{
			try
			{
				return new RebarWebResponse( (HttpWebResponse)request.GetResponse() );
			}
			catch ( WebException e )
			{
				// With no response at all (DNS failure, timeout, refused connection) e.Response is
				// null, and throw; rethrows with the original stack.
				HttpWebResponse errorResponse = e.Response as HttpWebResponse;
				if ( errorResponse == null )
				{
					throw;
				}
				return new RebarWebResponse( errorResponse );
			}
		}
	}

	/// <summary>
	/// Owns the HttpWebResponse; dispose it to free the connection, for error statuses too.
	/// </summary>
	public class RebarWebResponse : IDisposable
	{
		private readonly HttpWebResponse response;

		internal RebarWebResponse( HttpWebResponse response )
		{
			this.response = response;
		}

		public HttpStatusCode StatusCode
		{
			get { return response.StatusCode; }
		}

		public string StatusDescription
		{
			get { return response.StatusDescription; }
		}

		public WebHeaderCollection Headers
		{
			get { return response.Headers; }
		}

		public string ContentType
		{
			get { return response.ContentType; }
		}

		public long ContentLength
		{
			// -1 when the response has no Content-Length header.
			get { return response.ContentLength; }
		}

		public string GetResponseHeader( string name )
		{
			return response.GetResponseHeader( name );
		}

		public Stream GetResponseStream()
		{
			return response.GetResponseStream();
		}

		public void Close()
		{
			response.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
