/*
 * Runs the upgrade-screen tutorial. It disables the currency and settings buttons and tab page
 * scrolling, then shows a dialog when the screen opens. When the dialog closes, it waits ten
 * frames and highlights the first scroll item of the selected tab at 1.5 scale. Clicking that item
 * stops the highlight and detaches the scenario; unlike the other scenarios, it neither saves
 * completion nor leaves the screen.
 */
using UnityEngine;

namespace UI.Tutorial
{
    using ScreenWithTabAndScrollablePages;
    using System.Linq;

    public class UpgradeSceneScenario : BaseScenario
    {
        readonly int[] dialogIds = { 133 };
        private BaseTabManager guiManager;
        private DialogPanel dialogPanel;
        private Panel tutorialManager;
        private readonly float swfEffectZOrder = -10000;

        public override void Start(BaseGUIManager manager)
        {
            base.Start(manager);
            guiManager = (BaseTabManager)manager;
            guiManager.NavigationPanel.GoldCurrencyBtn.enabled = false;
            guiManager.NavigationPanel.GemCurrencyBtn.enabled = false;
            guiManager.NavigationPanel.SettingsBtn.enabled = false;
            foreach (var tab in guiManager.tabList)
            {
                if (tab.PageScroll != null)
                {
                    tab.PageScroll.enabled = false;
                }
            }
            Step = 14;
            AssertPossibility();
            guiManager.OnOpen += delegate
            {
                dialogPanel = guiManager.ShowDialogPanel(dialogIds[0], true);
                dialogPanel.OnClose += delegate
                {
                    // Сайта пушка
                    var saltCatapultItem = guiManager.SelectedTab.ScrollItems.Values.First();
                    // Ждем 10 кадров, чтоб появился анимационный клон иконки улучшения
                    guiManager.InvokeAfterWaitFrame(delegate
                    {
                        tutorialManager = Panel.Show(guiManager, saltCatapultItem.gameObject, true, 1.5f);
                        tutorialManager.ShowSelect(saltCatapultItem.transform.position, 1.5f,
                            swfEffectZOrder, false, true);
                        // The tutorial ends on this item's own click event rather than on a Button
                        // listener.
                        saltCatapultItem.onClick += delegate
                        {
                            OnFinish();
                        };
                    }, 10);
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
