/*
 * Downloads downloadable-content asset bundles and keeps each loaded bundle so that sprites can
 * later be found by name. CheckBundle is the coroutine entry point. It waits for Unity's cache and
 * may wipe it. Then, for each link, it loads the cached copy, refuses when Wi-Fi is required but
 * missing, or pings the server before downloading through DownloadBundle. Static fields carry
 * state between these coroutines: the in-flight request, the pass result, the connection flag and
 * the last error text. A request made while CurrentDownload is still loading reports that
 * download's progress and fails instead of starting another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PFExtensions;
using pumpkin.swf;
using UnityEngine;

public static class DLCManager
{
    /// <summary>
    /// Holds the request being loaded, and is set back to null once it finishes, whether it
    /// succeeded or failed.
    /// </summary>
    public static WWW CurrentDownload;
    /// <summary>
    /// Starts each CheckBundle pass as true and is cleared by any failure, including failures
    /// inside DownloadBundle, which cannot return a value.
    /// </summary>
    private static bool _checkResult = false;
    private static bool _checkConnection = false;

    //Check dlc
    public static IEnumerator CheckBundle(string[] bundleLinkList, bool wifiOnly = true,
        Action<bool, bool> callback = null, Action<string> progress = null)
    {
        while (!Caching.ready)
        {
            Debug.Log("Caching not ready");
            yield return null;
        }
        // May clear the whole cache when no known level icon or chapter bundle is cached.
        CheckCache();
        // Another download is still running, so this pass reports its percentage with empty index
        // and total and ends with callback(false, wifiOnly).
        if (CurrentDownload != null && !CurrentDownload.isDone)
        {
            ErrorDownload = string.Format(LocaleData.instance.loadBundleProgress, string.Empty, string.Empty, 100 * CurrentDownload.progress);
            if (progress != null) progress(ErrorDownload);
            if (callback != null) callback(false, wifiOnly);
            yield break;
        }
        _checkResult = true;
        _checkConnection = false;
        for (int i = 0; i < bundleLinkList.Length; i++)
        {
            string url = Main.staticUrl + bundleLinkList[i];
            Debug.LogFormat("bundle url: {0}", url);
            // Appending the version gives a key like "…/a.bundle1", the same form DownloadBundle
            // stores, so bundles that are already loaded are skipped.
            string key = url + 1;
            if (assetBundleRefs.ContainsKey(key))
            {
                continue;
            }
            // A cached bundle is loaded without any reachability check, even when not on Wi-Fi.
            if (Caching.IsVersionCached(url, 1))
            {
                yield return DownloadBundle(url, 1, i + 1, bundleLinkList.Length, progress);
            }
            else if (wifiOnly && Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                // The cache is wiped only when the very first link is uncached and the device is
                // not on a local-area network.
                if (i == 0)
                {
                    Caching.ClearCache();
                    Debug.LogFormat("Caching.CleanCache");
                }
                ErrorDownload = LocaleData.instance.levelStartLoadMessage;
                if (progress != null) progress(ErrorDownload);
                _checkResult = false;
            }
            else
            {
                // The ping runs at most once per pass, and later uncached links reuse its result.
                if (!_checkConnection)
                {
                    yield return Ping();
                    if (!_checkConnection)
                    {
                        ErrorDownload = LocaleData.instance.levelStartNoInternet;
                        if (progress != null) progress(ErrorDownload);
                        _checkResult = false;
                    }
                }
                if (_checkConnection)
                {
                    yield return DownloadBundle(url, 1, i + 1, bundleLinkList.Length, progress);
                }
            }
            // The loop stops at the first link that failed, so later bundles are not attempted.
            if (!_checkResult)
            {
                if (callback != null) callback(false, wifiOnly);
                yield break;
            }
        }
        if (callback != null) callback(_checkResult, wifiOnly);
    }

    private static IEnumerator DownloadBundle(string url, int version, int index, int total,
        Action<string> progress = null)
    {
        string key = url + version;
        if (assetBundleRefs.ContainsKey(key))
        {
            yield break;
        }
        if (CurrentDownload != null && !CurrentDownload.isDone)
        {
            ErrorDownload = string.Format(LocaleData.instance.loadBundleProgress, string.Empty, string.Empty, 100 * CurrentDownload.progress);
            if (progress != null) progress(ErrorDownload);
            _checkResult = false;
            yield break;
        }
        CurrentDownload = WWW.LoadFromCacheOrDownload(url, version);
        // Progress is polled only when a callback is given, once per second, and reported only
        // when the whole percent changes; for example, progress 0.456 reports 45.
        if (progress != null)
        {
            int count = 0;
            while (!CurrentDownload.isDone)
            {
                int newCount = (int)(100 * CurrentDownload.progress);
                if (count != newCount)
                {
                    count = newCount;
                    progress(string.Format(LocaleData.instance.loadBundleProgress, index, total, count));
                }
                yield return new WaitForSeconds(1);
            }
        }
        // Waiting on the request itself covers the case where no progress callback was given.
        yield return CurrentDownload;
        if (string.IsNullOrEmpty(CurrentDownload.error))
        {
            // The bundle is registered with the movie-clip loader only when the root loader is a
            // BuiltinResourceLoader, but it is always stored in the dictionary.
            BuiltinResourceLoader loader = MovieClipPlayer.rootResourceLoader as BuiltinResourceLoader;
            if (loader != null)
            {
                loader.addAssetBundle(CurrentDownload.assetBundle);
            }
            assetBundleRefs.Add(key, CurrentDownload.assetBundle);
            // Level sprites are loaded from the atlas of the bundle just added.
            Main.Instance.Sprites.LoadLevelSprites(CurrentDownload.assetBundle.LoadAssetWithSubAssets<Sprite>("Sprite/Object"));
            CurrentDownload = null;
            ErrorDownload = string.Empty;
            Debug.LogFormat("DownloadBundle loaded {0}", url);
        }
        else
        {
            ErrorDownload = CurrentDownload.error;
            if (progress != null) progress(ErrorDownload);
            CurrentDownload = null;
            _checkResult = false;
            Debug.LogErrorFormat("DownloadBundle failed! {0} : {1}", url, ErrorDownload);
        }
    }

    public static string ErrorDownload = string.Empty;
    /// <summary>
    /// Keyed by url plus version. HasSprite and LoadSprite scan its values and stop at the first
    /// bundle containing the name.
    /// </summary>
    private static readonly Dictionary<string, AssetBundle> assetBundleRefs = new Dictionary<string, AssetBundle>();

    public static bool HasSprite(string name)
    {
        foreach (AssetBundle bundle in assetBundleRefs.Values)
        {
            if (bundle.Contains(name))
            {
                return true;
            }
        }
        return false;
    }

    //use it to get dlc(not item) sprite
    public static Sprite LoadSprite(string name)
    {
        // Returns the sprite from the first bundle that contains the name, or null if none does.
        foreach (var bundle in assetBundleRefs.Values)
        {
            if (bundle.Contains(name))
            {
                return bundle.LoadAsset<Sprite>(name);
            }
        }
        Debug.LogFormat("Can't find sprite in bundle! {0} ", name);
        return null;
    }

    private static IEnumerator Ping()
    {
        _checkConnection = false;
        int t = PFExtension.GetTimestamp();
        WWW www = new WWW("http://cdn.example/ping.txt");
        while (!www.isDone)
        {
            // The request is abandoned once more than 3 units of GetTimestamp have passed.
            int time = PFExtension.GetTimestamp() - t;
            if (time > 3)
            {
                www.Dispose();
                _checkConnection = false;
                yield break;
            }
            yield return null;
        }
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            string text = www.text;
            // The connection counts as working only when the response body contains "OK".
            _checkConnection = text.Contains("OK");
            // The error text is cleared only if nothing has failed yet in this pass, so an earlier
            // error message is kept.
            if (_checkResult) ErrorDownload = string.Empty;
        }
        else
        {
            _checkConnection = false;
        }
    }

    /// <summary>
    /// Stops at the first level-icon or chapter bundle found in the cache. Only if none is found is
    /// the whole cache cleared.
    /// </summary>
    private static void CheckCache()
    {
        foreach (var levelIconData in LocationData.IconDic.Values)
        {
            string url = Main.staticUrl + levelIconData.BundleLink;
            if (Caching.IsVersionCached(url, 1))
            {
                Debug.LogFormat("levelIcon {0} in cache!",levelIconData.id);
                return;
            }
        }
        foreach (var chapterData in ChapterData.ChapterDic.Values)
        {
            string url = Main.staticUrl + chapterData.BundleLink;
            if (Caching.IsVersionCached(url, 1))
            {
                Debug.LogFormat("chapter {0} in cache!", chapterData.Id);
                return;
            }
        }
        Debug.LogFormat("CleanCache");
        Caching.ClearCache();
    }
}
