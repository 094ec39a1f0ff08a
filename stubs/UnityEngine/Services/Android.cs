// The engine stand-in: the Android Java bridge, answering as off-device: objects are made, every
// call and field read answers null/false/0, nothing throws. The device's own static fields (e.g. the URL the
// app was opened with) are those the host sets in DeviceStatics, by field name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }

		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
		public FieldType GetStatic<FieldType>(string fieldName)
		{
			object value;
			return DeviceStatics.TryGetValue(fieldName, out value) ? (FieldType)value : default(FieldType);
		}

		public static readonly Dictionary<string, object> DeviceStatics = new Dictionary<string, object>();

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

namespace UnityEngine.SocialPlatforms
{
	// The code imports this namespace but calls nothing in it; social features go through the
	// sign-in stand-ins.
	internal static class Namespace
	{
	}
}
