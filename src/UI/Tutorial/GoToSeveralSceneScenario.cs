/*
 * Runs on either the map or the chapter screen, depending on which manager type Start receives. On
 * the map, after any HeroRewardPanel and AdX2Panel close, chapter 3 shows dialog 31 and moves to
 * the chapter scene. Any other chapter walks through the bonus, upgrade and achievement buttons
 * and then the start-level panel's one-hit button, with each step set up only by the previous
 * click or dialog close. On the chapter screen, dialog 138 is shown, and a click on a button of
 * the second chapter item loads the map. The dialogPanel and tutorialManager fields are
 * overwritten at each step.
 */
using UnityEngine;

namespace UI.Tutorial
{
    public class GoToSeveralSceneScenario : BaseScenario
    {
        /// <summary>
        /// The same value is used as Panel.Show's scale and ShowSelect's scale for the one-hit
        /// button.
        /// </summary>
        private const float highlightScale = 1f;

        private ChapterGUIManager chapterGuiManager;
        private MapGUIManager mapGuiManager;
        private DialogPanel dialogPanel;
        private Panel tutorialManager;

        /// <summary>
        /// Index 0 is used on the map for chapter 3 and index 1 on the chapter screen. Indices 2 to
        /// 6 are used in order through the map button walk-through.
        /// </summary>
        readonly int[] dialogIds = new int[]
        {
            31, 138, 33, 34, 35, 36, 37
        };
        readonly float swfEffectZOrder = -9000f;

        public GoToSeveralSceneScenario() { }

        public override void Start(BaseGUIManager manager)
        {
            AssertPossibility();

            Step = 47;

            // Both casts use as, so a manager of neither type leaves Start having done nothing
            // beyond the assertions and setting Step.
            mapGuiManager = manager as MapGUIManager;
            if (mapGuiManager != null)
            {
                mapGuiManager.OnOpen += () =>
                {
                    HeroRewardPanel panel = GameObject.FindObjectOfType<HeroRewardPanel>();
                    if (panel == null) TryFindAdX2Panel();
                    else panel.OnClose += TryFindAdX2Panel;
                };
            }
            else
            {
                chapterGuiManager = manager as ChapterGUIManager;
                if (chapterGuiManager != null)
                {
                    // Scrolling is disabled here and nothing in this class enables it again.
                    chapterGuiManager.Scroll.enabled = false;
                    chapterGuiManager.OnOpen += () =>
                    {
                        dialogPanel = chapterGuiManager.ShowDialogPanel(dialogIds[1],
                            true, true, false, false);

                        dialogPanel.OnClose += () =>
                        {
                            // Index 1 selects the second entry of ChapterList, so the list must
                            // hold at least two entries.
                            ChapterGUIManager.ChapterItem chapterItem = chapterGuiManager.ChapterList[1];
                            tutorialManager = Panel.Show(chapterGuiManager, chapterItem.view.gameObject);
                            tutorialManager.ShowSelect(chapterItem.view.transform.position, 2.5f,
                                swfEffectZOrder, false, true);

                            foreach (var btn in chapterItem.btnList)
                            {
                                // Each button of the chapter item is enabled and gets a listener
                                // that stops the panel and loads the map after the close
                                // animation.
                                btn.enabled = true;

                                btn.onClick.AddListener(() =>
                                {
                                    tutorialManager.Stop();
                                    chapterGuiManager.OnClose += () =>
                                    {
                                        Main.Instance.LoadMapScene();
                                    };
                                    chapterGuiManager.PlayCloseAnim();
                                });
                            }
                        };
                    };
                }
            }
        }

        void AssertPossibility()
        {
            foreach (int i in dialogIds)
            {
                Debug.AssertFormat(DialogData.itemDic.ContainsKey(i),
                    "В админке не хватает диалога {0} для туториала", i);
            }
        }

        void TryFindAdX2Panel()
        {
            AdX2Panel panel = GameObject.FindObjectOfType<AdX2Panel>();
            if (panel == null) ShowDialog();
            else panel.OnClose += ShowDialog;
        }

        void ShowDialog()
        {
            // A chapter id of 3 leads to the chapter scene, and every other id continues on the
            // map with OnNextChapterOpen.
            if (Main.Instance.ChapterId == 3)
            {
                dialogPanel = mapGuiManager.ShowDialogPanel(dialogIds[0],
                    true, true, false, false);

                dialogPanel.OnClose += () =>
                {
                    mapGuiManager.OnClose += () =>
                    {
                        Main.Instance.TryLoadChapterScene(true);
                    };
                    mapGuiManager.PlayCloseAnim();
                };
            }
            else OnNextChapterOpen();
        }

        void OnNextChapterOpen()
        {
            dialogPanel = mapGuiManager.ShowDialogPanel(dialogIds[2], true, true, false, false);

            dialogPanel.OnClose += () =>
            {
                tutorialManager = Panel.Show(mapGuiManager, mapGuiManager.BonusBtn.gameObject, false, 0f);
                tutorialManager.ShowSelect(mapGuiManager.BonusBtn.transform.position, 1, swfEffectZOrder, false, true, 180f);

                // RemoveAllListeners clears script-added listeners from all four buttons. Bonus,
                // Upgrade and Achieve get one back in the steps below, and Book gets none.
                mapGuiManager.BonusBtn.onClick.RemoveAllListeners();
                mapGuiManager.BookBtn.onClick.RemoveAllListeners();
                mapGuiManager.UpgradeBtn.onClick.RemoveAllListeners();
                mapGuiManager.AchieveBtn.onClick.RemoveAllListeners();

                mapGuiManager.BonusBtn.onClick.AddListener(() =>
                {
                    LogStep();

                    if (tutorialManager != null) tutorialManager.Hide();

                    // If the bonus button carries its own Canvas, its sortingOrder is set to 2.
                    var canvas = mapGuiManager.BonusBtn.GetComponent<Canvas>();
                    if (canvas != null) canvas.sortingOrder = 2;

                    dialogPanel = mapGuiManager.ShowDialogPanel(dialogIds[3], true, true, false, false);

                    dialogPanel.OnClose += () =>
                    {
                        LogStep();

                        if (tutorialManager != null) tutorialManager.Hide();

                        dialogPanel = mapGuiManager.ShowDialogPanel(dialogIds[4], true, true, false, false);

                        dialogPanel.OnClose += () =>
                        {
                            tutorialManager = Panel.Show(mapGuiManager, mapGuiManager.UpgradeBtn.gameObject, false, 0f);
                            tutorialManager.ShowSelect(mapGuiManager.UpgradeBtn.transform.position, 1, swfEffectZOrder, false, true);

                            mapGuiManager.UpgradeBtn.onClick.AddListener(() =>
                            {
                                LogStep();

                                if (tutorialManager != null) tutorialManager.Hide();

                                dialogPanel = mapGuiManager.ShowDialogPanel(dialogIds[5], true, true, false, false);

                                dialogPanel.OnClose += () =>
                                {
                                    tutorialManager = Panel.Show(mapGuiManager, mapGuiManager.AchieveBtn.gameObject, false, 0f);
                                    tutorialManager.ShowSelect(mapGuiManager.AchieveBtn.transform.position, 1, swfEffectZOrder, false, true);

                                    mapGuiManager.AchieveBtn.onClick.AddListener(() =>
                                    {
                                        LogStep();

                                        if (tutorialManager != null) tutorialManager.Hide();

                                        dialogPanel = mapGuiManager.ShowDialogPanel(dialogIds[6], true, true, false, false);

                                        dialogPanel.OnClose += () =>
                                        {
                                            // The location id of level 32 is looked up through
                                            // LocationData and passed to
                                            // ChapterData.GetLocationByIconId to choose which
                                            // start-level panel opens.
                                            mapGuiManager.OpenStartLevelPanel(ChapterData.GetLocationByIconId(
                                                LocationData.GetLocationByLevel(32).id));

                                            mapGuiManager.StartLevelPanel.OnOpen += () =>
                                            {
                                                // The trailing 10 sets this wait, where the other
                                                // steps use 1, before the one-hit button's position
                                                // is read.
                                                mapGuiManager.InvokeAfterWaitFrame(() =>
                                                {
                                                    tutorialManager = Panel.Show(mapGuiManager,
                                                        mapGuiManager.StartLevelPanel.OneHitBtn.gameObject, true,
                                                        highlightScale);
                                                    tutorialManager.ShowSelect(mapGuiManager.StartLevelPanel.OneHitBtn.transform.position,
                                                        highlightScale,
                                                        swfEffectZOrder, false, true);
                                                    tutorialManager.SetUIObjectOnTopOfSwf(mapGuiManager.StartLevelPanel.OneHitBtn.gameObject);

                                                    // The one-hit button loses its script listeners, so
                                                    // a click only hides the tutorial, logs the step and
                                                    // closes the panel. OnFinish then runs when the
                                                    // start-level panel closes.
                                                    mapGuiManager.StartLevelPanel.OneHitBtn.onClick.RemoveAllListeners();

                                                    mapGuiManager.StartLevelPanel.OneHitBtn.onClick.AddListener(() =>
                                                    {
                                                        if (tutorialManager != null) tutorialManager.Hide();
                                                        LogStep();

                                                        mapGuiManager.StartLevelPanel.OnClose += OnFinish;
                                                        mapGuiManager.TryHideOpenedPanel();
                                                    });
                                                }, 10);
                                            };
                                        };
                                    });
                                };
                            });
                        };
                    };
                });
            };
        }

        /// <summary>
        /// OnFinish is reached only through the one-hit button's path; the chapter-3 and
        /// chapter-screen paths never call it. It calls LoadButton on the map manager and saves
        /// GoToSeveralScene as complete.
        /// </summary>
        void OnFinish()
        {
            if (tutorialManager != null) tutorialManager.Stop();

            mapGuiManager.LoadButton();

            Main.Instance.player.SaveCompleteScenario(SceneCanvasType.GoToSeveralScene.ToString());
        }
    }
}
