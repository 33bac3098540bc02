/*
 * Lets a player who lost a level either restart or continue, paying or, when ads are on and under
 * their limit, for free. Load must supply the GUI manager before the buy button is clicked, since
 * both continue paths use it. Close lets the level run on by clearing its finished flag and
 * re-enabling the camera.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class LastChancePanel : BasePanel
    {
        [SerializeField]
        private Text message;

        [SerializeField]
        private Button restartBtn;
        [SerializeField]
        private Button buyBtn;

        [SerializeField]
        private GameObject pricePanel;
        [SerializeField]
        private GameObject freePanel;
        [SerializeField]
        private CurrencyIconLoader priceIcon;
        [SerializeField]
        private Text priceCount;

        private LevelGUIManager levelGuiManager;

        protected override void Start()
        {
            base.Start();

            Main.Instance.player.TryResetLastChance();

            restartBtn.onClick.AddListener(() =>
            {
                // Restart is not immediate: it is added to OnClose, and then the close animation
                // starts.
                OnClose += Main.Instance.RestartLevelScene;
                PlayCloseAnim();
            });

            // The free option is decided once, in Start: ads must be available and the player's ad
            // count must be below the limit. The buy button reuses this decision.
            var needAd = ControlData.instance.isLastChanceAdAvailable && Main.Instance.player.Model.lastChanceAd.count < ControlData.instance.lastChanceAdLimit;
            if (needAd)
            {
                pricePanel.SetActive(false);
                freePanel.SetActive(true);
            }
            else
            {
                pricePanel.SetActive(true);
                freePanel.SetActive(false);
                priceIcon.ShowFirst(ControlData.instance.lastChancePrice, priceCount);
            }

            buyBtn.onClick.AddListener(() =>
            {
                if (needAd)
                {
                    // The free path builds the continue action and runs it at once. It also
                    // increments the player's last-chance count.
                    System.Action a = () =>
                    {
                        levelGuiManager.LevelView.SaveLife();
                        levelGuiManager.TryHideOpenedPanel();
                        Main.Instance.player.IncLastChance();
                    };
                    a();
                }
                else if (Main.Instance.player.Model.HasPrice(ControlData.instance.lastChancePrice.ResourceList))
                {
                    Main.Instance.player.SubstractPrice(ControlData.instance.lastChancePrice.ResourceList);
                    levelGuiManager.LevelView.SaveLife();
                    levelGuiManager.TryHideOpenedPanel();
                }
                else
                {
                    Debug.Log("Не хватает денег");
                }
            });
        }

        public void Load(LevelGUIManager manager, int wavesCount, int enemyCount)
        {
            levelGuiManager = manager;
            message.text = string.Format("Dude, until the end of level there were <color=#86F14BFF>{0}</color> waves and <color=#86F14BFF>{1}</color> devils", wavesCount, enemyCount);
        }

        public override void Close()
        {
            base.Close();
            levelGuiManager.LevelView.IsLevelFinished = false;
            levelGuiManager.LevelView.Layers.camera.enabled = true;
        }
    }
}
