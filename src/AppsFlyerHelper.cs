using System.Collections.Generic;

/// <summary>
/// Install attribution through AppsFlyer: the app launch and the levels the player reaches.
/// </summary>
public static class AppsFlyerHelper
{
    public static void Initialize()
    {
        AppsFlyer.setAppsFlyerKey(AppsFlyer_CONST.APPSFLYER_DEV_KEY);
        AppsFlyer.setAppID(AppsFlyer_CONST.ANDROID_APP_ID);
        AppsFlyer.trackAppLaunch();
    }

    public static void SendLevelAchieved(string level)
    {
        AppsFlyer.trackRichEvent(AFInAppEvents.LEVEL_ACHIEVED, new Dictionary<string, string>
        {
            { AFInAppEvents.LEVEL, level }
        });
    }
}
