/*
 * Creates, reuses, shows and destroys notification UI objects under a "Notifications" transform
 * found inside ClientHandler.Instance.UI. Construction loads prefabs into a key-to-prefab map. The
 * five confirmation-style types get one key per position and type; other built-in types share one
 * key per position; any remaining assets in the folder are keyed by their own names.
 * SendNotification reuses a live notification with the same title, or instantiates a hidden one. A
 * notification tied to a screen other than the current one goes to the pending list until
 * TryGetPendingNotification hands it out; otherwise it is activated at once.
 */
using SelviTor.Engine;
using SelviTor.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SelviTor.Client
{
    public class NotificationHandler
    {

        /// <summary>
        /// Keys are a position name, a position and type joined by "_", or a custom prefab's name
        /// without the "NotificationPrefab_" prefix.
        /// </summary>
        private Dictionary<string, GameObject> notificationPrefabs;
        private RectTransform notificationParent;

        #region Collections
        private List<Notification> notifications = new List<Notification>();
        private List<Notification> pendingNotifications = new List<Notification>();
        #endregion

        private ClientHandler clientHandler { get { return ClientHandler.Instance; } }

        #region Init Methods
        /// <summary>
        /// Needs ClientHandler.Instance and its UI to exist already, with a descendant named
        /// "Notifications" that has a RectTransform.
        /// </summary>
        public NotificationHandler()
        {
            GameObject ui = clientHandler.UI;
            notificationParent = ui.transform.FindRecursiveBreadthFirst("Notifications").GetComponent<RectTransform>();

            InitPrefabs();
        }

        private GameObject GetPrefab(NotificationData data)
        {
            NotificationPosition position = data.NotificationPosition;
            NotificationType type = data.NotificationType;

            // A custom prefab is found by its Id. Otherwise a YesNo notification maps to the
            // position's name followed by "_YesNo", and a type outside the five listed maps to the
            // position's name alone, because "{0}" ignores the type.
            string key = data.HasCustomPrefab
                ? (string)data.Id
                : Str.Format(type == NotificationType.YesNo || 
                             type == NotificationType.GemConfirmation || 
                             type == NotificationType.GoldConfirmation || 
                             type == NotificationType.EnergyConfirmation || 
                             type == NotificationType.Toggle 
                    ? "{0}_{1}" 
                    : "{0}", position, type);

            // The indexer throws KeyNotFoundException when no prefab was loaded for the key.
            return notificationPrefabs[key];
        }

        private void InitPrefabs()
        {
            notificationPrefabs = new Dictionary<string, GameObject>();

            IEnumerable<NotificationPosition> positions = EnumUtil.GetValues<NotificationPosition>();
            IEnumerable<NotificationType> types = EnumUtil.GetValues<NotificationType>();

            foreach (NotificationPosition position in positions)
            {
                foreach (NotificationType type in types)
                {
                    string key = Str.Format(type == NotificationType.YesNo || 
                                            type == NotificationType.GemConfirmation || 
                                            type == NotificationType.GoldConfirmation || 
                                            type == NotificationType.EnergyConfirmation || 
                                            type == NotificationType.Toggle ? "{0}_{1}" : "{0}", position, type);

                    // Types using the "{0}" format produce the same key for a given position, so
                    // only the first of them loads that prefab.
                    if (notificationPrefabs.ContainsKey(key))
                        continue;

                    GameObject prefab = clientHandler.GetAsset<GameObject>(Str.Format("NotificationPrefab_{0}", key), "Menu/Notifications/");

                    // A missing prefab is only warned about. Any later GetPrefab call for that key
                    // will throw.
                    if (prefab == null)
                    {
                        ClientHandler.LogWarning("Couldn't find notification prefab for key '" + key + "'!");
                        continue;
                    }

                    notificationPrefabs.Add(key, prefab);
                }
            }

            // Registers every other prefab in the folder by its name. Add throws if that name,
            // once stripped, repeats an existing key.
            GameObject[] customPrefabs = clientHandler.GetAssets<GameObject>("Menu/Notifications");

            foreach (GameObject customPrefab in customPrefabs)
            {
                if (notificationPrefabs.ContainsValue(customPrefab))
                    continue;

                string customKey = customPrefab.name;
                if (customKey.StartsWith("NotificationPrefab_"))
                    customKey = customKey.Substring("NotificationPrefab_".Length);

                notificationPrefabs.Add(customKey, customPrefab);
            }
        }
        #endregion

        public Notification SendNotification(NotificationData data)
        {
            if (data == null)
                return null;

            Notification notification = null;

            // Matching on Title means a second send with the same title re-initialises the
            // existing object instead of creating another.
            if (!TryGetNotification(data.Title, out notification))
                notification = InstantiateNotification(data);

            // ScreenType.None marks a notification that is not tied to any screen.
            if (data.ScreenType != ScreenType.None && clientHandler.ScreenHandler.CurrentScreen != data.ScreenType)
                pendingNotifications.Add(notification); // defer until the screen is loaded, then activate
            else
                notification.gameObject.SetActive(true); // the we're on a non-dependent screen at the time of issuing or we want this notification to persist across screens

            // Init runs after the object is activated or queued, so it configures both new and
            // reused notifications.
            notification.Init(data);

            return notification;
        }

        /// <summary>
        /// Linear search that returns the first live notification whose Data.Title equals the
        /// title.
        /// </summary>
        public bool TryGetNotification(string title, out Notification notification)
        {
            notification = null;

            foreach (Notification n in notifications)
            {
                if (n.Data.Title == title)
                {
                    notification = n;
                    return true;
                }
            }

            return false;
        }

        private Notification InstantiateNotification(NotificationData data)
        {
            GameObject prefab = GetPrefab(data);

            // SetParent with worldPositionStays false keeps the prefab's local layout relative to
            // the notification parent. The scale is then reset to one.
            RectTransform rect = UnityEngine.Object.Instantiate<GameObject>(prefab).GetComponent<RectTransform>();
            rect.SetParent(notificationParent, false);
            rect.localScale = Vector3.one;

            Notification notification = rect.gameObject.GetOrAddComponent<Notification>();
            notifications.Add(notification);
            // New instances start hidden; SendNotification then either activates or queues them.
            notification.gameObject.SetActive(false);

            return notification;
        }

        /// <summary>
        /// Removes from the live list and from the pending list.
        /// </summary>
        public void DestroyNotification(Notification notification)
        {
            notifications.Remove(notification);
            pendingNotifications.Remove(notification);

            UnityEngine.Object.Destroy(notification.gameObject);
        }

        /// <summary>
        /// Returns the first pending notification for the screen and removes it from the pending
        /// list. Call it repeatedly to drain several notifications for one screen.
        /// </summary>
        public bool TryGetPendingNotification(ScreenType screenType, out Notification notification)
        {
            if (pendingNotifications.Count < 1)
            {
                notification = null;
                return false;
            }

            notification = pendingNotifications.FirstOrDefault(e => e.Data.ScreenType == screenType);

            if (notification != null)
            {
                pendingNotifications.Remove(notification);
                return true;
            }


            return false;
        }
    }
}
