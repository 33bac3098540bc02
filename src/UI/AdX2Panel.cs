/*
 * Offers to double a wheel prize by watching a rewarded video, showing the x1 and x2 amounts side
 * by side. The ads button first checks the connection. On success it marks the ad as run, hides
 * the panel and plays the video. OnAdsFinished then grants one more copy of the prize, or opens
 * one more chest, and opens the drop panel at x2. Closing without an ad opens the drop panel at
 * x1, and both paths request the chest scene.
 */
using DG.Tweening;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class AdX2Panel : BasePanel
    {
        [SerializeField]
        Button closeBtn;
        [SerializeField]
        Button adsBtn;
        [SerializeField]
        Text beforeCount;
        [SerializeField]
        Text afterCount;
        [SerializeField]
        Image beforeIcon;
        [SerializeField]
        Image afterIcon;

        IResourceItem drop;

        FortuneGuiManager fortuneGUI;

        /// <summary>
        /// Set once the video starts, so the close handler skips the x1 drop panel.
        /// </summary>
        bool adsRun;
        public void Load(IResourceItem drop, BaseGUIManager manager)
        {
            this.manager = manager;
            // The cast yields null when the manager is not a FortuneGuiManager, and then no drop
            // panel is opened.
            fortuneGUI = manager as FortuneGuiManager;
            this.drop = drop;
            closeBtn.onClick.AddListener(() =>
            {
                manager.TryHideOpenedPanel();
            });
            beforeCount.text = $"X{drop.Quantity}";
            afterCount.text = $"X{drop.Quantity * 2}";
            beforeIcon.sprite = afterIcon.sprite = drop.Sprite;
            if (drop.ResourceType == ResourceType.Chest)
            {
                beforeIcon.SetNativeSize();
                afterIcon.SetNativeSize();
            }
            // Cleared first so that reloading the panel leaves a single ad handler on the button.
            adsBtn.onClick.RemoveAllListeners();
            adsBtn.onClick.AddListener(() =>
            {
                Garmerel.Native.Crossplatform.DeviceInfo.CheckInternet(OnInternetSuccess, OnInternetFail);
            });
            // Runs on every close, including the hide in OnInternetSuccess, which is why adsRun
            // must be set before that hide.
            OnClose += () =>
            {
                if (fortuneGUI != null)
                {
                    if (!adsRun)
                    {
                        fortuneGUI.OpenAdX2DropPanel(drop, 1);
                    }
                }
                Main.Instance.TryLoadChestScene(false);
            };

        }
        void OnInternetSuccess()
        {
            adsRun = true;
            manager.TryHideOpenedPanel();
            Main.Instance.appodealRewardedVideoAdListener.ShowVideo(OnAdsFinished);
        }
        /// <summary>
        /// Returns without doing anything if an AlertPanel is already on screen, so repeated
        /// failures don't stack alerts. Otherwise it shows an alert whose retry callback checks the
        /// connection again and, on success, hides the alert and continues as a successful check,
        /// or fails back into this method. Its cancel callback only hides the alert.
        /// </summary>
        void OnInternetFail()
        {
            AlertPanel alert = FindObjectOfType<AlertPanel>();
            if (alert != null)
            {
                return;
            }
            manager.ShowInternetAlert(false, () =>
            {
                Garmerel.Native.Crossplatform.DeviceInfo.CheckInternet(() =>
                {
                    manager.TryHideOpenedPanel();
                    OnInternetSuccess();
                }, OnInternetFail);
            }, () =>
            {
                manager.TryHideOpenedPanel();
            });
        }
        /// <summary>
        /// FortuneGuiManager.Stop has already applied a plain prize once, so applying it again here
        /// gives x2 in total. A chest is opened a second time instead, and both the chest and its
        /// contents are added to ChestDropList.
        /// </summary>
        public void OnAdsFinished()
        {
            List<IResourceItem> drop;
            if (this.drop.ResourceType == ResourceType.Chest)
            {
                drop = Main.Instance.player.OpenChest(ChestTypeData.chestDic[this.drop.TypeId]);
                Main.Instance.ChestDropList.Add(this.drop);
                Main.Instance.ChestDropList.AddRange(drop);
            }
            else
            {
                // OpenChest applies a chest's contents itself; only a plain prize is applied here.
                drop = new List<IResourceItem>() { this.drop };
                Main.Instance.player.ApplyDrops(drop, 1);
            }

            if (fortuneGUI != null)
            {
                fortuneGUI.OpenAdX2DropPanel(this.drop, 2);
            }
        }

    }
}
