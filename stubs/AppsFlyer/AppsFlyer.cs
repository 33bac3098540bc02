// Stand-in for the AppsFlyer attribution SDK: no attribution service; the events are written to
// the console.
using System;
using System.Collections.Generic;
using System.Linq;

public static class AFInAppEvents
{
    public const string LEVEL_ACHIEVED = "af_level_achieved";
    public const string LEVEL = "af_level";
}

public static class AppsFlyer
{
    private static string appId;

    public static void setAppsFlyerKey(string key) { }

    public static void setAppID(string id)
    {
        appId = id;
    }

    public static void trackAppLaunch()
    {
        Console.WriteLine("AppsFlyer: launch of {0}", appId);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Console.WriteLine("AppsFlyer: {0} {1}", eventName, string.Join(", ", eventValues.Select(pair => pair.Key + "=" + pair.Value)));
    }
}
