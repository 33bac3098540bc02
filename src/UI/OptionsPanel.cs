/*
 * Settings panel that wires its buttons, sound and music switches and quality selector in Start,
 * using the owning GUI manager and Main. Actions that reload a scene or switch language are
 * attached to OnClose handlers alongside a close animation rather than run at once. LoadQualityBtn
 * rebuilds the quality buttons whenever the stored quality changes. Close reopens the map's
 * navigation panel before the base close runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class OptionsPanel : BasePanel
    {
        [SerializeField]
        private Button gameCenterBtn;
        [SerializeField]
        private Button exitBtn;
        [SerializeField]
        private Button replayBtn;
        [SerializeField]
        private Button okBtn;
        [SerializeField]
        private Button rateBtn;
        [SerializeField]
        private Button faqBtn;
        [SerializeField]
        private Button supportBtn;
        [SerializeField]
        private Button languageBtn;
        [SerializeField]
        private OptionsPanelSwitch soundSwitch;
        [SerializeField]
        private OptionsPanelSwitch musicSwitch;
        [SerializeField]
        private GameObject ruLangView;
        [SerializeField]
        private GameObject enLangView;
        [SerializeField]
        private Button qualityBtnLeft;
        [SerializeField]
        private Image qualityBtnLeftImage;
        [SerializeField]
        private Button qualityBtnRight;
        [SerializeField]
        private Image qualityBtnRighImage;
        [SerializeField]
        private Text qualityText;
        [SerializeField]
        private Text UserText;
        [SerializeField]
        private Text BundleText;
        [SerializeField]
        private Material greyscaleMaterial;

        /// <summary>
        /// Start reads manager when wiring exit, ok, rate and the language and quality handlers, so
        /// manager has to be assigned before Start runs.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            if (ruLangView != null)
            {
                // Each language view is active only while the current language is not the one it
                // is tied to; for example, with en active the ru view shows and the en view hides.
                ruLangView.SetActive(Main.Instance.CurrentLang != Main.LangType.ru);
            }

            if (enLangView != null)
            {
                enLangView.SetActive(Main.Instance.CurrentLang != Main.LangType.en);
            }

            var gui = SoundView.Instance;

            if (exitBtn != null)
            {
                exitBtn.onClick.AddListener(manager.OnQuitClick);
            }

            if (replayBtn != null)
            {
                // The replay handler is attached only when the panel is opened on a level scene;
                // elsewhere the button gets no listener.
                if (Main.Instance.IsOnLevelScene)
                {
                    replayBtn.onClick.AddListener(() =>
                        {
                            SoundView.Instance.ButtonClick();
                            var levelGui = UnityEngine.Object.FindObjectOfType<LevelGUIManager>();
                            if (levelGui != null)
                            {
                                levelGui.LevelView.OnRestartLevel();
                                levelGui.LevelView.Hide();
                            }

                            // The restart is attached to OnClose and the close animation is then
                            // started, so the scene reload is tied to the panel's close rather
                            // than run on the click itself.
                            OnClose += Main.Instance.RestartLevelScene;
                            PlayCloseAnim();
                        });
                }
            }

            if (okBtn != null)
            {
                okBtn.onClick.AddListener(() => manager.TryHideOpenedPanel());
            }

            if (rateBtn != null)
            {
                rateBtn.onClick.AddListener(() =>
                    {
                        SoundView.Instance.ButtonClick();
                        manager.OpenRatePanel();
                    });
            }

            if (faqBtn != null)
            {
                faqBtn.onClick.AddListener(() =>
                    {
                        SoundView.Instance.ButtonClick();
                        Debug.Log("faqBtn Click");
                    });
            }

            if (supportBtn != null)
            {
                supportBtn.onClick.AddListener(() =>
                    {
                        SoundView.Instance.ButtonClick();
                        Debug.Log("Support Click");
                        Main.Instance.OpenSupportWebView();
                    });
            }

            if (languageBtn != null)
            {
                languageBtn.onClick.AddListener(() =>
                    {
                        SoundView.Instance.ButtonClick();

                        // The cast to MapGUIManager is only evaluated when IsOnMapScene is true,
                        // because && short-circuits; with a start-level panel present, only this
                        // panel closes before the language switch.
                        if (Main.Instance.IsOnMapScene
                            && ((MapGUIManager)manager).StartLevelPanel != null)
                        {
                            PlayCloseAnim();
                            OnClose += Main.Instance.SwitchLang;
                        }
                        else
                        {
                            // Otherwise the switch is chained: this panel hides, then its OnClose
                            // closes the manager (and the navigation panel off the map scene), and
                            // SwitchLang is attached to the manager's own OnClose.
                            manager.TryHideOpenedPanel();

                            OnClose += () =>
                                {
                                    manager.PlayCloseAnim();
                                    if (manager.NavigationPanel != null && !Main.Instance.IsOnMapScene)
                                    {
                                        manager.NavigationPanel.Close();
                                    }

                                    manager.OnClose += Main.Instance.SwitchLang;
                                };
                        }
                    });
            }

            // Each switch starts at the current effect or music state and passes later toggles to
            // the matching SoundView setter.
            soundSwitch.Load(gui.IsEffectsOn(), gui.SetEffectsOn);
            musicSwitch.Load(gui.IsMusicOn(), gui.SetMusicOn);

            if (UserText != null)
            {
                UserText.text = Garmerel.Native.Crossplatform.SharedPrefs.UniqueId;
            }

            if (BundleText != null)
            {
                BundleText.text = Garmerel.Native.Crossplatform.DeviceInfo.BundleVersion;

                if (Garmerel.Native.Crossplatform.SharedPrefs.IsDebugDevice)
                {
                    BundleText.text += " DEBUG";
                }
            }

            if (gameCenterBtn != null)
            {
                gameCenterBtn.gameObject.SetActive(false);
            }

            LoadQualityBtn();
        }

        /// <summary>
        /// Safe to call again after a quality change; it returns early when the panel has no
        /// quality buttons.
        /// </summary>
        public void LoadQualityBtn()
        {
            if (qualityBtnLeft == null)
            {
                return;
            }

            switch (Main.Instance.player.Model.currentQuality)
            {
                // Recommended quality resolves by memory: a low-memory device shows low, any other
                // shows high.
                case PlayerModel.QualityType.recommended:
                    if (Main.Instance.player.Model.HasLowMemory)
                    {
                        SetLowQuality();
                    }
                    else
                    {
                        SetHighQuality();
                    }
                        break;
                case PlayerModel.QualityType.low:
                        SetLowQuality();
                        break;
                case PlayerModel.QualityType.high:
                        SetHighQuality();
                        break;
            }
        }

        /// <summary>
        /// Only the button that leads to the other quality is clickable; the current side is
        /// disabled and greyed. In low quality the right button offers high.
        /// </summary>
        private void SetLowQuality()
        {
            qualityText.text = LocaleData.instance.settingsQualityLow;
            qualityBtnLeft.enabled = false;
            qualityBtnRight.enabled = true;
            qualityBtnLeftImage.material = greyscaleMaterial;
            qualityBtnRighImage.material = null;

            // Listeners are cleared first because LoadQualityBtn runs again after each confirmed
            // change, which would otherwise stack handlers on the button.
            qualityBtnRight.onClick.RemoveAllListeners();
            // Confirming stores the new quality, redraws the buttons and hides the alert;
            // cancelling only hides the alert.
            qualityBtnRight.onClick.AddListener(() => manager.ShowQualityAlert(
                LocaleData.instance.qualityAlertMessageHigh,
                () =>
                    {
                        Main.Instance.player.SetCurrentQuality(PlayerModel.QualityType.high);
                        LoadQualityBtn();
                        manager.TryHideOpenedPanel();
                    },
                () =>
                {
                    manager.TryHideOpenedPanel();
                }));
        }

        /// <summary>
        /// The mirror of SetLowQuality: the left button is live and offers a switch down to low
        /// quality.
        /// </summary>
        private void SetHighQuality()
        {
            qualityText.text = LocaleData.instance.settingsQualityHigh;
            qualityBtnLeft.enabled = true;
            qualityBtnRight.enabled = false;
            qualityBtnLeftImage.material = null;
            qualityBtnRighImage.material = greyscaleMaterial;

            qualityBtnLeft.onClick.RemoveAllListeners();
            qualityBtnLeft.onClick.AddListener(() => manager.ShowQualityAlert(
                LocaleData.instance.qualityAlertMessageLow,
                () =>
                {
                    Main.Instance.player.SetCurrentQuality(PlayerModel.QualityType.low);
                    LoadQualityBtn();
                    manager.TryHideOpenedPanel();
                },
                () =>
                {
                    manager.TryHideOpenedPanel();
                }));
        }

        /// <summary>
        /// On the map scene the NeedNavigationPanelOpen flag is forced true just for the
        /// NavigationPanel.Open call and then restored, so the navigation panel reopens without
        /// changing the stored flag.
        /// </summary>
        public override void Close()
        {
            if (Main.Instance.IsOnMapScene)
            {
                var scene = (MapGUIManager)manager;
                var oldNeedNav = Main.Instance.NeedNavigationPanelOpen;
                Main.Instance.NeedNavigationPanelOpen = true;
                scene.NavigationPanel.Open();
                // The manager's own open animation plays only when no start-level panel exists.
                if (scene.StartLevelPanel == null)
                {
                    scene.PlayOpenAnim();
                }

                Main.Instance.NeedNavigationPanelOpen = oldNeedNav;
            }

            base.Close();
        }

        /// <summary>
        /// Assigns the GUI manager that Start and the button handlers use.
        /// </summary>
        public void Load(BaseGUIManager manager)
        {
            this.manager = manager;
        }
    }
}
