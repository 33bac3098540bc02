/*
 * Wraps Google Play Games for sign-in, cloud save slots and achievements. Init must run first,
 * because only its sign-in answer sets isAuthenticated; until then every call acts as signed out.
 * Load and Save share one way of opening a slot and store values as UTF-8 text. Loads answer
 * through callbacks, which may run later. Save failures are only logged.
 */
using System;
using System.Text;
using Garmerel.Native.Crossplatform;
using Garmerel.Native.Crossplatform.Cloud;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

/// <summary>
/// Google Play Games: the sign-in, the player id and the debug flag kept in cloud save slots, and
/// the platform achievements. Without a signed-in player a load gives nothing (null, or -1 for the
/// debug flag), a save is skipped and an achievement fails.
/// </summary>
public static class GPGSWrapper
{
    /// <summary>
    /// Slot names join the auth prefix and the save key with an underscore.
    /// </summary>
    private const string UNIQUE_ID_SLOT = Cloud_CONST.AUTH_SAVE_PREFIX + "_" + SharedPrefs.UNIQUE_ID_SAVE_KEY;
    private const string DEBUG_SLOT = Cloud_CONST.AUTH_SAVE_PREFIX + "_" + SharedPrefs.DEBUG_SAVE_KEY;

    /// <summary>
    /// This is false until Init's sign-in callback answers, and it stays false after a failed
    /// sign-in.
    /// </summary>
    private static bool isAuthenticated;

    public static void Init(Action<bool> callback)
    {
        // Activate has to come before Authenticate, so that PlayGamesPlatform.Instance is the
        // active platform.
        PlayGamesPlatform.Activate();
        PlayGamesPlatform.Instance.Authenticate(success =>
        {
            isAuthenticated = success;
            Debug.LogFormat("GPGS sign-in: {0}", success);
            if (callback != null)
                callback(success);
        });
    }

    public static void LoadUniqueIdFromCloud(Action<string> callback)
    {
        Load(UNIQUE_ID_SLOT, callback);
    }

    public static void SaveUniqueIdToCloud(string uniqueId)
    {
        Save(UNIQUE_ID_SLOT, uniqueId);
    }

    public static void LoadDebugFromCloud(Action<int> callback)
    {
        Load(DEBUG_SLOT, value =>
        {
            int result;
            // TryParse fails on null or non-numeric text, giving -1. Stored "1" reads back as 1
            // and "0" as 0.
            callback(int.TryParse(value, out result) ? result : -1);
        });
    }

    public static void SaveDebugToCloud(bool isDebug)
    {
        // Stored as the text "1" or "0", which LoadDebugFromCloud parses back to 1 or 0.
        Save(DEBUG_SLOT, isDebug ? "1" : "0");
    }

    public static void UnlockAchievement(string id, Action onOk, Action onFail)
    {
        if (!isAuthenticated)
        {
            if (onFail != null)
                onFail();
            return;
        }

        // A progress of 100.0 unlocks the achievement outright.
        PlayGamesPlatform.Instance.ReportProgress(id, 100.0, success =>
        {
            Action callback = success ? onOk : onFail;
            if (callback != null)
                callback();
        });
    }

    private static void Load(string slot, Action<string> callback)
    {
        if (!isAuthenticated)
        {
            // When signed out, the callback runs at once, before Load returns; otherwise it runs
            // later. Callers must not pass a null callback, since it is called without a check.
            callback(null);
            return;
        }

        ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;
        // A conflict keeps the copy with the longest play time, and data may come from the cache.
        client.OpenWithAutomaticConflictResolution(slot, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (status, meta) =>
        {
            if (status != SavedGameRequestStatus.Success)
            {
                callback(null);
                return;
            }

            client.ReadBinaryData(meta, (readStatus, data) =>
            {
                // A failed read, null data or empty data all give null, the same as an empty slot.
                bool hasData = readStatus == SavedGameRequestStatus.Success && data != null && data.Length > 0;
                callback(hasData ? Encoding.UTF8.GetString(data) : null);
            });
        });
    }

    private static void Save(string slot, string value)
    {
        if (!isAuthenticated)
            return;

        ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;
        client.OpenWithAutomaticConflictResolution(slot, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (status, meta) =>
        {
            if (status != SavedGameRequestStatus.Success)
                return;

            // An empty metadata update changes only the stored bytes. The caller is never told the
            // result; only failures are logged.
            client.CommitUpdate(meta, new SavedGameMetadataUpdate.Builder().Build(), Encoding.UTF8.GetBytes(value), (commitStatus, updated) =>
            {
                if (commitStatus != SavedGameRequestStatus.Success)
                    Debug.LogErrorFormat("GPGS save of {0} failed: {1}", slot, commitStatus);
            });
        });
    }
}
