/*
 * Waits for the map GUI to open and then for any AdX2Panel to close, shows dialog 110, and
 * afterwards points at the bonus button. The tutorial Panel lives only in the closure, so the
 * bonus button's listener is the only place that stops it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Tutorial
{
    public class GoToBonusScenario : BaseScenario
    {
        MapGUIManager mapGuiManager;

        readonly int[] dialogIds = new int[]
        {
            110
        };

        /// <summary>
        /// This is the z value passed to ShowSelect for the bonus button.
        /// </summary>
        readonly float swfEffectZOrder = -9000f;

        public GoToBonusScenario() { }

        public override void Start(BaseGUIManager manager)
        {
            mapGuiManager = (MapGUIManager)manager;

            AssertPossibility();

            Step = 33;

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
                Panel tutorialManager = Panel.Show(mapGuiManager, mapGuiManager.BonusBtn.gameObject);
                // The extra 180f argument is also passed in the bonus step of
                // GoToSeveralSceneScenario, while the hero button call leaves it out.
                tutorialManager.ShowSelect(mapGuiManager.BonusBtn.transform.position, 1, swfEffectZOrder, false, true, 180f);

                // AddListener keeps the button's existing listeners, so the button's usual action
                // still runs alongside LogStep and Stop.
                mapGuiManager.BonusBtn.onClick.AddListener(() =>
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
