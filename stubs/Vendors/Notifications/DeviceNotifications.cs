// Stand-in for the operating system's local-notification service (the native plug-in behind the game's
// LocalNotificationManager). It records what is scheduled, keeps what has been delivered, and clears or
// cancels on request; nothing is shown to anyone.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DeviceNotifications
{
	public class ScheduledNotification
	{
		public int Id;
		public string Title;
		public string Body;
		public string Action;
		public DateTime FireDate;
		public IDictionary UserInfo;
	}

	public static class NotificationService
	{
		static int nextId = 1;

		public static readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();
		public static readonly List<ScheduledNotification> Delivered = new List<ScheduledNotification>();

		public static int Schedule(string title, string body, string action, DateTime fireDate, IDictionary userInfo)
		{
			var note = new ScheduledNotification { Id = nextId++, Title = title, Body = body, Action = action, FireDate = fireDate, UserInfo = userInfo };
			Scheduled.Add(note);
			return note.Id;
		}

		public static void CancelAll()
		{
			Scheduled.Clear();
		}

		public static void ClearDelivered()
		{
			Delivered.Clear();
		}
	}
}
