// Stand-in for the UTNotifications local-notification plugin (UTNotifications.Manager): keeps the
// scheduled notifications and writes each call to the log. Nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
    public class Manager
    {
        // A notification waiting to be shown (stand-in only, for inspection).
        public class ScheduledNotification
        {
            public int id;
            public DateTime triggerTimeUtc;
        }

        private static readonly Manager instance = new Manager();

        private readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
        private int nextId;
        private bool incrementalIds;

        public static Manager Instance
        {
            get { return instance; }
        }

        public IList<ScheduledNotification> Scheduled
        {
            get { return scheduled.AsReadOnly(); }
        }

        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            nextId = startId;
            incrementalIds = incrementalId;
            Debug.Log("[UTNotifications stand-in] initialized");
            return true;
        }

        public void CancelAllNotifications()
        {
            scheduled.Clear();
            Debug.Log("[UTNotifications stand-in] all notifications cancelled");
        }

        // Without an id: the start id, or the next one when Initialize asked for incremental ids.
        public void ScheduleNotification(int triggerInSeconds, string title, string text)
        {
            ScheduleNotification(triggerInSeconds, title, text, incrementalIds ? nextId++ : nextId);
        }

        // A notification with the id of a scheduled one replaces it.
        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id)
        {
            scheduled.RemoveAll(n => n.id == id);
            scheduled.Add(new ScheduledNotification
            {
                id = id,
                triggerTimeUtc = DateTime.UtcNow.AddSeconds(triggerInSeconds)
            });
            Debug.Log("[UTNotifications stand-in] #" + id + " in " + triggerInSeconds + " s: " + title + " / " + text);
        }
    }
}
