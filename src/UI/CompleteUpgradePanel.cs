/*
 * Shows a confirm panel for finishing an upgrade early with hard currency, whose shown price is
 * updated on each tick of the upgrade page's progress bar. Load lifts the gold and gem navigation
 * buttons above other UI by adding sorting canvases with raycasters. It then subscribes to the
 * selected upgrade page's tick and finish events, and registers an OnClose handler that detaches
 * the tick and destroys those added components. The buy button checks the player's hard balance
 * against the last ticked amount, then either opens an alert or completes the unlock for the tower
 * or buff data.
 */
using System;
using UI;
using UI.ScreenWithTabAndScrollablePages.Upgrade;
using UI.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CompleteUpgradePanel : BasePanel
    {
        [SerializeField] private Text currency;
        [SerializeField] private CurrencyIconLoader currencyIcon;
        [SerializeField] private Button buyBtn;
        [SerializeField] private Button closeBtn;

        public Button BuyBtn => buyBtn;
        
        /// <summary>
        /// Set by each progress-bar tick and read by the buy button's balance check.
        /// </summary>
        private int currentCompleteHardCount;
        private UpgradeSceneScenario _tutorial;
        public void Load(UpgradeData data, BaseGUIManager manager, string completeUpgradeHardCount, Action onSucces = null)
        {
            _tutorial = manager.TutorialScenarios as UpgradeSceneScenario;
            // A Canvas with overrideSorting and order 11 draws the currency buttons' parent above
            // UI with lower order. The GraphicRaycaster lets those buttons still receive clicks on
            // their own canvas.
            var goldCanvas = manager.NavigationPanel.GoldCurrencyBtn.transform.parent.gameObject.AddComponent<Canvas>();
            goldCanvas.overrideSorting = true;
            goldCanvas.sortingLayerName = "UI";
            goldCanvas.sortingOrder = 11;
            var goldRaycaster = goldCanvas.gameObject.AddComponent<GraphicRaycaster>();
            var gemCanvas = manager.NavigationPanel.GemCurrencyBtn.transform.parent.gameObject.AddComponent<Canvas>();
            gemCanvas.overrideSorting = true;
            gemCanvas.sortingLayerName = "UI";
            gemCanvas.sortingOrder = 11;
            var gemRaycaster = gemCanvas.gameObject.AddComponent<GraphicRaycaster>();
            // The explicit cast throws if manager is not a BaseTabManager, and the as cast yields
            // null if the selected page is not an UpgradePanel.
            var panel = ((UI.ScreenWithTabAndScrollablePages.BaseTabManager)manager).SelectedTab.PageTabPanel as UI.ScreenWithTabAndScrollablePages.Upgrade.UpgradePanel;
            currencyIcon.Show(2, completeUpgradeHardCount, currency);
            // Held in a local so that the same delegate instance can be removed in OnClose.
            Action<int> OnProgressBarTick = hardCount =>
            {
                currentCompleteHardCount = hardCount;
                currencyIcon.Show(2, hardCount.ToString(), currency);
            };
            panel.OnProgressBarTick += OnProgressBarTick;
            panel.OnProgressBarFinish += () => manager.TryHideOpenedPanel();
            // Raycasters are destroyed before their canvases because GraphicRaycaster requires a
            // Canvas on the same object.
            OnClose += () =>
            {
                panel.OnProgressBarTick -= OnProgressBarTick;
                Destroy(goldRaycaster);
                Destroy(gemRaycaster);
                Destroy(goldCanvas);
                Destroy(gemCanvas);
            };
            // Cleared first so that loading the panel again does not stack earlier click handlers.
            buyBtn.onClick.RemoveAllListeners();
            buyBtn.onClick.AddListener(() =>
            {
                SoundView.Instance.ButtonClick();
                // When the balance is short, an UpgradeAlert for the same data opens and this
                // panel stays open.
                if (!Main.Instance.player.Model.EnougthHard(currentCompleteHardCount))
                {
                    manager.OpenPanel<UpgradeAlert>("GUI/UpgradeAlert").Load(data, manager);
                    return;
                }
                // Tower data takes precedence, and buff data is tried only when towerData is null.
                // The tower call also passes whether a tutorial scenario is active. onSucces runs
                // only when CompleteUnlock returns true.
                if (data.towerData != null)
                {
                    if (Main.Instance.player.CompleteUnlock(data.towerData, _tutorial !=null) && onSucces != null)
                        onSucces();
                } else
                    if (data.buffData != null)
                        if (Main.Instance.player.CompleteUnlock(data.buffData) && onSucces !=null)
                            onSucces();
                // Reached after any completion attempt, whether or not it succeeded.
                manager.TryHideOpenedPanel();
            });
            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(() => manager.TryHideOpenedPanel());
        }
    }
}
