/*
 * Runs a level tutorial as a chain of event handlers, where each handler subscribes the next. When
 * the GUI manager opens, and after any dialog panel already on screen closes, the first named cell
 * is pointed out. Clicks then lead in turn through the build panel's holy post item, the confirm
 * panel's Yes button, a dialog, the same cell again, the Flag button, the second named cell and a
 * final dialog. The tutorial Panel, the current dialog panel and the chosen build item are kept in
 * fields shared across these handlers. Break and OnFinish undo the subscriptions and restore
 * button colours.
 */
using System.Linq;
using UnityEngine;

namespace UI.Tutorial
{
    public class FourthLevelScenario : BaseScenario
    {
        /// <summary>
        /// These are GameObject names looked up with GameObject.Find in Start, and
        /// AssertPossibility checks that both lookups found an object.
        /// </summary>
        private const string firstCellName = "x 5 y 8";
        private const string secondCellName = "x 3 y 8";

        /// <summary>
        /// This scale is passed to Panel.Show for the first cell. The second cell uses 1 instead.
        /// </summary>
        private const float cellHighlightScale = 2f;
        /// <summary>
        /// This scale is passed to ShowSelect for the confirm panel's Yes and Flag buttons. Cells
        /// and the holy post item use 1.
        /// </summary>
        private const float smallBtnSwfEffectScale = 0.7f;
        private const float cameraPosY = 7f;

        private LevelGUIManager levelGuiManager;
        private Panel tutorialManager;
        private DialogPanel dialogPanel;

        private GameObject firstCellObj;
        private GameObject secondCellObj;
        private BuildItem holyPost;

        int enemyKilledCount;

        /// <summary>
        /// The ids are used in this order: index 0 after the build is confirmed, and index 1 after
        /// the soldier flag is set.
        /// </summary>
        readonly int[] dialogIds = new int[]
        {
            130, 131,
        };

        public FourthLevelScenario() { }

        /// <summary>
        /// The manager must be a LevelGUIManager, or the cast throws InvalidCastException. Both
        /// cell lookups run before AssertPossibility so that its null checks see their results.
        /// </summary>
        public override void Start(BaseGUIManager manager)
        {
            levelGuiManager = (LevelGUIManager)manager;
            firstCellObj = GameObject.Find(firstCellName);
            secondCellObj = GameObject.Find(secondCellName);

            AssertPossibility();

            Step = 27;

            // The scenario is saved as complete whenever the level is won, however far the
            // tutorial steps have got.
            levelGuiManager.LevelView.OnLevelWin += () =>
            {
                Main.Instance.player.SaveCompleteScenario("FourthLevel");
            };

            manager.OnOpen += () =>
            {
                // FindObjectOfType returns null when no active DialogPanel exists, and in that
                // case the first cell is shown at once instead of waiting for a close.
                dialogPanel = Object.FindObjectOfType<DialogPanel>();

                if (dialogPanel != null)
                    dialogPanel.OnClose += ShowFirstCell;
                else
                    ShowFirstCell();
            };
        }

        /// <summary>
        /// Shows the tutorial panel around the first cell and waits for a cell click. The handler
        /// does not check which CellView was clicked, so a click on any cell advances the step.
        /// </summary>
        void ShowFirstCell()
        {
            tutorialManager = Panel.Show(levelGuiManager, firstCellObj, true, cellHighlightScale);
            tutorialManager.ShowSelect(firstCellObj.transform.position, 1f, -10000f, false, false);
            levelGuiManager.LevelView.OnCellClick += OnFirstCellClick;
        }

        /// <summary>
        /// Debug.AssertFormat only logs a failed condition, so Start carries on after these checks
        /// whatever their outcome.
        /// </summary>
        void AssertPossibility()
        {
            foreach (int i in dialogIds)
            {
                Debug.AssertFormat(DialogData.itemDic.ContainsKey(i),
                    "В админке не хватает диалога {0} для туториала", i);
            }

            Debug.AssertFormat(firstCellObj != null,
                "В LevelView нет ячейки-объекта с именем {0} для туториала", firstCellName);

            Debug.AssertFormat(secondCellObj != null,
                "В LevelView нет ячейки-объекта с именем {0} для туториала", secondCellName);
        }

        void OnFirstCellClick(CellView cellView)
        {
            LogStep();

            // The handler is unsubscribed first, so later cell clicks during the build steps do
            // not run it again.
            levelGuiManager.LevelView.OnCellClick -= OnFirstCellClick;


            // The code prefers the build item whose root type is the first entry of
            // HOLY_POST_SECOND and falls back to HOLY_POST_FIRST. If neither is listed, the method
            // returns with no later step subscribed, and the tutorial stalls there.
            holyPost = levelGuiManager.BuildPanel.buildItemList
                .FirstOrDefault(f => f.Data.rootTypeId == TowerTypeData.HOLY_POST_SECOND[0]);
            if (holyPost == null)
                holyPost = levelGuiManager.BuildPanel.buildItemList
                .FirstOrDefault(f => f.Data.rootTypeId == TowerTypeData.HOLY_POST_FIRST[0]);

            if (holyPost == null) return;

            tutorialManager.SetCollidersEnabled(false); // Чтобы случайно не закрыть панель постройки
            // OnOpen is cleared once it fires, but the holy post's OnClick stays on the build item
            // for the whole level, so its handler removes itself on the first click.
            levelGuiManager.BuildPanel.OnOpen += () =>
            {
                // This runs each time the build panel opens while the handler is subscribed, and
                // it points at the holy post item found above.
                tutorialManager.HightlightUIObject(holyPost.gameObject, true);
                tutorialManager.ShowSelect(holyPost.transform.position, 1f, -10000f, false, true);

                holyPost.OnClick += () =>
                {
                    holyPost.OnClick = null;
                    LogStep();

                    // Панель подтверждения
                    tutorialManager.SetCollidersEnabled(false); // Панель подтвержения тоже может нам навредить 
                    tutorialManager.EnableUIButton(levelGuiManager.ConfirmBuildPanel.YesBtn.gameObject); // Нужна хоть одна кнопка
                    // The trailing 1 defers the callback by one frame, so the Yes button's
                    // position is read then rather than at click time.
                    levelGuiManager.InvokeAfterWaitFrame(() =>
                    {
                        tutorialManager.ShowSelect((Vector2)levelGuiManager.ConfirmBuildPanel.YesBtn.transform.position,
                            smallBtnSwfEffectScale, -10000f, false, true);
                        tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.YesBtn.gameObject);
                        tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.BuyCurrencyPanel.panelObject);

                        // The No button is greyed out here. The Yes handler and Break both set it
                        // back to white.
                        SetObjsColor(Color.grey, levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject);

                        // Закрываем панель привидения. Дальнейший туториал - диалоги.
                        levelGuiManager.ConfirmBuildPanel.YesBtn.onClick.AddListener(() =>
                        {
                            LogStep();

                            // Вернем цвет
                            SetObjsColor(Color.white, levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject);

                            if (tutorialManager != null) tutorialManager.Hide();

                            // The returned dialog replaces the dialogPanel field. When it closes,
                            // the first cell is shown again and the next cell click is routed to
                            // OnSecondCellClick.
                            dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[0],
                                true, true, false, false);

                            dialogPanel.OnClose += () =>
                            {
                                // This points at firstCellObj again. secondCellObj is used only
                                // after the Flag button has been clicked.
                                tutorialManager = Panel.Show(levelGuiManager, firstCellObj, true, cellHighlightScale);
                                tutorialManager.ShowSelect(firstCellObj.transform.position, 1f, -10000f, false, false);
                                levelGuiManager.LevelView.OnCellClick += OnSecondCellClick;
                            };
                        });
                    }, 1);
                };
            };
        }

        /// <summary>
        /// Enables the Flag button and points at it one frame later. After a Flag click, the code
        /// waits 0.25 through levelGuiManager.Invoke and then points at the second cell. Setting
        /// the soldier flag shows the last dialog, and closing that dialog calls OnFinish.
        /// </summary>
        void OnSecondCellClick(CellView cellView)
        {
            LogStep();

            levelGuiManager.LevelView.OnCellClick -= OnSecondCellClick;

            tutorialManager.EnableUIButton(levelGuiManager.ConfirmBuildPanel.FlagBtn.gameObject);

            levelGuiManager.InvokeAfterWaitFrame(() =>
            {
                tutorialManager.ShowSelect((Vector2)levelGuiManager.ConfirmBuildPanel.FlagBtn.transform.position,
                    smallBtnSwfEffectScale, -10000f, false, true);
                tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.FlagBtn.gameObject);

               // The Upgrade and Sell buttons and their currency panels are set to white here and
               // again in OnFinish.
               SetObjsColor(Color.white, new GameObject[]
               {
                   levelGuiManager.ConfirmBuildPanel.UpgradeBtn.gameObject,
                   levelGuiManager.ConfirmBuildPanel.SellBtn.gameObject,
                   levelGuiManager.ConfirmBuildPanel.SellCurrencyPanel.panelObject,
                   levelGuiManager.ConfirmBuildPanel.UpgradeCurrencyPanel.panelObject
               });

                levelGuiManager.ConfirmBuildPanel.FlagBtn.onClick.AddListener(() =>
                {
                    levelGuiManager.Invoke(0.25f, () =>
                    {
                        LogStep();

                        tutorialManager = Panel.Show(levelGuiManager, secondCellObj, true, 1f);
                        tutorialManager.ShowSelect(secondCellObj.transform.position, 1f, -10000f, false, false);

                        // This handler is added with +=. OnFinish and Break assign null to
                        // OnSoldierFlagSet, which drops it along with any other subscriber.
                        levelGuiManager.LevelView.OnSoldierFlagSet += () =>
                        {
                            if (tutorialManager != null) tutorialManager.Hide();
                            dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[1],
                                true, true, false, false);

                            dialogPanel.OnClose += () =>
                            {
                                LogStep();

                                OnFinish();
                            };
                        };
                    });
                });

            }, 1);
        }

        /// <summary>
        /// Recolours every Image and Text found by GetComponentsInChildren under each object, but
        /// skips those with alpha 0. The whole colour is assigned, alpha included. For example, an
        /// Image at alpha 0 keeps its colour, while one at alpha 0.5 set to Color.white ends up at
        /// alpha 1.
        /// </summary>
        void SetObjsColor(Color color, params GameObject[] objs)
        {
            foreach (GameObject obj in objs)
            {
                foreach (var image in obj.GetComponentsInChildren<UnityEngine.UI.Image>())
                {
                    if (image.color.a > 0)
                        image.color = color;
                }

                foreach (var text in obj.GetComponentsInChildren<UnityEngine.UI.Text>())
                {
                    if (text.color.a > 0)
                        text.color = color;
                }
            }
        }

        /// <summary>
        /// Runs from the last dialog's close and from Break. It does not save the scenario; that
        /// happens only in the level-win handler set up in Start.
        /// </summary>
        void OnFinish()
        {
            if (tutorialManager != null) tutorialManager.Stop();


            SetObjsColor(Color.white, new GameObject[]
              {
                   levelGuiManager.ConfirmBuildPanel.UpgradeBtn.gameObject,
                   levelGuiManager.ConfirmBuildPanel.SellBtn.gameObject,
                   levelGuiManager.ConfirmBuildPanel.SellCurrencyPanel.panelObject,
                   levelGuiManager.ConfirmBuildPanel.UpgradeCurrencyPanel.panelObject
              });


            // Assigning null rather than using -= clears every subscriber of OnSoldierFlagSet, not
            // only the one added in OnSecondCellClick.
            levelGuiManager.LevelView.OnSoldierFlagSet = null;
        }

        /// <summary>
        /// If no tutorial panel has been shown yet, Break returns at once, and base.Break is not
        /// called either.
        /// </summary>
        public override void Break()
        {
            if (tutorialManager == null) return;

            base.Break();

            // Removing both handlers has no effect on one that was never added or has already
            // removed itself, because -= leaves a delegate unchanged when it does not hold that
            // handler.
            levelGuiManager.LevelView.OnCellClick -= OnFirstCellClick;
            levelGuiManager.LevelView.OnCellClick -= OnSecondCellClick;

            if (holyPost != null)
                holyPost.OnClick = null;

            // Вернем цвет
            SetObjsColor(Color.white, levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject);

            // Clearing OnOpen stops the holy post step from starting when the build panel opens
            // after a break.
            levelGuiManager.BuildPanel.OnOpen = null;

            if (levelGuiManager.ConfirmBuildPanel.gameObject.activeInHierarchy)
                levelGuiManager.ConfirmBuildPanel.Close();

            if (levelGuiManager.BuildPanel.gameObject.activeInHierarchy)
                levelGuiManager.BuildPanel.Close();

            levelGuiManager.BuffPanel.Open();
            tutorialManager.SetCollidersEnabled(true);
            levelGuiManager.IteractionLocked = false;


            levelGuiManager.LevelView.OnEnemyKilled = null;
            levelGuiManager.LevelView.OnSoldierFlagSet = null;

            // OnFinish runs last, after the colliders are re-enabled, and it stops the same
            // tutorialManager.
            OnFinish();
        }
    }
}
