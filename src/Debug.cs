using UnityEngine;

/// <summary>
/// The game's log calls. Writes through UnityEngine.Debug; an assert that fails is logged as an
/// error with its message and the game goes on.
/// </summary>
public static class Debug
{
    /// <summary>
    /// Error lines with this tag are the ones the log collector forwards to Kibana.
    /// </summary>
    public const string KIBANA_TAG = "[Kibana]";

    public static bool isDebugBuild
    {
        get { return UnityEngine.Debug.isDebugBuild; }
    }

    public static void Log(object message)
    {
        UnityEngine.Debug.Log(message);
    }

    public static void LogFormat(string format, params object[] args)
    {
        UnityEngine.Debug.LogFormat(format, args);
    }

    public static void LogError(object message)
    {
        UnityEngine.Debug.LogError(message);
    }

    public static void LogErrorFormat(string format, params object[] args)
    {
        UnityEngine.Debug.LogErrorFormat(format, args);
    }

    public static void AssertFormat(bool condition, string format, params object[] args)
    {
        UnityEngine.Debug.AssertFormat(condition, format, args);
    }

    public static void LogErrorFormatToKibana(string format, params object[] args)
    {
        UnityEngine.Debug.LogErrorFormat("{0} {1} session {2}: {3}", KIBANA_TAG,
            Garmerel.Native.Crossplatform.SharedPrefs.UniqueId,
            Main.Instance != null ? Main.Instance.sessionCount : 0,
            string.Format(format, args));
    }
}
