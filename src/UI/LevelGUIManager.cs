/*
 * Runs the in-level HUD: Awake wires LevelView events (level change, cell and hero clicks, win,
 * lose, wave info, load finish) to handlers that open panels, dialogs and tutorial scenarios. Most
 * panel-showing paths call levelView.PauseGame. The matching resume is attached in
 * TryHideOpenedPanel and TryHideOpenedPopup as an OnClose handler on the last remaining panel, and
 * only while neither the build nor the confirm-build panel is visible. The build, confirm-build
 * and buff panels are swapped through OnClose callbacks, so one panel's close animation finishes
 * before the next one opens. Quitting, winning and losing all run PlayCloseAnim, which switches
 * back to map music and closes whichever of those panels is active.
 */
using System.Linq;
using UI.Tutorial;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class LevelGUIManager : BaseGUIManager
    {
        [SerializeField] private LevelView levelView;
        [SerializeField] private BuffPanel buffPanel;
        [SerializeField] private StatsPanel statsPanel;
        [SerializeField] private ProgressBarPanel progressBarPanel;
        [SerializeField] private HeroIconPanel heroIconPanel;
        [SerializeField] private Button exitButton;
        [SerializeField] private BuildPanel buildPanel;
        [SerializeField] private ConfirmBuildPanel confirmBuildPanel;

        /// <summary>
        /// Set when the first loss shows the last-chance panel, so a second loss goes straight to
        /// the lose panel; nothing in this class clears it.
        /// </summary>
        private bool lastChanceUsed;

        public LevelView LevelView
        {
            get { return levelView; }
        }

        public BuffPanel BuffPanel
        {
            get { return buffPanel; }
        }

        public BuildPanel BuildPanel
        {
            get { return buildPanel; }
        }

        public ConfirmBuildPanel ConfirmBuildPanel
        {
            get { return confirmBuildPanel; }
        }

        public Button ExitButton
        {
            get { return exitButton; }
        }

        public StatsPanel StatsPanel
        {
            get { return statsPanel; }
        }

        public ProgressBarPanel ProgressBarPanel
        {
            get { return progressBarPanel; }
        }

        /// <summary>
        /// When true, TryHideOpenedPanel may close panels even after the level has finished; the
        /// win handler raises it while a post-level dialog is open.
        /// </summary>
        public bool NeedForceCloseOpenedPanel { get; set; }
        /// <summary>
        /// Read only by OnApplicationPause: the pause panel is shown on resume only when this is
        /// true.
        /// </summary>
        public bool NeedPause { get; set; }

        protected override void Awake()
        {
            DebugLogger.StartTracking("Level");
            SoundView.Instance.BattleMusic();
            base.Awake();
            // The stats panel is loaded first, so it subscribes to levelView's money, health and
            // wave events alongside the handlers below.
            statsPanel.Load(levelView);
            levelView.OnLevelChange += OnLevelChange;
            levelView.OnCellClick += OnCellClick;
            levelView.Layers.hero.OnHeroViewClick += OnHeroClick;
            // On a win, an unseen post-level dialog is shown first. The win panel opens one frame
            // after that dialog closes, and NeedForceCloseOpenedPanel stays raised meanwhile so
            // the dialog can be hidden although the level is finished.
            levelView.OnLevelWin += () =>
            {
                var level = LocationData.GetLocationByLevel(levelView.Model.data.id);
                var player = Main.Instance.player;
                if (level.postDialogId > 0 && !player.Model.IsDialogShown(level.postDialogId))
                {
                    var dialog = ShowDialogPanel(level.postDialogId);
                    NeedForceCloseOpenedPanel = true;
                    dialog.OnClose += () =>
                    {
                        NeedForceCloseOpenedPanel = false;
						this.InvokeAfterWaitFrame(ShowWinLevelPanel, 1);
                    };
                }
                else
                {
                    ShowWinLevelPanel();
                }
            };
            levelView.OnCurrentWaveInfoChange += TryShowWaveDialog;
            // The first loss offers a last chance unless ControlData reports one is already
            // active. A later loss, or a loss while it is active, shows the lose panel.
            levelView.OnLevelLose += (wavesCount, enemyCount) =>
            {
                if (ControlData.instance.isLastChanceActive || lastChanceUsed)
                {
                    ShowLoseLevelPanel();
                }
                else
                {
                    ShowLastChancePanel(wavesCount, enemyCount);
                    lastChanceUsed = true;
                }
            };
            levelView.OnCompleteAchievement += (id) => { ShowNotification(id); };
            exitButton.onClick.AddListener(OnExitButtonClick);
            // For the first four listed level ids the tutorial scenario starts right after
            // loading. Levels 38 and 40 instead subscribe to next-wave updates and start it when
            // wave number 2 is reported.
            levelView.OnLoadFinish += () =>
            {
                if (levelView.Model.data.id == 32
                    || levelView.Model.data.id == 33
                    || levelView.Model.data.id == 34
                    || levelView.Model.data.id == 36)
                {
                    ScenarioFactory.TryStart(this);
                }
                else if (levelView.Model.data.id == 38)
                {
                    levelView.OnNextWaveInfoChange += TryStartTutorialScenarioBeforeSecondWave;
                }
                else if (levelView.Model.data.id == 40)
                {
                    levelView.OnNextWaveInfoChange += TryStartTutorialScenarioBeforeFirstWave;
                }
            };
            // Each time the manager opens, an unseen pre-level dialog for this location is shown,
            // which also pauses through the ShowDialogPanel override.
            OnOpen += () =>
            {
                var level = LocationData.GetLocationByLevel(levelView.Model.data.id);
                var player = Main.Instance.player;
                if (level.preDialogId > 0 && !player.Model.IsDialogShown(level.preDialogId))
                {
                    ShowDialogPanel(level.preDialogId);
                }
            };
            OnClose += StopAllCoroutines;
        }

        private void OnDestroy()
        {
            DebugLogger.FinishTracking("Level");
        }

        /// <summary>
        /// Starts the scenario on the first update reporting wave number 2, whatever its timer,
        /// then unsubscribes so it runs once.
        /// </summary>
        private void TryStartTutorialScenarioBeforeFirstWave(WaveModel waveModel, float nextWaveTimer)
        {
            if (waveModel.number == 2)
            {
                levelView.OnNextWaveInfoChange -= TryStartTutorialScenarioBeforeFirstWave;
                ScenarioFactory.TryStart(this);
            }
        }

        /// <summary>
        /// Like the handler above but also needs a positive timer: an update for wave 2 with timer
        /// 0 is ignored and the subscription stays.
        /// </summary>
        private void TryStartTutorialScenarioBeforeSecondWave(WaveModel waveModel, float nextWaveTimer)
        {
            if (nextWaveTimer > 0 && waveModel.number == 2)
            {
                levelView.OnNextWaveInfoChange -= TryStartTutorialScenarioBeforeSecondWave;
                ScenarioFactory.TryStart(this);
            }
        }

        /// <summary>
        /// Acts only when the app returns to the foreground (pauseStatus false), never when it goes
        /// to the background.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                return;
            }

            // No pause panel for a missing or finished level, during a tutorial scenario, or when
            // NeedPause is off.
            if ((levelView == null) || levelView.IsLevelFinished || TutorialScenarios != null || !NeedPause)
            {
                return;
            }

            // Avoids stacking a second options panel when one is already on top.
            if (openedPanel.Count > 0 && openedPanel.Last() is OptionsPanel)
            {
                return;
            }

            ShowPauseLevelPanel();
        }

        /// <summary>
        /// Closes the build panel if it is visible, otherwise animates the buff panel out; the
        /// confirm panel is closed independently.
        /// </summary>
        public override void PlayCloseAnim()
        {
            SoundView.Instance.MapMusic();
            base.PlayCloseAnim();
            if (BuildPanel.gameObject.activeInHierarchy)
            {
                BuildPanel.Close();
            }
            else
            {
                buffPanel.PlayCloseAnim();
            }

            if (ConfirmBuildPanel.gameObject.activeInHierarchy)
            {
                ConfirmBuildPanel.Close();
            }
        }

        public override bool TryHideOpenedPanel()
        {
            // Once the level is finished, panels stay open unless NeedForceCloseOpenedPanel is
            // set, so the back button cannot dismiss the win or lose panel.
            if (levelView.IsLevelFinished && !NeedForceCloseOpenedPanel)
            {
                return false;
            }

            // Closing the last panel resumes the game. While a build or confirm panel is visible
            // the game stays paused, as ShowTowerBuildPanel left it; the handler is attached
            // before the base class closes the panel.
            if (openedPanel.Count == 1 && !confirmBuildPanel.gameObject.activeInHierarchy &&
                !buildPanel.gameObject.activeInHierarchy)
            {
                openedPanel.Last().OnClose += levelView.UnPauseGame;
            }

            return base.TryHideOpenedPanel();
        }

        /// <summary>
        /// During a tutorial this closes a top dialog and breaks the scenario. Otherwise it hides
        /// the top panel if it can, and it opens the pause panel only on an unfinished level with
        /// nothing to hide.
        /// </summary>
        public override void OnBackClick()
        {
            if (TutorialScenarios != null)
            {
                if (openedPanel.Count > 0 && openedPanel.Last() is DialogPanel)
                {
                    TryHideOpenedPanel();
                }

                TutorialScenarios.Break();
                return;
            }

            if (IteractionLocked)
            {
                return;
            }

            if (TryHideOpenedPanel())
            {
                return;
            }

            if (levelView.IsLevelFinished)
            {
                return;
            }

            ShowPauseLevelPanel();
            // The build panel gives way to the buff panel and the confirm panel closes, so only
            // the pause menu stays interactive; buff selection is then cleared with null.
            if (BuildPanel.gameObject.activeInHierarchy)
            {
                BuildPanel.Close();
                BuffPanel.Open();
            }

            if (ConfirmBuildPanel.gameObject.activeInHierarchy)
            {
                ConfirmBuildPanel.Close();
            }

            buffPanel.ShowBuffSelect(null);
        }

        public override void OnQuitClick()
        {
            if (IteractionLocked)
            {
                return;
            }

            TryHideOpenedPanel();
            // Ties the map scene load to this manager's OnClose, so the scene changes after the
            // close sequence that PlayCloseAnim starts.
            OnClose += Main.Instance.LoadMapScene;
            PlayCloseAnim();
        }

        public override bool TryHideOpenedPopup()
        {
            // Same resume rule as TryHideOpenedPanel, applied to the last popup on the popup
            // stack.
            if (OpenedPopupManager.Count == 1 && !confirmBuildPanel.gameObject.activeInHierarchy &&
                !buildPanel.gameObject.activeInHierarchy)
            {
                OpenedPopupManager.Last().CurrentPanel.OnClose += levelView.UnPauseGame;
            }

            return base.TryHideOpenedPopup();
        }

        private void TryShowWaveDialog(WaveModel currentWaveModel)
        {
            var player = Main.Instance.player;
            // Nothing is shown for null wave info, for a dialog id of 0 or less, or for a dialog
            // the player has already seen.
            if (currentWaveModel != null && currentWaveModel.data.dialogId > 0 &&
                !player.Model.IsDialogShown(currentWaveModel.data.dialogId))
            {
                ShowDialogPanel(currentWaveModel.data.dialogId);
            }
        }

        private void OnLevelChange(string levelTitle, string levelDescription)
        {
            // Buff and speed panels are reloaded on each level change. With no hero on the level,
            // the hero icon is hidden and no listener is added.
            buffPanel.Load(levelView, this);
            progressBarPanel.Load(this);
            if (levelView.Layers.hero.HeroView == null)
            {
                heroIconPanel.gameObject.SetActive(false);
                return;
            }

            heroIconPanel.Load(levelView);
            if (heroIconPanel.HeroBtn != null)
            {
                heroIconPanel.HeroBtn.onClick.AddListener(OnIconHeroClick);
            }
        }

        private void OnExitButtonClick()
        {
            if (IteractionLocked)
            {
                return;
            }

            ShowPauseLevelPanel();
        }

        public void OnCellClick(CellView cellView)
        {
            // The buff panel closes first. If TryShowBuffArea takes the click (with OnApplyBuff as
            // its callback) nothing else happens, and the interaction lock is checked only after
            // that.
            buffPanel.CloseBuffPanel();
            if (levelView.TryShowBuffArea(cellView, OnApplyBuff))
            {
                return;
            }

            if (IteractionLocked)
            {
                return;
            }

            // Toggles per cell: clicking buildable cell A opens its panel and records A, clicking
            // A again hides it because towerBuildPanelCell equals A, and clicking buildable B
            // switches to B.
            if (cellView.model.canBuild && towerBuildPanelCell != cellView)
            {
                ShowTowerBuildPanel(cellView);
            }
            else
            {
                HideTowerBuildPanel();
            }
        }

        private void OnApplyBuff()
        {
            levelView.HideCross();
            buffPanel.OnApplyBuff();
        }

        private void OnHeroClick(HeroView heroView, CellView cellView)
        {
            // If TryShowBuffArea does not take the click, the hero is selected and flagged, the
            // same as OnIconHeroClick does from the icon.
            if (!levelView.TryShowBuffArea(cellView, OnHeroMove))
            {
                levelView.ShowHeroSelect(heroView);
                levelView.Layers.hero.NeedSetFlagForHero = true;
            }
        }

        private void OnHeroMove()
        {
            levelView.HideCross();
        }

        private void OnIconHeroClick()
        {
            var heroView = levelView.Layers.hero.HeroView;
            levelView.ShowHeroSelect(heroView);
            levelView.Layers.hero.NeedSetFlagForHero = true;
        }

        /// <summary>
        /// Cell whose build or confirm panel is showing; HideTowerBuildPanel clears it, so the next
        /// click on that cell reopens the panel.
        /// </summary>
        private CellView towerBuildPanelCell;

        private void ShowTowerBuildPanel(CellView cellView)
        {
            levelView.PauseGame();
            // The game is paused before the tower on the cell is looked up at the view's current
            // local time.
            var currentTower = cellView.model[cellView.levelView.LocalTime];
            towerBuildPanelCell = cellView;
            if (currentTower == null)
            {
                // Empty cell: the build panel is loaded now but shown only from the buff panel's
                // OnClose, after its close animation, and not if the level finished in the
                // meantime.
                if (ConfirmBuildPanel.gameObject.activeInHierarchy)
                {
                    ConfirmBuildPanel.Close();
                }

                BuildPanel.Load(cellView, this);
                buffPanel.OnClose += () =>
                {
                    if (levelView.IsLevelFinished)
                    {
                        return;
                    }

                    BuildPanel.gameObject.SetActive(true);
                    BuildPanel.PlayOpenAnim();
                };
                buffPanel.PlayCloseAnim();
            }
            else
            {
                // Occupied cell: the build panel gives way to the buff panel, and the confirm
                // panel is loaded with the tower's data and stage.
                if (BuildPanel.gameObject.activeInHierarchy)
                {
                    BuildPanel.OnClose += () => { buffPanel.PlayOpenAnim(); };
                    BuildPanel.Close();
                }

                if (ConfirmBuildPanel.gameObject.activeInHierarchy)
                {
                    // The confirm panel is reloaded for the new cell after its own
                    // OnClose fires.
                    ConfirmBuildPanel.OnClose += () =>
                    {
                        ConfirmBuildPanel.Load(cellView, this, currentTower.data, currentTower.stageNum);
                    };
                    ConfirmBuildPanel.Close();
                }
                else
                {
                    ConfirmBuildPanel.Load(cellView, this, currentTower.data, currentTower.stageNum);
                }
            }
        }

        public void HideTowerBuildPanel()
        {
            // Clearing the cell first lets the next click on it open the panel again; the buff
            // panel returns after the build panel's close.
            towerBuildPanelCell = null;
            if (BuildPanel.gameObject.activeInHierarchy)
            {
                BuildPanel.OnClose += () => { buffPanel.PlayOpenAnim(); };
                BuildPanel.Close();
            }

            if (ConfirmBuildPanel.gameObject.activeInHierarchy)
            {
                ConfirmBuildPanel.Close();
            }
        }

        public void ShowPauseLevelPanel()
        {
            if (IteractionLocked)
            {
                return;
            }

            // Opens the options panel and then pauses; does nothing while interaction is locked.
            OpenPanel<OptionsPanel>("GUI/LevelOptionsPanel")
                .Load(this);
            levelView.PauseGame();
        }

        private void ShowLastChancePanel(int wavesCount, int enemyCount)
        {
            if (IteractionLocked)
            {
                return;
            }

            // Hides the HUD, shows the panel with the wave and enemy counts, pauses, and disables
            // the camera component.
            PlayCloseAnim();
            OpenPanel<LastChancePanel>("GUI/LastChancePanel")
                .Load(this, wavesCount, enemyCount);
            levelView.PauseGame();
            levelView.Layers.camera.enabled = false;
        }

        public override DialogPanel ShowDialogPanel(int id, bool closePrev = true, bool needSkipBtn = true,
            bool onTopPrev = false, bool onTopStartLevelPanel = false)
        {
            var result =
                base.ShowDialogPanel(id, closePrev, needSkipBtn, onTopPrev, onTopStartLevelPanel);
            // Every dialog opened through this manager pauses the level after the base class shows
            // it.
            levelView.PauseGame();
            return result;
        }

        public void ShowWinLevelPanel()
        {
            PlayCloseAnim();
            var level = levelView.Model;
            // Stores, for example, "12/20" for killed over total enemies, and the base health at
            // the current local time, truncated to int and color-tagged, over max HP.
            Main.Instance.KilledLastWin = string.Format("{0}/{1}", level.KilledCount, level.EnemyCount);
            Main.Instance.SavedLastWin = string.Format("<color=#80FF40FF>{0}</color>/{1}",
                (int) level.baseHealthHistory[levelView.LocalTime],
                level.data.baseMaxHp);
            OpenPanel<BaseWinPanel>("GUI/LevelWinPanel")
                .Load(this, false);
            levelView.PauseGame();
            levelView.Layers.camera.enabled = false;
        }

        public void ShowLoseLevelPanel()
        {
            // Same end-of-level sequence as the win panel: close the HUD, open the panel, pause,
            // disable the camera.
            PlayCloseAnim();
            OpenPanel<LoseLevelPanel>("GUI/LoseLevelPanel")
                .Load(levelView.Model, this);
            levelView.PauseGame();
            levelView.Layers.camera.enabled = false;
        }
    }
}
