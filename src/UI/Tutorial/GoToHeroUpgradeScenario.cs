/*
 * Leads the player from the map to the hero upgrade scene. If the player has no heroUpgrade entry
 * 2 with at least 2 points, Start saves the scenario as complete and stops. Otherwise, on map open
 * it waits for a HeroRewardPanel and then an AdX2Panel to close in turn, and then shows dialog
 * 141. It then points at the upgrade button, whose listener closes the map and loads the upgrade
 * scene.
 */
using UnityEngine;

namespace UI.Tutorial
{
    public class GoToHeroUpgradeScenario : BaseScenario
    {
        MapGUIManager mapGuiManager;

        readonly int[] dialogIds = new int[]
        {
            141
        };
        readonly float swfEffectZOrder = -9000f;

        public GoToHeroUpgradeScenario() { }

        public override void Start(BaseGUIManager manager)
        {
            mapGuiManager = (MapGUIManager)manager;

            AssertPossibility();

            Step = 13;

            // For example, key 2 with point 1 saves the scenario and returns before OnOpen is
            // subscribed, so none of the steps run. A point of 2 or more continues to the steps.
            if (!Main.Instance.player.Model.heroUpgrade.ContainsKey(2) ||
                Main.Instance.player.Model.heroUpgrade[2].point < 2)
            {
                Main.Instance.player.SaveCompleteScenario(SceneCanvasType.UpgradeHeroScene.ToString());
                return;
            }


            mapGuiManager.OnOpen += () =>
            {
                HeroRewardPanel panel = GameObject.FindObjectOfType<HeroRewardPanel>();
                if (panel == null) TryFindAdX2Panel();
                else panel.OnClose += TryFindAdX2Panel;
            };
        }

        /// <summary>
        /// This is chained after the reward panel, so the dialog waits for both panels, whichever
        /// of them are present, to close.
        /// </summary>
        void TryFindAdX2Panel()
        {
            AdX2Panel panel = GameObject.FindObjectOfType<AdX2Panel>();
            if (panel == null) ShowDialog();
            else panel.OnClose += ShowDialog;
        }

        void ShowDialog()
        {
            DialogPanel dialogPanel = mapGuiManager.ShowDialogPanel(dialogIds[0],
                true, true, false, false);

            dialogPanel.OnClose += () =>
            {
                Panel tutorialManager = Panel.Show(mapGuiManager, mapGuiManager.UpgradeBtn.gameObject);
                tutorialManager.ShowSelect(mapGuiManager.UpgradeBtn.transform.position,
                    1, swfEffectZOrder, false, true);

                // RemoveAllListeners drops the listeners added from script, so the handler below
                // takes over the button's scripted action.
                mapGuiManager.UpgradeBtn.onClick.RemoveAllListeners();
                mapGuiManager.UpgradeBtn.onClick.AddListener(() =>
                {
                    if (tutorialManager != null) tutorialManager.Stop();

                    // OnClose is subscribed before PlayCloseAnim is called, so the scene loads
                    // only when the close completes.
                    mapGuiManager.OnClose += () => { Main.Instance.LoadUpgradeScene(true); };
                    mapGuiManager.PlayCloseAnim();

                    LogStep();
                });
            };
        }

        void AssertPossibility()
        {
            foreach (int i in dialogIds)
            {
                Debug.AssertFormat(DialogData.itemDic.ContainsKey(i),
                    "В админке не хватает диалога {0} для туториала", i);
            }
        }
    }
}
