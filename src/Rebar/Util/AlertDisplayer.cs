using System;

using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// This is the base class for the native alert displayer, a class that is meant to be subclassed for each
	/// platform, even though it is not abstract because weird stuff happens when you have three different behaviours
	/// of absolutely the same class in full splits on disk and everything.
	/// </summary>
	public class AlertDisplayer : MonoBehaviour
	{
		#region Public API
		/// <summary>
		/// This method displays an alert with the specified title and message. It might be batched up to be shown
		/// later, or the user might be in the middle of something, so the alert may not actually appear immediately.
		/// When the alert is dismissed (because the user presses OK, a VirtualCurrency notification needs to be shown,
		/// someone else in the app decides to DismissAlert it, etc.), dismissed will be called. Even if you don't
		/// care when the alert is dissmissed, it is a good idea to override dismissed to keep a reference to the object
		/// returned by DisplayAlert and call dismissed.DismissAlert later on.
		/// </summary>
		public virtual object DisplayAlert( string message, string title, Action dismissed = null, bool showOK = true )
		{
			// The base shows nothing and returns null; platform subclasses supply the alert and
			// the handle DismissAlert takes. Without a subclass, callers get a null handle and
			// dismissed is never called.
			return null;
		}

		/// <summary>
		/// Dismisses an alert that was previously launched with DisplayAlert. This might dismiss the alert, but if the
		/// alert is being batched for later (a VirtualCurrency notification is being overlaid, we're showing other
		/// alerts right now, etc.), this method might remove it from the queue of things to be shown.
		/// </summary>
		public virtual void DismissAlert( object obj )
		{
		}
		#endregion
	}
}
