/*
 * Runs the fifth-level tutorial for the HollyBooze buff. On open it shows the first dialog and
 * starts a coroutine that waits until an enemy of type 2 has lived longer than five seconds, then
 * highlights the buff item. Pressing the buff hides the highlight, moves the camera and highlights
 * a target cell, and the next cell click finishes the tutorial. Winning swaps the win handler for
 * a second dialog that precedes the win panel, losing stops any highlight, and Break undoes
 * whichever stage was reached.
 */
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using UI.Tutorial;
using UnityEngine;

namespace UI.Tutorial
{
    /// <summary>
    /// Сценарий 5 уровня. Баф святая бражка
    /// </summary>
    public class FifthLevelScenario : BaseScenario
    {
        private readonly int[] dialogIds = new[] { 14, 15 };
        private const string cellName = "x 1 y 12";
        private const float enemyWaitTime = 5f;

        private LevelGUIManager levelGuiManager;
        private Panel tutorialManager;
        private DialogPanel dialogPanel;
        private UnityEngine.Events.UnityAction onBuffItemClick;
        private IEnumerator waitEnemyCrtn;
        private GameObject cellObj;

        public FifthLevelScenario()
        { }

        public override void Start(BaseGUIManager manager)
        {
            levelGuiManager = (LevelGUIManager)manager;
            // The cell is found by its scene object name and is highlighted after the camera move.
            cellObj = GameObject.Find(cellName);
            // This is the first value for LogStep, so the buff press logs 35 and the cell click
            // logs 36.
            Step = 35;
            // This call must follow the assignment of levelGuiManager, because the checks
            // dereference it.
            AssertPossibility();

            manager.OnOpen += () =>
            {
                dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[0], true);

                waitEnemyCrtn = WaitEnemyCrtn();
                levelGuiManager.StartCoroutine(waitEnemyCrtn);

                // The assignment below replaces any existing win callback, so the win panel is
                // shown only after the second dialog closes.
                levelGuiManager.LevelView.OnLevelWin = null;
                levelGuiManager.LevelView.OnLevelWin = () =>
                {
                    Main.Instance.player.SaveCompleteScenario("FifthLevel");
                    dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[1], true);
                    // The flag stays true while this dialog is on screen and is reset in its close
                    // handler, before the win panel is queued a frame later.
                    levelGuiManager.NeedForceCloseOpenedPanel = true;
                    dialogPanel.OnClose += () =>
                    {
                        levelGuiManager.NeedForceCloseOpenedPanel = false;
                        levelGuiManager.InvokeAfterWaitFrame(levelGuiManager.ShowWinLevelPanel);
                    };
                };

                levelGuiManager.LevelView.OnLevelLose += (g, f) =>
                {
                    if (tutorialManager != null)
                    {
                        Panel.SetUICollidersEnabled(true);
                        tutorialManager.Stop();
                    }
                };
            };
        }

        private void AssertPossibility()
        {
            foreach (var id in dialogIds)
            {
                Debug.AssertFormat(DialogData.itemDic.ContainsKey(id), "В админке не хватает диалога {0} для туториала", id);
            }

            // This check is deferred to the buff panel's OnOpen, so the item list is checked when
            // the panel opens rather than during Start.
            levelGuiManager.BuffPanel.OnOpen += () =>
            {
                Debug.AssertFormat(levelGuiManager.BuffPanel.ItemList.Any(f=>f.data.id == BuffTypeData.HollyBooze[0]), "В панели бафов нет бафа Святая бражка id {0} для туториала", BuffTypeData.HollyBooze[0]);
            };

            Debug.AssertFormat(levelGuiManager.LevelView.Model.data.enemyList.FirstOrDefault(f => f.typeData.id == 2) != null, "На уровне нет нужного врага id {0} для туториала", 2);

            var locationData = LocationData.GetLocationByLevel(36);
            // Requires both dialog ids of the location for level 36 to be zero.
            Debug.AssertFormat(locationData.preDialogId == 0 && locationData.postDialogId == 0, "Нужно удалить preDialogId и iconData.postDialogId в LevelIcon. На локации {0} они захачены в туториале", LocationData.GetLocationByLevel(36).id);
        }

        public override void Break()
        {
            // A null highlight means the buff item was never shown, so only the enemy-wait
            // coroutine may still need stopping, and the screen is released from the tutorial as
            // Panel.Stop would do.
            if (tutorialManager == null)
            {
                if (waitEnemyCrtn != null)
                    levelGuiManager.StopCoroutine(waitEnemyCrtn);
                levelGuiManager.TutorialScenarios = null;
                return;
            }

            // From this point the buff highlight exists, so its click listener is detached and the
            // wait coroutine stopped before the highlight ends.
            base.Break();
            levelGuiManager.BuffPanel.ItemList.FirstOrDefault(f => f.data.id == BuffTypeData.HollyBooze[0]).Button.onClick.RemoveListener(onBuffItemClick);
            levelGuiManager.StopCoroutine(waitEnemyCrtn);
            OnFinish();
        }

        private IEnumerator WaitEnemyCrtn()
        {
            while (true)
            {
                var enemy = levelGuiManager.LevelView.Layers.enemy.ItemDic.Values.FirstOrDefault(f => f.Model.Data.id == 2);
                // For example, an enemy born at local time 3 triggers the highlight once LocalTime
                // passes 8; until then the loop re-checks at the end of each frame.
                if (enemy != null && levelGuiManager.LevelView.LocalTime - enemy.Model.BirthTime > enemyWaitTime)
                {
                    ShowBuffItem(levelGuiManager.BuffPanel.ItemList.FirstOrDefault(f => f.data.id == BuffTypeData.HollyBooze[0]));
                    break;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        private void ShowBuffItem(BuffItem buffItem)
        {
            // Clears any buff selection and ends every cooldown, so the highlighted buff can be
            // pressed at once.
            levelGuiManager.BuffPanel.ShowBuffSelect(null);
            foreach (var buff in levelGuiManager.BuffPanel.ItemList)
            {
                buff.BreakCooldown();
            }

            tutorialManager = Panel.Show(levelGuiManager, buffItem.gameObject, true);
            tutorialManager.ShowSelect(buffItem.transform.position, 1f, -10000, false, true, 0f, 0f);
            tutorialManager.SetUIObjectOnTopOfSwf(buffItem.gameObject);
            onBuffItemClick = () =>
            {
                LogStep();
                tutorialManager.Hide();
                // The listener removes itself inside its own handler, so a second press does not
                // repeat the camera move.
                buffItem.Button.onClick.RemoveListener(onBuffItemClick);

                // The camera move cannot be broken until it reaches its target, and the cell
                // highlight then appears in the finish callback.
                levelGuiManager.LevelView.Layers.camera.SetForceMovePositionY(15);
                levelGuiManager.LevelView.Layers.camera.CanBreakForceMove = false;

                levelGuiManager.LevelView.Layers.camera.onForceMovePositionFinish += () =>
                {
                    levelGuiManager.LevelView.Layers.camera.CanBreakForceMove = true;
                    tutorialManager = Panel.Show(levelGuiManager, cellObj, true);
                    tutorialManager.ShowSelect(cellObj.transform.position, 1f, -10000, false, false, 0f, 0f);
                    levelGuiManager.LevelView.OnCellClick += OnCellClick;
                };
            };
            buffItem.Button.onClick.AddListener(onBuffItemClick);
        }

        private void OnCellClick(CellView cellView)
        {
            LogStep();
            // Unsubscribing at once means only the first cell click advances the tutorial.
            levelGuiManager.LevelView.OnCellClick -= OnCellClick;
            OnFinish();
        }

        private void OnFinish()
        {
            // The highlight is null until the buff item is shown, so finishing before then does
            // nothing.
            if (tutorialManager != null)
                tutorialManager.Stop();
        }
    }
}
