/*
 * Static wrapper that calls local notification methods on an Android Java class through Unity's
 * AndroidJavaClass. Init must run before any other call, because every other method uses the class
 * handle it creates. Init also cancels all pending notifications. The integer constants are the
 * notification ids passed to Create, Cancel and CancelSent.
 */
using UnityEngine;

public class LocalNotification
{
    public const int FINISH_UPGRADE_TOWER_ID = 1;
    public const int DAILY_BONUS_4_ID = 2;
    public const int DAILY_BONUS_12_ID = 3;
    public const int AFK_2_DAY_ID = 4;
    public const int AFK_4_DAY_ID = 5;
    public const int FINISH_UPGRADE_ABILITY_ID = 6;
    public const int UPDATE_AVAILABLE_ID = 7;
    public const int AFK_WEEK_ID = 8;
    public const int FORTUNE = 9;  

    /// <summary>
    /// Number of seconds in one day.
    /// </summary>
    public const int SecondsInDay = 86400;
    private static AndroidJavaClass notificationSDK;

    public static void Init()
    {
        if (notificationSDK == null)
        {
            // The handle is created once and reused on later Init calls.
            notificationSDK = new AndroidJavaClass("unity.pfplugins.com.notification.LocalDelegate");
        }
        CancelAll();
        CleanIconBudge();
    }

    public static void Create(int id, string notifyBar, string title, string description, int interval, bool isStore = false)
    {
        Debug.LogFormat("Notification id {0} text {1} time {2} store {3}", id, description, interval, isStore);
        notificationSDK.CallStatic("LocalNotify", id, notifyBar, title, description, interval, isStore);
    }

    public static void Cancel(int notificationId)
    {
        notificationSDK.CallStatic("Cancel", notificationId);
    }

    public static void CancelAll()
    {
        notificationSDK.CallStatic("CancelAll");
    }

    public static void CancelSent(int notificationId)
    {
        notificationSDK.CallStatic("CancelSent", notificationId);
    }

    public static void CleanIconBudge()
    {
    }

    /// <summary>
    /// Returns the integer the Java side gives for the notification that launched the app.
    /// </summary>
    public static int GetLaunchNotification()
    {
        return notificationSDK.CallStatic<int>("GetLaunchNotification");
    }

    public static void TestInstall(string referrer)
    {
        notificationSDK.CallStatic("TestInstall", referrer);
    }
}
