/*
 * Guides the player through buying and then selecting a hero on the hero screen. When the screen
 * opens and the buy button is inactive, the step is saved and detached without any highlight.
 * Otherwise the buy button is highlighted and, after a delay, marked with an oval marker. Clicking
 * buy moves the marker to the select button, and the panel's next update animation puts the
 * highlight on it. Clicking select stops the tutorial, saves the step, and makes a later update
 * animation run the back action. Each click handler is stored in a field so it can remove itself
 * from its button after one click.
 */
using UnityEngine;

namespace UI.Tutorial
{
    public class HeroSceneScenario : BaseScenario
    {
        #region fields

        UnityEngine.Events.UnityAction onBuyClick;
        UnityEngine.Events.UnityAction onSelectClick;

        /// <summary>
        /// Local z given to ShowSelect for both markers.
        /// </summary>
        private float swfEffectZOrder = -10000f;

        /// <summary>
        /// With ShowSelect's oval sizing, a scale of 2 gives a marker 600 wide (300 × 2) and 300
        /// high (300 × 2 × 0.5).
        /// </summary>
        private float selectScale = 2f;

        /// <summary>
        /// Delay handed to guiManager.Invoke before each marker is placed.
        /// </summary>
        private float panelUpdateAnimDuration = 0.5f;
        #endregion

        public override void Start(BaseGUIManager manager)
        {
            base.Start(manager);
            HeroGUIManager guiManager = (HeroGUIManager)manager;
            AssertPossibility();

            Step = 43;

            guiManager.OnOpen += () =>
            {
                // An inactive buy button ends the step here: the scenario is detached and marked
                // complete, and nothing is highlighted.
                if (!guiManager.HeroGUIPanel.BuyBtn.gameObject.activeInHierarchy)
                {
                    guiManager.TutorialScenarios = null;
                    Main.Instance.player.SaveCompleteScenario(ScenarioFactory.HeroScene);
                    return;
                }

                Panel tutorialManager = Panel.Show(guiManager, guiManager.HeroGUIPanel.BuyBtn.gameObject, needCircleHightlight: false);
                guiManager.Invoke(panelUpdateAnimDuration, () =>
                {
                    tutorialManager.ShowSelect(guiManager.HeroGUIPanel.BuyBtn.transform.position, selectScale, swfEffectZOrder, isOval: true, yRotation: 180f);
                });
                onBuyClick = () =>
                {
                    LogStep();
                    // The handler removes itself through the onBuyClick field, which needs the
                    // delegate to be stored before it runs.
                    guiManager.HeroGUIPanel.BuyBtn.onClick.RemoveListener(onBuyClick);
                    tutorialManager.HideSelect();
                    guiManager.Invoke(panelUpdateAnimDuration, () =>
                    {
                        tutorialManager.ShowSelect(guiManager.HeroGUIPanel.SelectBtn.transform.position, selectScale, swfEffectZOrder, isOval: true, yRotation: 180f);
                    });
                    guiManager.HeroGUIPanel.onUpdateAnim += () =>
                    {
                        // The panel is highlighted again on the select button only when the hero
                        // panel reports an update animation; Show returns the same overlay
                        // instance.
                        tutorialManager = Panel.Show(guiManager, guiManager.HeroGUIPanel.SelectBtn.gameObject, needCircleHightlight: false);
                        onSelectClick = () =>
                        {
                            LogStep();
                            guiManager.HeroGUIPanel.SelectBtn.onClick.RemoveListener(onSelectClick);
                            if (tutorialManager != null)
                            {
                                tutorialManager.Stop();
                            }
                            Main.Instance.player.SaveCompleteScenario(ScenarioFactory.HeroScene);
                            // After selection, the panel's next update animation calls
                            // OnBackClick.
                            guiManager.HeroGUIPanel.onUpdateAnim += guiManager.OnBackClick;
                        };
                        guiManager.HeroGUIPanel.SelectBtn.onClick.AddListener(onSelectClick);
                    };
                };

                guiManager.HeroGUIPanel.BuyBtn.onClick.AddListener(onBuyClick);
            };
        }

        private void AssertPossibility()
        {
        }
    }
}
