// Stand-in for the parts of the AWS Mobile SDK for Unity that the game's modified copies under
// src/Amazon build on: the Unity initializer component, the web-request and response contracts, the
// async result, the Cognito result and the SDK logger (to the Unity console). No AWS service is called.
using System;
using System.Threading;
using UnityEngine;

namespace Amazon
{
	/// <summary>The SDK's start-up component; here it only keeps itself across scenes.</summary>
	public class UnityInitializer : MonoBehaviour
	{
		void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}
	}
}

namespace Amazon.Runtime
{
	public class AmazonWebServiceResponse
	{
	}
}

namespace Amazon.Runtime.Internal
{
	public interface IRequestContext
	{
	}

	public interface IWebResponseData
	{
	}

	/// <summary>A web request the SDK's clients send through.</summary>
	public interface IHttpRequest<TRequestContent>
	{
	}

	/// <summary>An async result that is complete when handed to its callback.</summary>
	public class SimpleAsyncResult : IAsyncResult
	{
		public SimpleAsyncResult(object state)
		{
			AsyncState = state;
		}

		public object AsyncState { get; private set; }
		public WaitHandle AsyncWaitHandle { get { return null; } }
		public bool CompletedSynchronously { get { return true; } }
		public bool IsCompleted { get { return true; } }
	}
}

namespace Amazon.Runtime.Internal.Util
{
	public class Logger
	{
		readonly Type type;

		Logger(Type type)
		{
			this.type = type;
		}

		public static Logger GetLogger(Type type)
		{
			return new Logger(type);
		}

		public void Error(Exception exception, string messageFormat, params object[] args)
		{
			Debug.LogError(type.Name + ": " + string.Format(messageFormat, args) + " " + exception);
		}
	}
}

namespace Amazon.CognitoIdentity
{
	public class AmazonCognitoIdentityResult<TResponse> where TResponse : Amazon.Runtime.AmazonWebServiceResponse
	{
	}
}

// Namespaces the copies only import.
namespace Amazon.Runtime.Internal.Transform { internal static class NamespaceMarker { } }
namespace Amazon.Util { internal static class NamespaceMarker { } }
namespace Amazon.Util.Internal { internal static class NamespaceMarker { } }
namespace ThirdParty.Json.LitJson { internal static class NamespaceMarker { } }
