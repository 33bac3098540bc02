/*
 * Shows one tutorial dialog and, when the player closes it, records the "Ads" scenario as complete
 * and detaches the scenario from the GUI manager.
 */
using UnityEngine;

namespace UI.Tutorial
{
    /// <summary>
    /// Реклама
    /// </summary>
    public class AdsScenario : BaseScenario
    {
        private DialogPanel dialogPanel;
        private readonly int[] dialogIds = new[] { 126 };

        public AdsScenario()
        { }

        public override void Start(BaseGUIManager manager)
        {
            base.Start(manager);
            // Logs an assertion for each dialog id missing from DialogData.itemDic, but the dialog
            // is still requested afterwards.
            AssertPossibility();


            dialogPanel = manager.ShowDialogPanel(dialogIds[0], false, true, true, true);
            dialogPanel.OnClose += () =>
            {
                Main.Instance.player.SaveCompleteScenario("Ads");
                manager.TutorialScenarios = null;
            };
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
