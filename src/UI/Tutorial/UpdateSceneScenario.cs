/*
 * Runs the upgrade-screen tutorial. It disables the gold, gem and settings buttons, waits for the
 * screen to open, shows the first dialog, and highlights the upgrade button. If the player cannot
 * pay the next level's technology price, clicking the button just ends the tutorial and closes the
 * screen. Otherwise the click shows the second dialog, and closing that dialog does the same.
 */
using UnityEngine;

namespace UI.Tutorial
{
    public class UpdateSceneScenario : BaseScenario
    {
        readonly int[] dialogIds = { 134, 135 };
        private UpdateGUIManager guiManager;
        private DialogPanel dialogPanel;
        private Panel tutorialManager;
        /// <summary>
        /// Depth passed to ShowSelect for the highlight effect.
        /// </summary>
        private readonly float swfEffectZOrder = -10000;

        public override void Start(BaseGUIManager manager)
        {
            base.Start(manager);
            this.guiManager = (UpdateGUIManager)manager;
            guiManager.NavigationPanel.GoldCurrencyBtn.enabled = false;
            guiManager.NavigationPanel.GemCurrencyBtn.enabled = false;
            guiManager.NavigationPanel.SettingsBtn.enabled = false;
            Step = 14;
            AssertPossibility();
            guiManager.OnOpen += delegate
            {
                dialogPanel = guiManager.ShowDialogPanel(dialogIds[0], true);
                dialogPanel.OnClose += delegate
                {
                    tutorialManager = Panel.Show(guiManager, guiManager.UpdateGUIPanel.UpdateBtn.gameObject, true, 1f);
                    tutorialManager.ShowSelect(guiManager.UpdateGUIPanel.UpdateBtn.transform.position, 1f,
                        swfEffectZOrder, false, true, 180f);
                    if (!Main.Instance.player.Model.HasPrice(
                        guiManager.UpdateGUIPanel.data.NextLevel.technologyPrice.ResourceList, 1))
                    {
                        // Reports currencyDict entry 5, or 0 when that key is absent.
                        Debug.LogErrorFormat("Player has not enought money for upgrade tower in tutor. Tutor has broken. User has {0} gold", Main.Instance.player.Model.currencyDict.ContainsKey(5) ? Main.Instance.player.Model.currencyDict[5] : 0);
                        guiManager.UpdateGUIPanel.UpdateBtn.onClick.AddListener(delegate
                        {
                            OnFinish();
                            // LoadMapScene is subscribed before PlayCloseAnim so it is in place
                            // when the screen's close event fires.
                            guiManager.OnClose += Main.Instance.LoadMapScene;
                            guiManager.PlayCloseAnim();
                            guiManager.NavigationPanel.LeftPart.Close();
                        });
                        // Returning here skips the normal handler, so the second dialog never
                        // appears on this path.
                        return;
                    }
                    guiManager.UpdateGUIPanel.UpdateBtn.onClick.AddListener(delegate
                    {
                        tutorialManager.Hide();
                        LogStep();
                        dialogPanel = guiManager.ShowDialogPanel(dialogIds[1], true);
                        dialogPanel.OnClose += delegate
                        {
                            OnFinish();
                            guiManager.OnClose += Main.Instance.LoadMapScene;
                            guiManager.PlayCloseAnim();
                            guiManager.NavigationPanel.LeftPart.Close();
                        };
                    });
                };
            };
        }

        private void AssertPossibility()
        {
            foreach (var dialogId in dialogIds)
            {
                Debug.AssertFormat(DialogData.itemDic.ContainsKey(dialogId),
                    "В админке не хватает диалога {0} для туториала", dialogId);
            }
        }

        private void OnFinish()
        {
            if (tutorialManager != null)
            {
                tutorialManager.Stop();
            }
            // Clearing TutorialScenarios detaches this scenario from the manager.
            guiManager.TutorialScenarios = null;
        }
    }
}
