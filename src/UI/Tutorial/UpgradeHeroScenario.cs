/*
 * Guides the player through the hero screen step by step. It highlights tab 2, shows a dialog,
 * highlights ability item 1, and then highlights the ability panel's open button. Each highlight
 * is created inside the previous step's click or close handler, and tutorialManager is reassigned
 * each time. Currency and settings buttons are disabled, as is page scrolling on every tab that
 * has a PageScroll. The final dialog's close calls OnFinish, which saves completion, detaches the
 * scenario, and loads the map after the screen closes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Tutorial
{
    using ScreenWithTabAndScrollablePages;
    using ScreenWithTabAndScrollablePages.Hero;

    public class UpgradeHeroScenario : BaseScenario
    {
        readonly int[] dialogIds = { 142, 143 };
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
            // Tabs without a PageScroll are skipped, so only existing scrollers are disabled.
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
                // The highlight panel is created when the screen opens, but its selection marker
                // is placed a frame later.
                tutorialManager = Panel.Show(guiManager, guiManager.tabList[2].gameObject, false);
                // Ждем кадр, чтоб нормально отразилась эта вкладка после открытия панели
                guiManager.InvokeAfterWaitFrame(delegate
                {
                    tutorialManager.ShowSelect(guiManager.tabList[2].Button.transform.position, 1f, swfEffectZOrder, false, true);
                });
                guiManager.tabList[2].Button.onClick.AddListener(delegate
                {
                    tutorialManager.Hide();
                    dialogPanel = guiManager.ShowDialogPanel(dialogIds[0], true);
                    dialogPanel.OnClose += delegate
                    {
                        // The panel is searched for only after the first dialog closes;
                        // FindObjectOfType returns null if no active AbilityPanel exists.
                        var abilityPanel = Object.FindObjectOfType<AbilityPanel>();
                        tutorialManager = Panel.Show(guiManager, abilityPanel.ItemList[1].Btn.gameObject, false, 1f);
                        tutorialManager.ShowSelect(abilityPanel.ItemList[1].Btn.transform.position, 1f,
                            swfEffectZOrder, false, true, 180f);
                        abilityPanel.ItemList[1].Btn.onClick.AddListener(delegate
                        {
                            tutorialManager.Hide();
                            // The highlight for the open button is created on the frame after the
                            // ability item click, not in the click itself.
                            guiManager.InvokeAfterWaitFrame(delegate
                            {
                                tutorialManager = Panel.Show(guiManager, abilityPanel.OpenBtn.gameObject, false);
                                tutorialManager.ShowSelect(abilityPanel.OpenBtn.transform.position, 1f,
                                    swfEffectZOrder, false, true);
                                abilityPanel.OpenBtn.onClick.AddListener(delegate
                                {
                                    tutorialManager.Hide();
                                    dialogPanel = guiManager.ShowDialogPanel(dialogIds[1], true);
                                    dialogPanel.OnClose += delegate
                                    {
                                        OnFinish();
                                    };
                                });
                            });
                        });
                    };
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

        private void OnFinish()
        {
            if (tutorialManager != null)
            {
                tutorialManager.Stop();
            }
            // Completion is saved before the close animation starts.
            Main.Instance.player.SaveCompleteScenario("UpgradeHeroScene");
            guiManager.TutorialScenarios = null;
            // Subscribed before PlayCloseAnim so the map loads when the close event fires.
            guiManager.OnClose += delegate
            {
                Main.Instance.LoadMapScene();
            };
            guiManager.PlayCloseAnim();
        }
    }
}
