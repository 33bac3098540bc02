/*
 * Schedules the player's local notifications and keeps a matching record of each in the log
 * manager. Refresh rebuilds them all: for each kind it cancels the earlier record, works out an
 * absolute due time, stores it with UpdateNotification, and creates a local notification delayed
 * by that time minus now. Texts come from NotificationData.itemDic, and a kind with no entry there
 * is only cancelled. Tower and ability upgrades share one remaining-time value and get at most one
 * notification between them. A separate coroutine drops the upgrade records once fewer than a
 * minute remains.
 */
using UnityEngine;
using System.Collections.Generic;
using Log;
using PFExtensions;
using LogId = Log.Id;

public class NotificationController
{
    /// <summary>
    /// Shortest delay, in seconds, worth a notification; it matches the guard coroutine's 60-second
    /// polling interval.
    /// </summary>
    const int minTimeSec = 60;
    public readonly PlayerModel model;

    public NotificationController(PlayerModel model)
    {
        this.model = model;
    }

    private static LogManager Log { get { return Main.Instance.LogManager; } }

    /// <summary>
    /// Tower must run before Ability, because each cancels the other's local notification.
    /// </summary>
    public void Refresh()
    {
        RefreshDailyBonus();
        RefreshFortune();
        RefreshTower();
        RefreshAbility();
        // One timestamp is shared by the second-day and week schedules so both measure from the
        // same instant.
        var timestamp = PFExtension.GetTimestamp();
        RefreshSecondDay(timestamp);
        RefreshWeek(timestamp);
    }

    /// <summary>
    /// Runs forever and must be started as a Unity coroutine; it wakes every 60 seconds and does
    /// nothing while no player exists.
    /// </summary>
    public static System.Collections.IEnumerator NotificationGuard()
    {
        while (true)
        {
            if (Main.Instance.player != null)
            {
                var now = PFExtension.GetTimestamp();
                int sec = Main.Instance.player.Model.IsUpgradeProgress(now);
                // A zero or negative result is left alone; only an upgrade due within the next
                // minute has its records cancelled.
                if (0 < sec && sec <= minTimeSec)
                {
                    Log.CancelNotification((int)LogId.UpgradeAbilityNotification);
                    Log.CancelNotification((int)LogId.UpgradeTowerNotification);
                    Debug.LogFormat("Cancel Upgrade Notification {0}", sec);
                }
            }
            yield return new WaitForSeconds(60f);
        }
    }

    public void RefreshTower()
    {
        Main.Instance.LogManager.CancelNotification((int)LogId.UpgradeTowerNotification);
        // The local ability notification is cleared here so a tower upgrade never leaves both
        // scheduled.
        LocalNotification.Cancel((int)LogId.UpgradeAbilityNotification);
        var timeNow = PFExtension.GetTimestamp();
        // The result is used as seconds remaining; 60 or less schedules nothing.
        int sec = model.IsUpgradeProgress(timeNow);
        if (sec <= minTimeSec)
            return;

        if (!model.IsTowerUpgrading(timeNow))
            return;

        Debug.LogFormat("Notification Upgrade Tower {0}", sec);

        NotificationData data;
        if (NotificationData.itemDic.TryGetValue((int)Id.UpgradeTowerNotification, out data))
        {
            // The log stores the absolute due time, while the local notification receives the
            // relative delay.
            Main.Instance.LogManager.UpdateNotification((int)LogId.UpgradeTowerNotification, timeNow + sec);
            LocalNotification.Create((int)LogId.UpgradeTowerNotification, data.shortMessage, data.title, data.message, sec, false);
        }
    }

    public void RefreshAbility()
    {
        Main.Instance.LogManager.CancelNotification((int)LogId.UpgradeAbilityNotification);
        var timeNow = PFExtension.GetTimestamp();
        // When the tower is not upgrading, any local tower notification is cleared before the
        // ability one is considered.
        if (!model.IsTowerUpgrading(timeNow))
            LocalNotification.Cancel((int)LogId.UpgradeTowerNotification);
        int sec = model.IsUpgradeProgress(timeNow);
        if (sec <= minTimeSec)
            return;

        // A running tower upgrade is handled by RefreshTower, so ability scheduling stops here.
        if (model.IsTowerUpgrading(timeNow))
            return;

        Debug.LogFormat("Notification Upgrade Ability {0}", sec);

        NotificationData data;
        if (NotificationData.itemDic.TryGetValue((int)Id.UpgradeAbilityNotification, out data))
        {
            Main.Instance.LogManager.UpdateNotification((int)LogId.UpgradeAbilityNotification, timeNow + sec);
            LocalNotification.Create((int)LogId.UpgradeAbilityNotification, data.shortMessage, data.title, data.message, sec, false);
        }
    }

    public void RefreshDailyBonus()
    {
        Main.Instance.LogManager.CancelNotification((int)LogId.DailyBonus1Notification);
        Main.Instance.LogManager.CancelNotification((int)LogId.DailyBonus2Notification);

        // NextBonus is a delay in seconds; it becomes absolute only after the current timestamp is
        // added below.
        var timeshift = model.dailyBonus.NextBonus;
        Debug.LogFormat("Notification DailyBonus {0}", timeshift);

        if (timeshift <= minTimeSec) return;

        int timestamp = PFExtension.GetTimestamp();
        timeshift += timestamp;

        NotificationData data;
        if (NotificationData.itemDic.TryGetValue((int)Id.DailyBonus1Notification, out data))
        {
            // With NextBonus 3600 at time T, the absolute time T+3600 plus 14400 gives T+18000,
            // which is then passed to ShiftToNextDay.
            timeshift = PFExtension.ShiftToNextDay(timeshift + (4 * 3600));
            Main.Instance.LogManager.UpdateNotification((int)LogId.DailyBonus1Notification, timeshift);
            LocalNotification.Create((int)LogId.DailyBonus1Notification, data.shortMessage, data.title, data.message, timeshift - timestamp, false);

            // The second reminder starts from the first reminder's time plus 12 hours, so it
            // always follows the first.
            timeshift = PFExtension.ShiftToNextDay(timeshift + (12 * 3600));
            Main.Instance.LogManager.UpdateNotification((int)LogId.DailyBonus2Notification, timeshift);
            LocalNotification.Create((int)LogId.DailyBonus2Notification, data.shortMessage, data.title, data.message, timeshift - timestamp, false);
        }
    }

    public void RefreshFortune()
    {
        Main.Instance.LogManager.CancelNotification((int)LogId.FortuneNotification);

        // A stored stamp of 60 or less counts as no recorded spin, and nothing is scheduled.
        if (model.fortuneLastSpinStamp <= minTimeSec) return;

        // The last spin stamp is already absolute, so the current time is used only to turn the
        // result into a delay.
        var timeshift = model.fortuneLastSpinStamp + (8 * 3600);
        var timestamp = PFExtension.GetTimestamp();
        NotificationData data;
        if (NotificationData.itemDic.TryGetValue((int)Id.FortuneNotification, out data))
        {
            timeshift = PFExtension.ShiftToNextDay(timeshift);
            Main.Instance.LogManager.UpdateNotification((int)LogId.FortuneNotification, timeshift);
            LocalNotification.Create((int)LogId.FortuneNotification, data.shortMessage, data.title, data.message,
                timeshift - timestamp, false);
        }
    }

    void RefreshSecondDay(int timeNow)
    {
        Main.Instance.LogManager.CancelNotification((int)LogId.SecondDayNotification1);
        Main.Instance.LogManager.CancelNotification((int)LogId.SecondDayNotification2);

        // 172800 seconds is two days ahead of now.
        var timeshift = 2 * 86400;
        timeshift = PFExtension.ShiftToNextDay(timeshift + timeNow);

        NotificationData data;
        if (NotificationData.itemDic.TryGetValue((int)Id.SecondDayNotification, out data))
        {
            Main.Instance.LogManager.UpdateNotification((int)LogId.SecondDayNotification1, timeshift);
            LocalNotification.Create((int)LogId.SecondDayNotification1, data.shortMessage, data.title, data.message, timeshift - timeNow, false);
            
            // The second reminder comes two days after the first, with the same texts.
            timeshift += 2 * 86400;
            Main.Instance.LogManager.UpdateNotification((int)LogId.SecondDayNotification2, timeshift);
            LocalNotification.Create((int)LogId.SecondDayNotification2, data.shortMessage, data.title, data.message, timeshift - timeNow, false);
        }
    }

    void RefreshWeek(int timeNow)
    {
        Main.Instance.LogManager.CancelNotification((int)LogId.WeekNotification);

        // 604800 seconds is seven days ahead of now.
        var timeshift = 7 * 86400;
        Debug.LogFormat("Notification Week {0}", timeshift);
        timeshift = PFExtension.ShiftToNextDay(timeshift + timeNow);
        NotificationData data;
        if (NotificationData.itemDic.TryGetValue((int)Id.WeekNotification, out data))
        {
            Main.Instance.LogManager.UpdateNotification((int)LogId.WeekNotification, timeshift);
            LocalNotification.Create((int)LogId.WeekNotification, data.shortMessage, data.title, data.message, timeshift - timeNow, false);
        }
    }
}
