/*
 * Walks the player through buying one market item. One frame after the market opens, the item at
 * index 10 has its shown price set to "0" and is highlighted. Clicking the item moves the
 * highlight to the buy panel's buy button. Clicking that stops the tutorial, saves the step and
 * shows a dialog. Closing the dialog plays the market's close animation and closes the navigation
 * panel's left part. Once the market reports it has closed, a fixed level scene is loaded in
 * gameplay mode with the player's current hero.
 */
using UnityEngine;

namespace UI.Tutorial
{
    public class MarketSceneScenario : BaseScenario
    {
        #region fields

        private readonly int[] dialogIds = { 17 };

        #endregion

        public override void Start(BaseGUIManager manager)
        {
            Debug.LogFormat("MarketSceneScenario start");
            base.Start(manager);
            MarketGUIManager guiManager = (MarketGUIManager) manager;
            AssertPossibility();

            Step = 37;

            guiManager.OnOpen += () =>
            {
                // Items is read one frame after OnOpen. It must then hold at least 11 entries, or
                // the index 10 lookup throws.
                guiManager.InvokeAfterWaitFrame(() =>
                {
                    MarketGUIItem item = guiManager.Items[10];
                    // Only the label text is set to "0" here.
                    item.CurrencyPrice.text = "0";
                    Panel tutorialManager = Panel.Show(guiManager, item.gameObject);
                    tutorialManager.ShowSelect(item.transform.position);
                    tutorialManager.SetUIObjectOnTopOfSwf(item.gameObject);
                    // AddListener keeps the item's existing click listeners, so its normal
                    // behaviour still runs alongside this tutorial step.
                    item.Button.onClick.AddListener(() =>
                    {
                        LogStep();
                        // Show returns the same singleton overlay, so reassigning tutorialManager
                        // moves the highlight instead of creating a second panel.
                        tutorialManager = Panel.Show(guiManager, guiManager.BuyPanel.BuyBtn.gameObject);
                        tutorialManager.ShowSelect(guiManager.BuyPanel.BuyBtn.transform.position);
                        tutorialManager.SetUIObjectOnTopOfSwf(guiManager.BuyPanel.BuyBtn.gameObject);
                        guiManager.BuyPanel.BuyBtn.onClick.AddListener(() =>
                        {
                            LogStep();

                            if (tutorialManager != null)
                            {
                                tutorialManager.Stop();
                            }

                            Main.Instance.player.SaveCompleteScenario(ScenarioFactory.MarketScene);
                            DialogPanel dialog = guiManager.ShowDialogPanel(dialogIds[0]);
                            dialog.OnClose += () =>
                            {
                                // The level load is hooked to OnClose before the close animation
                                // starts.
                                guiManager.OnClose += () =>
                                {
                                    Main.Instance.LoadLevelScene(38, LevelModel.PlayMode.GamePlay, Main.Instance.player.Model.currentHeroId);
                                };

                                guiManager.PlayCloseAnim();
                                guiManager.NavigationPanel.LeftPart.Close();
                            };
                        });
                    });
                });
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
    }
}
