/*
 * Runs the bonus-scene tutorial. When the bonus screen opens, it highlights the Get button. The
 * first press marks the scenario complete, logs step 34, drops the highlight and shows a dialog
 * whose closing triggers the back action. If the button is inactive when the screen opens, the
 * scenario is marked complete and detached without showing anything. Break also marks completion,
 * stops any highlight and closes the screen with the map scene attached to its close event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UI.Tutorial
{
    /// <summary>
    /// Сценарий бонус сцены
    /// </summary>
    public class BonusSceneScenario : BaseScenario
    {
        private readonly int[] dialogIds = new[] { 111 };
        private float swfEffectZOrder = -10000;
        private float selectScale = 2f;
        private float panelUpdateAnimDuration = 0.5f;

        private UnityAction onGetClick;
        private DialogPanel dialogPanel;
        private BonusGUIManager guiManager;
        private Panel tutorialManager;

        public BonusSceneScenario()
        { }

        public override void Start(BaseGUIManager manager)
        {
            base.Start(manager);
            guiManager = (BonusGUIManager)manager;
            AssertPossibility();

            // This is the first value passed to LogStep, so the Get button press reports 34.
            Step = 34;
            guiManager.OnOpen += () =>
            {
                // An inactive button leaves nothing to point at, so the tutorial is ended at once
                // instead of highlighting a hidden object.
                if (guiManager.GetBtn.gameObject.activeInHierarchy == false)
                {
                    guiManager.TutorialScenarios = null;
                    Main.Instance.player.SaveCompleteScenario("BonusScene");
                    return;
                }

                tutorialManager = Panel.Show(guiManager, guiManager.GetBtn.gameObject);
                tutorialManager.ShowSelect(guiManager.GetBtn.transform.position, selectScale, swfEffectZOrder, true, true, 180);

                onGetClick = () =>
                {
                    Main.Instance.player.SaveCompleteScenario("BonusScene");
                    LogStep();
                    tutorialManager.Stop();

                    dialogPanel = guiManager.ShowDialogPanel(dialogIds[0], true);
                    dialogPanel.OnClose += () =>
                    {
                        guiManager.OnBackClick();
                    };
                };
                guiManager.GetBtn.onClick.AddListener(onGetClick);
            };
        }

        public override void Break()
        {
            base.Break();
            Main.Instance.player.SaveCompleteScenario("BonusScene");
            if (tutorialManager != null)
            {
                tutorialManager.Stop();
            }

            // The handler is subscribed before the close animation starts, so loading the map
            // scene is tied to the screen's close event.
            guiManager.OnClose += Main.Instance.LoadMapScene;
            guiManager.PlayCloseAnim();
        }

        private void AssertPossibility()
        {
            foreach (var id in dialogIds)
            {
                Debug.AssertFormat(DialogData.itemDic.ContainsKey(id), "В админке не хватает диалога {0} для туториала", id);
            }
        }
    }
}
