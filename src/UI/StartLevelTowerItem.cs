/*
 * One tower slot on the start-level panel, shown in one of three states: a loaded tower, an empty
 * disabled slot, or an ad slot with a question mark. Load and the post-ad handler make the slot
 * selectable; a click opens the panel's tower list and marks the slot as the panel's selection.
 * LoadAds instead checks connectivity and, on success, shows a rewarded video. When the video
 * completes, the player is notified and the slot becomes selectable. Without a connection it shows
 * an internet alert that can retry the same check.
 */
using Garmerel.Native.Crossplatform;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Advertisements;
namespace UI
{
    public class StartLevelTowerItem : MonoBehaviour
    {
        [SerializeField]
        Image icon;
        [SerializeField]
        Image iconBack;
        [SerializeField]
        GameObject disable;
        [SerializeField]
        GameObject select;
        [SerializeField]
        GameObject unlock;
        [SerializeField]
        GameObject ads;
        [SerializeField]
        Sprite questionSprite;
        [SerializeField]
        Button button;

        bool selected = false;
        StartLevelPanel panel;
        public TowerTypeData Data { get; set; }
        public static StartLevelTowerItem Create()
        {
            var instance = Instantiate(Main.Instance.Prefabs.GetGui("GUI/StartLevelTowerItem"));
            return instance.GetComponent<StartLevelTowerItem>();
        }
        public void Load(TowerTypeData data, StartLevelPanel panel)
        {
            this.panel = panel;
            Data = data;
            icon.enabled = true;
            iconBack.enabled = true;
            icon.sprite = TowerIconLoader.GetSprite(data.Id, TowerIconLoader.Type.big);
            icon.SetNativeSize();
            iconBack.sprite = TowerIconLoader.GetSprite(data.Id, TowerIconLoader.Type.back);
            iconBack.SetNativeSize();//needed to resize to fit onto the back circle image
            button.onClick.RemoveAllListeners();
            // Deselecting all first keeps a single highlighted slot, then this slot becomes the
            // panel's SelectedTowerItem.
            button.onClick.AddListener(delegate
            {
                panel.OpenTowerPanel();
                panel.DeselectAllTower();
                panel.SelectedTowerItem = this;
                Select(true);
            });
            // A loaded tower hides all three state overlays.
            unlock.SetActive(false);
            ads.SetActive(false);
            disable.SetActive(false);
        }

        public void Select(bool value)
        {
            selected = value;
            select.SetActive(value);
        }

        /// <summary>
        /// Empty slots hide both icons and show the disable overlay; the button stays enabled and
        /// its listeners are left as they are.
        /// </summary>
        public void LoadEmpty(StartLevelPanel panel)
        {
            this.panel = panel;
            button.enabled = true;
            icon.enabled = false;
            iconBack.enabled = false;
            unlock.SetActive(false);
            ads.SetActive(false);
            disable.SetActive(true);
        }

        public void LoadAds(StartLevelPanel panel, MapGUIManager manager)
        {
            this.panel = panel;
            button.enabled = true;
            icon.enabled = true;
            icon.sprite = questionSprite;
            icon.SetNativeSize();
            iconBack.enabled = false;
            unlock.SetActive(false);
            ads.SetActive(true);
            disable.SetActive(false);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(delegate
            {
                // Connectivity is checked on each press before any video is requested.
                DeviceInfo.CheckInternet(OnInternetSuccess, OnInternetFail);
            });
        }

        void OnInternetSuccess()
        {
            // OnAdsFinished is passed as the completion callback; the second argument is null.
            Main.Instance.appodealRewardedVideoAdListener.ShowVideo(OnAdsFinished, null);
        }

        void OnInternetFail()
        {
            // The navigation panel closes first and is reopened by the last callback passed to
            // ShowInternetAlert.
            this.panel.sceneManager.NavigationPanel.PlayCloseAnim();
            var alert = FindObjectOfType<AlertPanel>();
            // If an alert panel already exists, no second alert is shown, and the navigation panel
            // stays closed in that case.
            if (alert != null)
            {
                return;
            }
            // The first callback rechecks the connection, hiding the opened panel and showing the
            // video on success or coming back here on failure. The second callback only hides the
            // opened panel, and the third reopens the navigation panel.
            this.panel.sceneManager.ShowInternetAlert(false, () =>
            {
                DeviceInfo.CheckInternet(() =>
                {
                    this.panel.sceneManager.TryHideOpenedPanel();
                    OnInternetSuccess();
                }, OnInternetFail);
            }, () =>
            {
                this.panel.sceneManager.TryHideOpenedPanel();
            }, () =>
            {
                this.panel.sceneManager.NavigationPanel.PlayOpenAnim();
            });
        }

        /// <summary>
        /// Unlockable slots share the empty-slot state.
        /// </summary>
        public void LoadUnlockable(StartLevelPanel panel)
        {
            LoadEmpty(panel);
        }

        /// <summary>
        /// The ad overlay is hidden and the click is rebound to the same selection handler Load
        /// uses, while the icon keeps the question-mark sprite.
        /// </summary>
        public void OnAdsFinished()
        {
            Main.Instance.player.OnStartLevelPanelAdsFinished();
            ads.SetActive(false);

            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(delegate
            {
                panel.OpenTowerPanel();
                panel.DeselectAllTower();
                panel.SelectedTowerItem = this;
                Select(true);
            });
        }

        /// <summary>
        /// Falls back to the component's default string while no tower data is set, as for empty or
        /// ad slots.
        /// </summary>
        public override string ToString()
        {
            if (Data != null)
            {
                return Data.ToString();
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
