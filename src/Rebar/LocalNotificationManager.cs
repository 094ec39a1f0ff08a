using System;
using System.Collections;
using System.Collections.Generic;
using DeviceNotifications;

namespace Rebar
{
	/// <summary>
	/// A note for the device to show at FireDate while the game is not running. UserInfo comes back
	/// with the note when it is received.
	/// </summary>
	public class LocalNotification
	{
		public string Title;
		public string Body;
		public string Action;
		public DateTime FireDate;
		public IDictionary UserInfo;
	}

	/// <summary>
	/// Schedules, lists and cancels the device's local notifications.
	/// </summary>
	public static class LocalNotificationManager
	{
		/// <summary>
		/// Notes the device has delivered since they were last cleared.
		/// </summary>
		public static LocalNotification[] ReceivedLocalNotifications
		{
			get
			{
				var received = new List<LocalNotification>();
				foreach (var note in NotificationService.Delivered)
				{
					received.Add(new LocalNotification { Title = note.Title, Body = note.Body, Action = note.Action, FireDate = note.FireDate, UserInfo = note.UserInfo });
				}
				return received.ToArray();
			}
		}

		public static void ScheduleLocalNotification(LocalNotification note)
		{
			NotificationService.Schedule(note.Title, note.Body, note.Action, note.FireDate, note.UserInfo);
		}

		public static void ClearLocalNotifications()
		{
			NotificationService.ClearDelivered();
		}

		public static void CancelAllLocalNotifications()
		{
			NotificationService.CancelAll();
		}
	}
}
