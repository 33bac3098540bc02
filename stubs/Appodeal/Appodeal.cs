// Stand-in for the Appodeal ads SDK: no ad network. No rewarded video is ever loaded or shown,
// unless a test's own call sets Appodeal.StandInVideoWatched; then a shown video is watched to its end.
namespace AppodealAds.Unity.Common
{
    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoShowFailed();
        void onRewardedVideoFinished(double amount, string name);
        void onRewardedVideoClosed(bool finished);
    }
}

namespace AppodealAds.Unity.Api
{
    using AppodealAds.Unity.Common;

    public static class Appodeal
    {
        public const int REWARDED_VIDEO = 128;

        public static bool StandInVideoWatched;

        private static IRewardedVideoAdListener listener;

        public static void initialize(string appKey, int adTypes) { }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener rewardedVideoListener)
        {
            listener = rewardedVideoListener;
        }

        public static bool isLoaded(int adTypes)
        {
            return StandInVideoWatched;
        }

        public static bool show(int adTypes)
        {
            if (listener == null)
                return false;
            if (!StandInVideoWatched)
            {
                listener.onRewardedVideoShowFailed();
                return false;
            }
            listener.onRewardedVideoFinished(1, "reward");
            listener.onRewardedVideoClosed(true);
            return true;
        }
    }
}
