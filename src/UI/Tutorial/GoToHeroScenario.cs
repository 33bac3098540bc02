/*
 * Waits for the map GUI to open and then for any AdX2Panel to close, shows dialog 24, and
 * afterwards points at the hero button. The Panel is captured only by the dialog-close closure,
 * and the button listener stops it on a click.
 */
using UnityEngine;

namespace UI.Tutorial
{
    public class GoToHeroScenario : BaseScenario
    {
        MapGUIManager mapGuiManager;

        readonly int[] dialogIds = new int[]
        {
            24
        };
        /// <summary>
        /// This is the z value passed to ShowSelect for the hero button.
        /// </summary>
        readonly float swfEffectZOrder = -9000f;

        public GoToHeroScenario() { }

        public override void Start(BaseGUIManager manager)
        {
            mapGuiManager = (MapGUIManager)manager;

            AssertPossibility();

            Step = 42;

            mapGuiManager.OnOpen += () =>
            {
                AdX2Panel panel = GameObject.FindObjectOfType<AdX2Panel>();
                if (panel == null) ShowDialog();
                else panel.OnClose += ShowDialog;
            };
        }

        void ShowDialog()
        {
            DialogPanel dialogPanel = mapGuiManager.ShowDialogPanel(dialogIds[0],
                true, true, false, false);

            dialogPanel.OnClose += () =>
            {
                Panel tutorialManager = Panel.Show(mapGuiManager, mapGuiManager.HeroBtn.gameObject);
                tutorialManager.ShowSelect(mapGuiManager.HeroBtn.transform.position, 1, swfEffectZOrder, false, true);

                // The existing listeners stay in place, unlike in the hero upgrade scenario, so
                // the hero button keeps its normal action as well.
                mapGuiManager.HeroBtn.onClick.AddListener(() =>
                {
                    LogStep();

                    if (tutorialManager != null) tutorialManager.Stop();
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
