/*
 * Once the start-level panel closes, shows dialog 16, and when that closes plays the map close
 * animation and loads the market scene. The handler is in place before TryHideOpenedPanel runs.
 * Unlike the other scenarios here, Step is not set and LogStep is never called.
 */
using UnityEngine;

namespace UI.Tutorial
{
    public class GoToMarketScenario : BaseScenario
    {
        readonly int[] dialogIds = new int[]
        {
            16
        };

        public GoToMarketScenario() { }

        public override void Start(BaseGUIManager manager)
        {
            MapGUIManager mapGuiManager = (MapGUIManager)manager;

            AssertPossibility();

            mapGuiManager.StartLevelPanel.OnClose += () =>
            {
                DialogPanel dialogPanel = mapGuiManager.ShowDialogPanel(dialogIds[0],
                    true, true, false, false);

                dialogPanel.OnClose += () =>
                {
                    // The market scene loads from the manager's OnClose, after the close animation
                    // has been started.
                    mapGuiManager.OnClose += () => { Main.Instance.LoadMarketScene(); };
                    mapGuiManager.PlayCloseAnim();
                };
            };

            mapGuiManager.TryHideOpenedPanel();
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
