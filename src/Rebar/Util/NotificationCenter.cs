using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Rebar.Util
{
	public class Notification
	{
		public string Name { get; private set; }
		public object Sender { get; private set; }
		public Dictionary<string, object> UserInfo { get; private set; }

		public Notification( string name, object sender, Dictionary<string, object> userInfo )
		{
			Name = name;
			Sender = sender;
			UserInfo = userInfo;
		}
	}

	/// <summary>
	/// Posts named notifications to the handlers observing that name (and, when given, that sender).
	/// An observer is the handler's target object, or its declaring Type for a static handler, so
	/// RemoveObserver(this) or RemoveObserver(typeof(X)) drops every handler it added. Targets are
	/// held weakly unless AddObserver is told otherwise, and a destroyed Unity object is dropped.
	/// </summary>
	public class NotificationCenter
	{
		public delegate void NotificationHandler( Notification note );

		private class Observer
		{
			public string Name;
			public object Sender;
			public MethodInfo Method;
			public object StrongTarget;
			public WeakReference WeakTarget;
			public Type StaticType;

			public object Target
			{
				get { return WeakTarget != null ? WeakTarget.Target : StrongTarget; }
			}
		}

		private static readonly NotificationCenter defaultCenter = new NotificationCenter();

		private readonly List<Observer> observers = new List<Observer>();
		private readonly object lockObject = new object();

		public static NotificationCenter DefaultCenter
		{
			get { return defaultCenter; }
		}

		/// <summary>
		/// Adds handler for notifications called name (null: any name) posted by sender (null: any
		/// sender). Returns the observer object that RemoveObserver takes.
		/// </summary>
		public object AddObserver( NotificationHandler handler, string name, object sender = null, bool weakReference = true )
		{
			Observer observer = new Observer { Name = name, Sender = sender, Method = handler.Method };
			object target = handler.Target;
			if ( target == null )
			{
				observer.StaticType = handler.Method.DeclaringType;
			}
			else if ( weakReference )
			{
				observer.WeakTarget = new WeakReference( target );
			}
			else
			{
				observer.StrongTarget = target;
			}

			lock ( lockObject )
			{
				observers.Add( observer );
			}
			return target ?? observer.StaticType;
		}

		public void RemoveObserver( object observer, string name = null, object sender = null )
		{
			lock ( lockObject )
			{
				observers.RemoveAll( o =>
					( o.StaticType != null ? ReferenceEquals( o.StaticType, observer ) : ReferenceEquals( o.Target, observer ) )
					&& ( name == null || o.Name == name )
					&& ( sender == null || ReferenceEquals( o.Sender, sender ) ) );
			}
		}

		public void PostNotification( string name, object sender = null, Dictionary<string, object> userInfo = null )
		{
			Notification note = new Notification( name, sender, userInfo );
			List<KeyValuePair<Observer, object>> matching = new List<KeyValuePair<Observer, object>>();

			lock ( lockObject )
			{
				observers.RemoveAll( IsDead );
				foreach ( Observer o in observers )
				{
					if ( ( o.Name == null || o.Name == name ) && ( o.Sender == null || ReferenceEquals( o.Sender, sender ) ) )
					{
						matching.Add( new KeyValuePair<Observer, object>( o, o.Target ) );
					}
				}
			}

			foreach ( var pair in matching )
			{
				// A handler removed by an earlier handler of this post is not called.
				bool stillObserving;
				lock ( lockObject )
				{
					stillObserving = observers.Contains( pair.Key );
				}
				if ( !stillObserving )
				{
					continue;
				}

				try
				{
					pair.Key.Method.Invoke( pair.Value, new object[] { note } );
				}
				catch ( TargetInvocationException e )
				{
					ExceptionDispatchInfo.Capture( e.InnerException ).Throw();
				}
			}
		}

		/// <summary>
		/// Posts at once on Unity's main thread, otherwise on the main thread's next frame.
		/// </summary>
		public void PostNotificationOnMainThread( string name, object sender = null, Dictionary<string, object> userInfo = null )
		{
			if ( ThreadingUtil.Instance.IsMainThread )
			{
				PostNotification( name, sender, userInfo );
			}
			else
			{
				ThreadingUtil.Instance.RunOnUnityMainThread( () => PostNotification( name, sender, userInfo ) );
			}
		}

		private static bool IsDead( Observer o )
		{
			if ( o.StaticType != null )
			{
				return false;
			}
			object target = o.Target;
			if ( target == null )
			{
				return true;
			}
			UnityEngine.Object unityObject = target as UnityEngine.Object;
			return !ReferenceEquals( unityObject, null ) && unityObject == null;
		}
	}
}
