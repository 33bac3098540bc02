/*
 * Drives a level tutorial that has the player move the hero by clicking cells. If the current hero
 * id is below 1, Start only registers the win hook and returns. Otherwise it shows a dialog, moves
 * the hero flag to the cell named by heroCellName, and unpauses the game. After the dialog closes,
 * the hero cell is highlighted. Clicking the hero then highlights a second named cell, and setting
 * a flag there ends the guidance. Each path ends in OnFinish, which saves the step only when the
 * level is won. Break unhooks both click handlers and stops the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Tutorial
{
    public class NinthLevelScenario : BaseScenario
    {
        #region fields

        /// <summary>
        /// Name of the scene object found with GameObject.Find for both the flag move and the first
        /// highlight; it must match a CellView object.
        /// </summary>
        private const string heroCellName = "x 7 y 9";

        private readonly int[] dialogIds = { 112 };

        #endregion

        private LevelView levelView
        {
            get { return levelGuiManager.LevelView; }
        }

        private LevelGUIManager levelGuiManager;
        private DialogPanel dialogPanel;
        private Panel tutorialManager;

        public override void Start(BaseGUIManager manager)
        {
            levelGuiManager = (LevelGUIManager)manager;

            Step = 45;

            // A hero id below 1 skips all guidance, but the step is still saved on a later win
            // through OnFinish.
            if (Main.Instance.player.Model.currentHeroId < 1)
            {
                OnFinish();
                return;
            }

            dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[0]);

            var hero = GameObject.Find(heroCellName).GetComponent<CellView>();

            levelView.Controller.MoveHeroFlag(levelView.LocalTime, levelView.ToModel(hero.transform.position));

            // The game is unpaused here; Panel.Show pauses it again one frame after it highlights
            // a cell.
            levelView.UnPauseGame();

            dialogPanel.OnClose += delegate {
                tutorialManager = Panel.Show(levelGuiManager, GameObject.Find(heroCellName));
                levelView.Layers.hero.OnHeroViewClick += OnFirstCellClick;
            };
        }

        public override void Break()
        {
            base.Break();

            // Removing a handler that was never added does nothing for C# events, so Break is
            // correct at any stage of the flow.
            levelView.Layers.hero.OnHeroViewClick -= OnFirstCellClick;
            levelView.OnHeroSetFlag -= OnSecondCellClick;
            if (tutorialManager != null)
            {
                tutorialManager.Stop();
            }

            OnFinish();
        }

        private void OnFirstCellClick(HeroView HeroView, CellView cellView)
        {
            LogStep();
            levelView.Layers.hero.OnHeroViewClick -= OnFirstCellClick;
            // The second target is another cell looked up by name; OnSecondCellClick fires when
            // the hero's flag is set, wherever it is placed.
            tutorialManager = Panel.Show(levelGuiManager, GameObject.Find("x 3 y 8"));
            levelView.OnHeroSetFlag += OnSecondCellClick;
        }

        private void OnSecondCellClick()
        {
            LogStep();
            levelView.OnHeroSetFlag -= OnSecondCellClick;
            if (tutorialManager != null)
            {
                tutorialManager.Stop();
            }
            OnFinish();
        }

        private void OnFinish()
        {
            // Saving waits for OnLevelWin, so leaving or losing the level does not mark the step
            // complete.
            levelView.OnLevelWin += delegate
            {
                Main.Instance.player.SaveCompleteScenario(ScenarioFactory.NinthLevel);
            };
        }

        private void AssertPossibility()
        {
            foreach (var dialogId in dialogIds)
            {
                Debug.AssertFormat(DialogData.itemDic.ContainsKey(dialogId), "В админке не хватает диалога {0} для туториала", dialogId);
            }
        }
    }
}
