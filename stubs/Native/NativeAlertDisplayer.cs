// Stands in for the platform subclass of Rebar.Util.AlertDisplayer that shows the device's native
// alert (compiled into Assembly-CSharp, as a platform plug-in's script would be). An alert is written
// to the console and kept in Shown until it is dismissed; dismissing it calls its dismissed action.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util
{
	public class NativeAlertDisplayer : AlertDisplayer
	{
		class Alert
		{
			public string Text;
			public Action Dismissed;
		}

		static readonly List<Alert> shown = new List<Alert>();

		/// <summary>
		/// The alerts on screen, "title: message", oldest first.
		/// </summary>
		public static IEnumerable<string> Shown
		{
			get { return shown.ConvertAll(alert => alert.Text); }
		}

		public override object DisplayAlert(string message, string title, Action dismissed = null, bool showOK = true)
		{
			var alert = new Alert { Text = title + ": " + message, Dismissed = dismissed };
			shown.Add(alert);
			Debug.Log("Alert: " + alert.Text);
			return alert;
		}

		public override void DismissAlert(object obj)
		{
			var alert = obj as Alert;
			if (alert != null && shown.Remove(alert) && alert.Dismissed != null)
			{
				alert.Dismissed();
			}
		}
	}
}
