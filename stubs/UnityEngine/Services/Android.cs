// The engine stand-in: the Android Java bridge, answering as off-device: objects are made, every
// call and field read answers null/false/0, nothing throws. A Java class that a plug-in's stand-in
// provides (a class of the same full name, made with the arguments as one object[]) is made with
// the Java object.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			if (GetType() != typeof(AndroidJavaObject) || string.IsNullOrEmpty(className)) return;
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type javaClass = assembly.GetType(className);
				if (javaClass != null)
				{
					Activator.CreateInstance(javaClass, new object[] { args });
					return;
				}
			}
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
		public FieldType GetStatic<FieldType>(string fieldName) { return default(FieldType); }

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
