using System.Collections.Generic;
using System.Linq;
using Core.Utils;
using UnityEngine;

namespace Core.Notifications
{
    /// <summary>
    /// An in-game "new" badge: an id in a channel.
    /// </summary>
    public class Notification
    {
        public string id;
        public string channel;

        public Notification(string id, string channel)
        {
            this.id = id;
            this.channel = channel;
        }

        public string Key
        {
            get { return channel + "/" + id; }
        }
    }

    /// <summary>
    /// Keeps the pending "new" badges across runs.
    /// </summary>
    public class NotificationRefresher : MonoSingleton<NotificationRefresher>
    {
        private const string SAVE_KEY = "pending_notifications";

        private List<string> m_pending;

        protected override void Init()
        {
            m_pending = JsonUtility.FromJson<List<string>>(SaveDataManager.GetString(SAVE_KEY, "[]"));
        }

        public void SendLocalNotification(string id, string channel)
        {
            SetPending(new Notification(id, channel), true);
        }

        public bool IsPending(Notification notification)
        {
            return m_pending.Contains(notification.Key);
        }

        public void SetPending(Notification notification, bool pending)
        {
            m_pending.Remove(notification.Key);
            if (pending)
            {
                m_pending.Add(notification.Key);
            }
            SaveDataManager.SetString(SAVE_KEY, JsonUtility.ToJson(m_pending));
        }
    }

    /// <summary>
    /// Shows its badge child while one of its notifications is pending.
    /// </summary>
    public class NotificationWidget : BaseBehaviour
    {
        [SerializeField] private GameObject m_badge;

        /// <summary>
        /// With markAsSeen the badge shows this once and the notifications stop being pending.
        /// </summary>
        public void Configure(Notification[] notifications, bool markAsSeen)
        {
            NotificationRefresher refresher = MonoSingleton<NotificationRefresher>.Instance;
            m_badge.SetActive(notifications.Any(refresher.IsPending));
            if (markAsSeen)
            {
                foreach (Notification notification in notifications)
                {
                    refresher.SetPending(notification, false);
                }
            }
        }
    }
}
