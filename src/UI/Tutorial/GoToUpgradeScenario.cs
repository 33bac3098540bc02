/*
 * Runs the map-screen tutorial step that leads the player to the upgrade screen. Start waits for
 * the map's OnOpen. ShowDialog then runs at once, or only after an AdX2Panel closes if one is
 * present. If the salt catapult's upgrade cannot be reached or paid for, the step is saved as
 * complete and the factory is asked for the next scenario. Otherwise a dialog is shown, and after
 * it closes the upgrade button is highlighted and rewired so that a click closes the map and loads
 * the upgrade scene.
 */
using System;
using System.Linq;
using UnityEngine;

namespace UI.Tutorial
{
    public class GoToUpgradeScenario : BaseScenario
    {
        #region fields

        private MapGUIManager mapGuiManager;

        private readonly int[] dialogIds = { 132 };

        /// <summary>
        /// Passed as zLocalPos to ShowSelect, so it sets the local z of the selection marker over
        /// the upgrade button.
        /// </summary>
        private float swfEffectZOrder = -9000f;

        #endregion

        public override void Start(BaseGUIManager manager)
        {
            mapGuiManager = (MapGUIManager) manager;
            AssertPossibility();

            Step = 13;

            mapGuiManager.OnOpen += delegate
            {
                AdX2Panel ads = UnityEngine.Object.FindObjectOfType<AdX2Panel>();
                if (ads == null)
                {
                    ShowDialog();
                }
                else
                {
                    // If an ad panel is found, ShowDialog is hooked to its close event rather than
                    // run at once, so the dialog appears only after the ad is gone.
                    ads.OnClose += ShowDialog;
                }
            };
        }

        private void ShowDialog()
        {
            PlayerController player = Main.Instance.player;
            TowerTypeData towerType = TowerTypeData.itemDic[TowerTypeData.SALT_CATAPULT[0]];
            // The step is skipped when the player's grade list for this tower does not end at the
            // first salt catapult type, or when the player cannot pay the next level's technology
            // price.
            if (player.Model.GetTowerGradeInfo(towerType).generationGradeList.Last() != TowerTypeData.SALT_CATAPULT[0] ||
                !Main.Instance.player.Model.HasPrice(towerType.NextLevel.technologyPrice.ResourceList))
            {
                player.SaveCompleteScenario(ScenarioFactory.UpgradeScene);
                // The scenario is detached from the manager before TryStart, so it is no longer
                // attached when the next one is sought.
                mapGuiManager.TutorialScenarios = null;
                ScenarioFactory.TryStart(mapGuiManager);

                return;
            }

            DialogPanel dialog = mapGuiManager.ShowDialogPanel(this.dialogIds[0]);
            dialog.OnClose += () =>
            {
                Panel tutorialManager = Panel.Show(mapGuiManager, mapGuiManager.UpgradeBtn.gameObject, needCircleHightlight: false);
                tutorialManager.ShowSelect(mapGuiManager.UpgradeBtn.transform.position, zLocalPos: swfEffectZOrder, isForUI: true);

                // Removing all listeners drops the button's usual click behaviour, so during this
                // step a click runs only the handler added below.
                mapGuiManager.UpgradeBtn.onClick.RemoveAllListeners();
                mapGuiManager.UpgradeBtn.onClick.AddListener(() =>
                {
                    if (tutorialManager != null)
                    {
                        tutorialManager.Stop();
                    }
                    // The upgrade scene is loaded from OnClose, which is subscribed before
                    // PlayCloseAnim is started.
                    mapGuiManager.OnClose += () =>
                    {
                        Main.Instance.LoadUpgradeScene();
                    };
                    mapGuiManager.PlayCloseAnim();
                    LogStep();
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
