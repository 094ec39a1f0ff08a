using System;
using System.Net;
using Rebar.Util.Net;

namespace Amazon.Runtime.Internal
{
    /// <summary>
    /// The response data of a UnityWebRequest, read from the studio's RebarWebResponse. A request
    /// that got no response at all reads as a service-unavailable status.
    /// </summary>
    public sealed class UnityWebResponseData : IWebResponseData
    {
        public UnityWebResponseData(RebarWebResponse response)
        {
            StatusCode = response != null ? response.StatusCode : HttpStatusCode.ServiceUnavailable;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }

    /// <summary>
    /// Thrown for a UnityWebRequest whose response status was not a success.
    /// </summary>
    public sealed class UnityHttpErrorResponseException : Exception
    {
        public UnityHttpErrorResponseException(UnityWebRequest request)
            : base("The request to " + request.RequestUri + " failed with status " + request.Response.StatusCode + ".")
        {
            Request = request;
        }

        public UnityWebRequest Request { get; private set; }
    }
}
