/*
 * Shows the rewarded-ad offer for speeding up a tower upgrade. Load fills the texts, wires the
 * buttons and starts two countdowns that tick once a second: one for the upgrade's remaining time
 * and one for the ad-count reset window. Either countdown hides the opened panel when it reaches
 * zero. The ad button checks connectivity and then plays a video. OnAdsFinished then records the
 * view and opens either this panel again or CompleteUnlockTowerAlert, depending on how many views
 * have been used.
 */
using PFExtensions;
using Garmerel.Native.Crossplatform;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UI
{
    public class AdsRewardAlert : BasePanel
    {
        public void Load(TowerTypeData data, UpdateGUIManager manager, UpdateGUIItem item)
        {
            this.item = item;
            this.data = data;
            updateGuiManager = manager;

            // Listeners are cleared before being added, so reloading the same instance leaves one
            // handler per button instead of stacking them.
            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(() =>
            {
                manager.TryHideOpenedPanel();
                SoundView.Instance.ButtonClick();
            });

            // Existing coroutines are stopped first, so a reload does not run two copies of each
            // countdown against the same texts.
            StopAllCoroutines();
            StartCoroutine(SetLeftedTimeCrtn());
            StartCoroutine(SetAdsLeftedTimeCrtn());
            var cutTimeInt = Main.Instance.player.Model.gradeDict[data.rootTypeId].adsCut;
            var cutTimeUTC = cutTimeInt.GetUtcDateTime();
            var cutTimeOffset = cutTimeUTC.Subtract(PFExtension.UNIX_EPOCH);
            // Days*24 + Hours folds whole days into the hour field, so a cut of 1 day 2 h 3 min 4
            // s is shown as 26, 3, 4.
            var cutTimeStr = string.Format(LocaleData.instance.commonHourMinSecFormat, 
                cutTimeOffset.Days * 24 + cutTimeOffset.Hours, cutTimeOffset.Minutes, cutTimeOffset.Seconds);
            cutTime.text = string.Format("{0}<color=#FFD659FF> {1}</color>", LocaleData.instance.adsRewardPanelTimeCut, cutTimeStr);
            // The window reset runs before the remaining count is built, so the count and the
            // button below show the same window.
            Main.Instance.player.TryResetUpgardeSceneAdsShowInfo();
            // Views left is the max minus the views used: with a max of 3 and one view used, this
            // shows 2 of 3.
            charMessage1.text = string.Format(LocaleData.instance.adsRewardPanelShowLeft,
                PlayerModel.COMPLETE_UPGRADE_TOWER_MAX_ADS_COUNT - Main.Instance.player.Model.adsShowInfo.showCount, PlayerModel.COMPLETE_UPGRADE_TOWER_MAX_ADS_COUNT);

            // The button counts the next view rather than the used ones, so with one view used it
            // reads 2/3.
            adsBtnText.text = string.Format("{0}<color=#FFD659FF> {1}</color>/{2}", LocaleData.instance.completeUnlockTowerAdsBtn,
                Main.Instance.player.Model.adsShowInfo.showCount + 1, PlayerModel.COMPLETE_UPGRADE_TOWER_MAX_ADS_COUNT);
            adsBtn.onClick.RemoveAllListeners();
            adsBtn.onClick.AddListener(() =>
            {
                DeviceInfo.CheckInternet(OnInternetSuccess, OnInternetFail);
            });
        }

        private void OnInternetSuccess()
        {
            manager.TryHideOpenedPanel();
            Main.Instance.appodealRewardedVideoAdListener.ShowVideo(OnAdsFinished, null);
        }

        /// <summary>
        /// Returns at once when an AlertPanel already exists, so repeated failures do not open a
        /// second alert from here. The first callback re-runs the check: on success it hides the
        /// opened panel and shows the video, and on failure it comes back here. The second callback
        /// only hides the opened panel.
        /// </summary>
        private void OnInternetFail()
        {
            AlertPanel alert = FindObjectOfType<AlertPanel>();
            if (alert != null)
            {
                return;
            }

            manager.ShowInternetAlert(false, () =>
            {
                DeviceInfo.CheckInternet(() =>
                {
                    manager.TryHideOpenedPanel();
                    OnInternetSuccess();
                }, OnInternetFail);
            }, () =>
            {
                manager.TryHideOpenedPanel();
            }, null);
        }

        /// <summary>
        /// Records the finished view and then picks the next panel. Once the count reaches the max
        /// (3 of 3, for example), the full-completion offer opens with the upgrade's current
        /// remaining time. Otherwise this panel opens again and Load rebuilds the counts.
        /// </summary>
        public void OnAdsFinished()
        {
            Main.Instance.player.OnUpgardeSceneAdsFinished(data);

            if (Main.Instance.player.Model.adsShowInfo.showCount >= PlayerModel.COMPLETE_UPGRADE_TOWER_MAX_ADS_COUNT)
            {
                manager.OpenPanel<CompleteUnlockTowerAlert>("GUI/CompleteUnlockTowerAlert", true, true).
                Load(data, updateGuiManager, item, data.LeftedTimeUpgradeComplete);
            }
            else
            {
                manager.OpenPanel<AdsRewardAlert>("GUI/AdsRewardPanel", true, true).Load(data, updateGuiManager, item);
            }
        }

        private IEnumerator SetLeftedTimeCrtn()
        {
            while (true)
            {
                // The live remaining time is clamped at 0. At 0 the opened panel is hidden and the
                // loop ends.
                var leftedTimestamp = Mathf.Max(0, data.LeftedTimeUpgradeComplete);
                if (leftedTimestamp <= 0)
                {
                    updateGuiManager.TryHideOpenedPanel();
                    break;
                }

                var leftedTimeInt = leftedTimestamp.GetUtcDateTime().Subtract(PFExtension.UNIX_EPOCH);
                var leftedTimeStr = string.Format(LocaleData.instance.commonHourMinSecFormat, leftedTimeInt.Days * 24 + leftedTimeInt.Hours,
                    leftedTimeInt.Minutes, leftedTimeInt.Seconds);

                description.text = string.Format("{0}<color=#432D15FF> {1}</color>", LocaleData.instance.adsRewardPanelDescription, leftedTimeStr);
                yield return new WaitForSeconds(1);
            }
        }

        private IEnumerator SetAdsLeftedTimeCrtn()
        {
            while (true)
            {
                // Time until the views reset is the reset span minus the time since the window
                // started, clamped at 0. With a span of 3600 and 1000 elapsed, 2600 remain.
                var leftedTimestamp = Mathf.Max(0, PlayerModel.COMPLETE_UPGRADE_TOWER_RESET_STAMP - (PFExtension.GetTimestamp() - Main.Instance.player.Model.adsShowInfo.startStamp));
                if (leftedTimestamp == 0)
                {
                    updateGuiManager.TryHideOpenedPanel();
                    break;
                }

                var leftTime = leftedTimestamp.GetUtcDateTime().Subtract(PFExtension.UNIX_EPOCH);
                var timerStr = string.Format(LocaleData.instance.commonHourMinSecFormat,
                    leftTime.Days * 24 + leftTime.Hours, leftTime.Minutes, leftTime.Seconds);

                charMessage2.text = string.Format(LocaleData.instance.adsRewardPanelResetTime + " {0}", timerStr);

                yield return new WaitForSeconds(1);
            }
        }

        [SerializeField]
        private Button closeBtn;
        [SerializeField]
        private Button adsBtn;
        [SerializeField]
        private Text description;
        [SerializeField]
        private Text cutTime;
        [SerializeField]
        private Text adsBtnText;
        [SerializeField]
        private Text charMessage1;
        [SerializeField]
        private Text charMessage2;

        /// <summary>
        /// Kept from Load so OnAdsFinished can pass the same tower, manager and item on to the next
        /// panel.
        /// </summary>
        private UpdateGUIItem item;
        private TowerTypeData data;
        private UpdateGUIManager updateGuiManager;
    }
}
