/*
 * Schedules Android local notifications from the player's state through the Area730 notifications
 * library. UpdateAll first clears and cancels existing notifications. It then schedules an
 * energy-full alert, a gems-available alert and a fixed series of come-back reminders. Delays
 * arrive in seconds and are turned into milliseconds before they reach the NotificationBuilder.
 * Awake stores the component in the static Instance so other code can call UpdateAll.
 */
using System;
using UnityEngine;
using Area730.Notifications;
using SelviTor.Engine;
using SelviTor.Utility;

namespace SelviTor.Client
{
    public class LocalNotifications : MonoBehaviour
    {
        /// <summary>
        /// These ids are passed to NotificationBuilder. The activation reminders don't use
        /// ID_ACTIVATION directly; their ids start at ID_ACTIVATION * 10.
        /// </summary>
        private int ID_ENERGY_FULL = 1;
        private int ID_ACTIVATION = 2;
        private int ID_GEMS_FULL = 3;

        /// <summary>
        /// Hours from now at which each come-back reminder fires, one notification per entry.
        /// </summary>
        private int[] hours = { 20, 44, 92, 164, 236 };

        public static LocalNotifications Instance;

        // Use this for initialization
        void Awake()
        {
            Instance = this;
        }
                                                         
        /// <summary>
        /// Clearing runs before scheduling, so the new schedule is not added on top of
        /// notifications left over from an earlier call.
        /// </summary>
        public void UpdateAll()
        {
            ClearNotifications();
            UpdateNotifications();
        }

        private void ClearNotifications()
        {
            ClearAndroidNotifications();
        }

        private void UpdateNotifications()
        {
            ScheduleEnergyNotification();
            ScheduleGemNotification();
            ScheduleActivationNotifications();
        }

        private void ScheduleEnergyNotification()
        {
            // SecondsToEnergyFull is read from the player each time, so the delay reflects the
            // state at the moment UpdateAll runs.
            int seconds = ClientHandler.Instance.metagame.Player.SecondsToEnergyFull;

            // A value of zero or below is taken to mean energy is already full, and no
            // notification is scheduled.
            if (seconds > 0)
            {
                // The delay is multiplied in int and then widened to the long parameter. For
                // example, 3600 seconds becomes 3,600,000 ms.
                Schedule(ID_ENERGY_FULL, "Energy full", "Your heroes are ready for battle!", seconds * 1000, 0);
            }
        }

        private void ScheduleGemNotification()
        {
            int seconds = ClientHandler.Instance.metagame.Player.SecondsToGemsFull;

            if (seconds > 0)
            {
                Schedule(ID_GEMS_FULL, "Gems available", "Your free gems are ready to be collected!", seconds * 1000, 0);
            }
        }

        private void ScheduleActivationNotifications()
        {
            // With ID_ACTIVATION = 2 the reminder ids run from 20 to 24 for the five hours, which
            // keeps them apart from ids 1 and 3.
            int id = ID_ACTIVATION * 10;
            foreach (int hour in hours)
            {
                // The largest entry, 236 hours, gives 849,600 seconds and 849,600,000 ms.
                int seconds = hour * 3600;
                Schedule(id++, "Come back!", "Your heroes are waiting!", seconds * 1000, 0);
            }
        }

        private void Schedule(int id, String title, String body, long delayMs, int badgeCount)
        { 
  			// Only id, title, body and delay are passed on to the Android scheduling call.
  			ScheduleAndroid(id, title, body, delayMs);
        }
                                                
        private void ClearAndroidNotifications()
        {
		    AndroidNotifications.clearAll ();
			AndroidNotifications.cancelAll ();
        }

        private void ScheduleAndroid(int id, string title, string body, long delayMs)
        {
			// setDelay returns the builder, so the delay is chained onto construction before
			// build() produces the notification to schedule.
			NotificationBuilder nBuilder = new NotificationBuilder(id, title, body).setDelay(delayMs);

			AndroidNotifications.scheduleNotification (nBuilder.build ());
        }
    } 
}
