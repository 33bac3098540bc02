/*
 * Wires a panel's two buttons each time Load is called. The close button reschedules a local
 * reminder notification and then runs the caller's cancel callback. The market button opens the
 * store page and quits the app.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UI
{
    using PFExtensions;

    public class DownloadAlert : BasePanel
    {
        [SerializeField] private Button closeBtn;
        [SerializeField] private Button marketBtn;

        public void Load(System.Action OnCancel)
        {
            // Existing listeners are cleared first so repeated Load calls never stack handlers;
            // each handler also removes itself, so a button acts once until Load runs again.
            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(delegate
            {
                closeBtn.onClick.RemoveAllListeners();
                RefreshNotificationStore();
                OnCancel();
            });

            marketBtn.onClick.RemoveAllListeners();
			marketBtn.onClick.AddListener(delegate
			{
				marketBtn.onClick.RemoveAllListeners();
				Application.OpenURL ("market://details?id=com.garmerel.holytd");
				Application.Quit();
			});
        }

        private void RefreshNotificationStore()
        {
            int id = 3;
            int time = 24 * 60 * 60; // 24 часа после показа
            Debug.LogFormat("Notification Store {0}", time);
            int timestamp = PFExtension.GetTimestamp();
            time = PFExtension.ShiftToNextDay(time + timestamp);
            NotificationData notificationData;
            if(NotificationData.itemDic.TryGetValue(id, out notificationData))
            {
                Main.Instance.LogManager.UpdateNotification(7, time);
                // The notification API gets a delay relative to now (time - timestamp), while the
                // log manager gets the absolute time.
                LocalNotification.Create(7, notificationData.shortMessage, notificationData.title, notificationData.message, time - timestamp, true);
            }
        }
    }
}
