using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Amazon.Runtime.Internal.Transform;
using Amazon.Runtime.Internal.Util;
using Rebar.Util.Net;
using Rebar.Util;
using UnityEngine;

namespace Amazon.Runtime.Internal
{
    /// <summary>
    /// The UnityWebRequest implementation of IHttpRequest.
    /// </summary>
	public sealed class UnityWebRequest : IDisposable, IHttpRequest<string>
	{
		#region Constructors

		/// <summary>
		/// Constructs an instance of UnityWebRequest.
		/// </summary>
		/// <param name="requestUri">System.Uri used to create the real request</param>
		public UnityWebRequest(Uri requestUri)
		{
			RequestUri = requestUri;
			Headers = new Dictionary<string, string>();
		}

		#endregion

		#region Properties

		/// The actual System.Uri that was constructed for this request.
        public Uri RequestUri { get; private set; }

        /// The bytes of the request body.
        public byte[] RequestContent { get; private set; }

        /// The Dictionary of headers that will be in the constructed HTTP request.
        public Dictionary<string, string> Headers { get; private set; }

        /// The response for this request.
        public UnityWebResponseData Response { get; internal set; }

        /// An exception from any synchronous or asynchronous invocation.
        public Exception Exception { get; internal set; }

        /// Gets and sets of the Method property.
        public string Method { get; set; }

		/// <summary>
		/// Configure the request based on the parameters specified in the IRequestContext
		/// </summary>
		/// <param name="requestContext">Request context has access to ClientConfig and
		/// the original user request.</param>
		public void ConfigureRequest(IRequestContext requestContext)
		{
			// We don't set anything special at this point because
			// we know nothing about the request body or headers.
		}

		public void SetRequestHeaders(IDictionary<string, string> headers)
		{
            // Iron out the request headers
			foreach(var header in headers)
			{
				// Dictionary.Add throws on a duplicate key, including a key left over from an
				// earlier call. Keys are compared case-sensitively, so "Content-Type" and
				// "content-type" can both be stored.
				Headers.Add(header.Key, header.Value);
			}
		}

        /// <summary>
        /// Returns the body of the request as a string.
        /// We return empty string since we are already carrying the content
        /// in a byte array within this custom IWebRequest implementation.
        /// </summary>
		public string GetRequestContent()
		{
			return string.Empty;
		}

        /// <summary>
        /// Gets the response.
        /// </summary>
        public IWebResponseData GetResponse()
        {
            var request = RebarWebRequest.Create(RequestUri.AbsoluteUri);
            // The verb follows the body, not the Method property. A null body sends GET, and any
            // array, even an empty one, sends POST.
            request.Method = RequestContent == null ? "GET" : "POST";
            string contentType = "application/octet-stream";
            var contentLength = RequestContent == null ? 0 : RequestContent.Length;

            if (Headers != null)
            {
                foreach (var keyValuePair in Headers)
                {
                    // Header names are matched case-insensitively here. If two stored keys differ
                    // only in case, the one enumerated last wins.
                    switch (keyValuePair.Key.ToLowerInvariant())
                    {
                        case "content-type":
                            {
                                contentType = keyValuePair.Value;
                                break;
                            }
                        case "user-agent":
                            {
                                request.UserAgent = keyValuePair.Value;
                                break;
                            }
                        case "content-length":
                            {
                                // If the value cannot be parsed, TryParse sets contentLength to 0,
                                // replacing the body length computed above.
                                int.TryParse(keyValuePair.Value, out contentLength);
                                break;
                            }
                        case "accept":
                            {
                                request.Accept = keyValuePair.Value;
                                break;
                            }
                        case "host": // You are not allowed to set this in Unity
                            {
                                break;
                            }
                        default:
                            {
                                try
                                {
                                    // A header the request refuses is logged and dropped, and
                                    // sending goes on without it.
                                    request.Headers.Set(keyValuePair.Key, keyValuePair.Value);
                                }
                                catch (Exception ex)
                                {
                                    Debug.LogException(ex);
                                    Debug.Log("Error setting " + keyValuePair.Key);
                                }
                                break;
                            }
                    }
                }
            }

            // An empty array sends a POST with no Content-Length, Content-Type or body written.
            if (RequestContent != null && RequestContent.Length > 0)
            {
                request.ContentLength = contentLength;
                request.ContentType = contentType;
                using (var output = request.GetRequestStream())
                {
                    output.Write(RequestContent, 0, RequestContent.Length);
                    output.Close();
                }
            }

			// If GetResponse throws, the error is logged and rethrown, so the caller sees the
			// real cause and Response is not assigned.
			RebarWebResponse response = null;
            try
            {
                response = request.GetResponse();
            }
            catch (Exception ex)
            {
                Debug.LogError("Error getting response: " + ex);
                throw;
            }

            this.Response = new UnityWebResponseData(response);
            // Check that the HTTP Status code from the response is doesn't result
            // in an error
            var statusCode = Response.StatusCode;
            // Only the status class is compared: 204 / 100 = 2 matches 200 / 100 = 2, so it counts
            // as a success, while 304 gives 3 and does not.
            var successful = (((int)statusCode) / 100) == (((int)HttpStatusCode.OK) / 100);
            if (!successful)
            {
                Debug.LogError("Unsuccessful result. Creating UnityHttpErrorResponseException because status code was " + statusCode + " (" + (int)statusCode + ")");
                // The exception is stored, not thrown, so the response is still returned.
                // EndGetResponse is what throws it.
                Exception = new UnityHttpErrorResponseException(this);
            }

            return this.Response;
        }

        /// <summary>
        /// Reads the request content stream into the request body.
        /// </summary>
        /// <param name="requestContent">The string value of the post content.</param>
        /// <param name="contentStream">The request content stream.</param>
        /// <param name="contentHeaders">The request content headers.</param>
        /// <param name="requestContext">The request context.</param>
        public void WriteToRequestBody(string requestContent, Stream contentStream, IDictionary<string, string> contentHeaders, IRequestContext requestContext)
		{
			const int BUFFER_SIZE = 8192;
            var requestBody = new byte[BUFFER_SIZE];
            using (var ms = new MemoryStream())
            {
                int count;
                while ((count = contentStream.Read(requestBody, 0, requestBody.Length)) > 0)
                {
                    ms.Write(requestBody, 0, count);
                }
                // The whole stream is read from its current position into memory. The stream is
                // neither rewound nor disposed here.
                RequestContent = ms.ToArray();
            }
        }

        /// <summary>
        /// Set request body directly by passing in a byte array
        /// </summary>
        /// <param name="requestContent">The string value of the post content.
        /// It's <c>null</c> for non-POST request</param>
        /// <param name="content">Request body</param>
        /// <param name="contentHeaders">Content headers</param>
        public void WriteToRequestBody(string requestContent, byte[] content, IDictionary<string, string> contentHeaders)
	    {
	        // The array reference is kept, so later changes the caller makes to it show up in the
	        // sent body.
	        RequestContent = content;
	    }

		/// <summary>
		/// Aborts an asynchronous request if possible.
		/// </summary>
        public void Abort()
        {
            // no-op
        }

		/// <summary>
		/// Starts an asynchronous write operation. We always
		/// return empty string because the actual content is
		/// stored in a byte array.
		/// </summary>
		public IAsyncResult BeginGetRequestContent(AsyncCallback callback, object state)
		{
			var result = new SimpleAsyncResult(state);
			// The callback runs synchronously, before the result is returned. A null callback
			// throws here.
			callback(result);
			return result;
		}

		/// <summary>
		/// Ends an asynchronous operation.  We simply return
		/// an empty string since the request content is actually
		/// stored in a byte array.
		/// </summary>
		public string EndGetRequestContent(IAsyncResult asyncResult)
		{
			return string.Empty;
		}

		/// <summary>
		/// Initializes an asynchronous read of the response body.
		/// </summary>
		public IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
		{
            SimpleAsyncResult asyncResult = new SimpleAsyncResult(state);
            // The blocking fetch runs off the calling thread. Status errors end up in Exception
            // for EndGetResponse to throw.
            ThreadingUtil.Instance.RunOnBackgroundThread(() =>
            {
                try
                {
                    GetResponse();
                }
                catch (Exception ex)
                {
                    Exception = ex;
                }
                try
                {
                    // Exceptions from the callback are logged so they do not escape the background
                    // thread.
                    callback(asyncResult);
                }
                catch (Exception ex)
                {
                    Util.Logger.GetLogger(this.GetType()).Error(ex, "An exception was thrown from the callback method executed fromUnityMainThreadDispatcher.InvokeRequest method.");
                }
            }, 0f
            ); // Execute after 0 delay
            return asyncResult;
		}

		/// <summary>
		/// Returns an asynchronous response or throws an exception
		/// </summary>
		public IWebResponseData EndGetResponse(IAsyncResult asyncResult)
		{
			// A stored error takes precedence over any Response that was set.
			if (Exception != null)
				throw Exception;

		    return Response;
		}

		/// <summary>
		/// Dispose of unmanaged resources
		/// </summary>
		public void Dispose()
		{
		}
   
        #endregion

    }
}
