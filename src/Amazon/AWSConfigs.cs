using System;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.Versioning;
using ThirdParty.Json.LitJson;
using Amazon.Runtime.Internal;
using Amazon.Runtime.Internal.Util;
using Amazon.Util;
using Amazon.Util.Internal;

namespace Amazon
{
    /// <summary>
    /// Configuration options for <c>LoggingOptions</c>
    /// </summary>
    [Flags]
    public enum LoggingOptions
    {
        /// <summary>
        /// No Logging
        /// </summary>
        None,
        /// <summary>
        /// Log4Net logging https://logging.apache.org/log4net/
        /// </summary>
        Log4Net,
        /// <summary>
        /// System diagonstics logging, enabled when reponse metrics are logged though the System.Diagnostics.Trace object.
        /// </summary>
        SystemDiagnostics,
        /// <summary>
        /// Unity Debug.Log based logging
        /// </summary>
        UnityLogger
    }

    /// <summary>
    /// Configuration option for <c>ResponseLoggingOption</c>
    /// </summary>
    public enum ResponseLoggingOption
    {
        /// <summary>
        /// Never log responses.  Best choice for production code
        /// </summary>
        Never,
        /// <summary>
        /// Log responses if there is an exception
        /// </summary>
        OnError,
        /// <summary>
        /// Always log responses.
        /// </summary>
        Always
    }

    /// <summary>
    /// Configuration option for <c>LogMetricsFormatOption</c>
    /// </summary>
    public enum LogMetricsFormatOption
    {
        /// <summary>
        /// Default logging format with selected requests logged
        /// </summary>
        Standard,
        /// <summary>
        /// JSON logging format
        /// </summary>
        JSON
    }
}
