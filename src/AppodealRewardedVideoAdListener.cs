using System;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;

/// <summary>
/// Shows Appodeal's rewarded videos: the onFinished callback runs only when the video was watched
/// to its end, onFail when none could be shown or it was closed early.
/// </summary>
public class AppodealRewardedVideoAdListener : IRewardedVideoAdListener
{
    public const string APP_KEY = "YOUR_APPODEAL_APP_KEY";

    private Action onFinished;
    private Action onFail;
    private bool isFinished;

    public void Init()
    {
        Appodeal.initialize(APP_KEY, Appodeal.REWARDED_VIDEO);
        Appodeal.setRewardedVideoCallbacks(this);
    }

    public void ShowVideo(Action onFinished, Action onFail = null)
    {
        if (!Appodeal.isLoaded(Appodeal.REWARDED_VIDEO))
        {
            Debug.Log("Rewarded video is not loaded");
            if (onFail != null)
                onFail();
            return;
        }

        this.onFinished = onFinished;
        this.onFail = onFail;
        isFinished = false;
        Appodeal.show(Appodeal.REWARDED_VIDEO);
    }

    public void onRewardedVideoFinished(double amount, string name)
    {
        isFinished = true;
    }

    public void onRewardedVideoClosed(bool finished)
    {
        Complete(finished || isFinished);
    }

    public void onRewardedVideoShowFailed()
    {
        Complete(false);
    }

    /// <summary>
    /// Each shown video answers once; the callbacks are cleared before they run.
    /// </summary>
    private void Complete(bool rewarded)
    {
        Action callback = rewarded ? onFinished : onFail;
        onFinished = null;
        onFail = null;
        isFinished = false;
        if (callback != null)
            callback();
    }
}
