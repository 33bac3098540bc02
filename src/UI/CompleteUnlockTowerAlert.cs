/*
 * Offers to finish a tower upgrade at once, either by paying hard currency priced from the
 * remaining time passed to Load, or by watching rewarded ads. Load sets the icon and cost, starts
 * a per-second countdown of the upgrade and chooses how the ad button behaves. While views remain,
 * the button checks connectivity and plays a video. Once they are used up, it shows the reset
 * countdown and opens a small popup that this countdown keeps updated. Finishing an ad opens
 * either this panel again or AdsRewardAlert.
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
    public class CompleteUnlockTowerAlert : BasePanel
    {
        public void Load(TowerTypeData data, UpdateGUIManager manager, UpdateGUIItem item, int leftedTimestamp)
        {
            this.item = item;
            this.data = data;
            this.leftedTimestamp = leftedTimestamp;
            updateGuiManager = manager;

            previewIcon.sprite = TowerIconLoader.GetSprite(data.Id, TowerIconLoader.Type.preview);
            previewIcon.SetNativeSize();

            // The cost is computed once from the timestamp given to Load. The countdown below
            // updates only the displayed time, not this price.
            currencyIcon.Show(2, data.GetCompleteUpgradeHardCount(leftedTimestamp).ToString(),
                currencyCount);

            StartCoroutine(SetLeftedTimeCrtn());

            // The view window is reset if due before showCount is read for the button text and for
            // the branch below.
            Main.Instance.player.TryResetUpgardeSceneAdsShowInfo();
            adsBtnText.text = string.Format("{0}<color=#FFD659FF> {1}</color>/{2}", LocaleData.instance.completeUnlockTowerAdsBtn,
                Main.Instance.player.Model.adsShowInfo.showCount + 1, PlayerModel.COMPLETE_UPGRADE_TOWER_MAX_ADS_COUNT);

            // With a max of 3, showCount 3 gives 4 > 3, so the button becomes the reset countdown.
            // showCount 2 still offers the third view.
            if (Main.Instance.player.Model.adsShowInfo.showCount + 1 > PlayerModel.COMPLETE_UPGRADE_TOWER_MAX_ADS_COUNT)
            {
                StartCoroutine(SetAdsLeftedTimeCrtn());
                adsBtn.onClick.RemoveAllListeners();
                adsBtn.onClick.AddListener(() =>
                {
                    // The popup receives the current button text, which the reset coroutine keeps
                    // overwriting with the countdown.
                    updateGuiManager.OpenPopup<PopupManager>("GUI/CompleteUnlockPopup", true, true).Load(data, adsBtnText.text);

                    // The popup is looked up one frame later so the countdown can push text into
                    // it. Until then smallPanel is null and those updates are skipped.
                    this.InvokeAfterWaitFrame(() => smallPanel = FindObjectOfType<CompleteUnlockPopup>(), 1);
                });
            }
            else
            {
                adsBtn.onClick.RemoveAllListeners();
                adsBtn.onClick.AddListener(() =>
                {
                    // The panel is hidden here, before the check, which is why OnInternetSuccess
                    // in this class does not hide it again.
                    manager.TryHideOpenedPanel();
                    DeviceInfo.CheckInternet(OnInternetSuccess, OnInternetFail);
                });
            }

            currencyBtn.onClick.RemoveAllListeners();
            currencyBtn.onClick.AddListener(() =>
            {
                // If the purchase fails, opening UpgradeAlert for the same tower and timestamp is
                // queued on this panel's OnClose after the hide call. On success the manager
                // reloads the tower's root type and every achievement in the complete-timer group
                // gains 1.
                if (!Main.Instance.player.CompleteUnlock(data, false))
                {
                    manager.TryHideOpenedPanel();
                    OnClose += () =>
                    {
                        manager.OpenPanel<UpgradeAlert>("GUI/UpgradeAlert", true, true).Load(new UpgradeData(data, leftedTimestamp), manager);
                    };
                    return;
                }

                manager.TryHideOpenedPanel();
                manager.Load(data.rootTypeId);
                foreach (int id in AchievementData.GetAchievementIDByGroup(AchievementData.COMPLETE_TIMER_GROUP_ID))
                {
                    Main.Instance.player.IncAchieve(id, 1);
                }
            });
        }

        private void OnInternetSuccess()
        {
            Main.Instance.appodealRewardedVideoAdListener.ShowVideo(OnAdsFinished, null);
        }

        private void OnInternetFail()
        {
            // Skips when an AlertPanel already exists. The retry callback hides the opened panel
            // itself before showing the video.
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

        public void OnAdsFinished()
        {
            Main.Instance.player.OnUpgardeSceneAdsFinished(data);

            // Same choice as AdsRewardAlert: reaching the max opens this panel again with the
            // current remaining time, otherwise the ad panel opens.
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
                // Reads the live remaining time each second; at 0 the panel hides and the loop
                // stops.
                var leftedTimestamp = Mathf.Max(0, data.LeftedTimeUpgradeComplete);
                if (leftedTimestamp <= 0)
                {
                    updateGuiManager.TryHideOpenedPanel();
                    break;
                }

                var leftedTimeInt = leftedTimestamp.GetUtcDateTime().Subtract(PFExtension.UNIX_EPOCH);
                var leftedTimeStr = string.Format(LocaleData.instance.commonHourMinSecFormat, leftedTimeInt.Days * 24 + leftedTimeInt.Hours,
                    leftedTimeInt.Minutes, leftedTimeInt.Seconds);

                leftedTime.text = string.Format("{0}<color=#FFD659FF> {1}</color>", LocaleData.instance.completeUnlockTowerLeftedTime, leftedTimeStr);
                yield return new WaitForSeconds(1);
            }
        }

        private IEnumerator SetAdsLeftedTimeCrtn()
        {
            while (true)
            {
                // The remaining reset time, clamped at 0, replaces the button text each second and
                // is forwarded to the popup once it is found. A span of 3600 with 3000 elapsed
                // shows 0 h 10 min 0 s.
                var leftedTimestamp = Mathf.Max(0, PlayerModel.COMPLETE_UPGRADE_TOWER_RESET_STAMP - (PFExtension.GetTimestamp() - Main.Instance.player.Model.adsShowInfo.startStamp));
                if (leftedTimestamp == 0)
                {
                    updateGuiManager.TryHideOpenedPanel();
                    break;
                }

                var leftTime = leftedTimestamp.GetUtcDateTime().Subtract(PFExtension.UNIX_EPOCH);
                adsBtnText.text = string.Format(LocaleData.instance.commonHourMinSecFormat, 
                    leftTime.Days * 24 + leftTime.Hours, leftTime.Minutes, leftTime.Seconds);

                if (smallPanel != null)
                {
                    smallPanel.Load(adsBtnText.text);
                }

                yield return new WaitForSeconds(1);
            }
        }

        [SerializeField]
        private Image previewIcon;
        [SerializeField]
        private Text currencyCount;
        [SerializeField]
        private Text leftedTime;
        [SerializeField]
        private CurrencyIconLoader currencyIcon;
        [SerializeField]
        private Button currencyBtn;
        [SerializeField]
        private Button adsBtn;
        [SerializeField]
        private Text adsBtnText;

        private UpdateGUIItem item;
        private TowerTypeData data;
        /// <summary>
        /// Timestamp passed to Load; it prices the currency purchase and is reused for UpgradeAlert
        /// if that purchase fails.
        /// </summary>
        private int leftedTimestamp;
        private UpdateGUIManager updateGuiManager;
        /// <summary>
        /// Popup found one frame after it opens; null before that.
        /// </summary>
        private CompleteUnlockPopup smallPanel;
    }
}
