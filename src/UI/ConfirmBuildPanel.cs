/*
 * Runs the popup over a tower cell for buying, upgrading, selling or flagging a tower. Load clears
 * the panel with HideAll and then builds one of two views. The buy view is a confirmation; the
 * manage view has sell, upgrade, info and optional flag buttons. The sell button swaps the same
 * panel into a sell confirmation instead of closing it. Each button goes through LoadBtn, which
 * greys it when unaffordable, installs a single click handler and pauses the level. Close plays
 * the close trigger on active animators; a quarter second later it deactivates the panel, unpauses
 * the level and fires OnClose once.
 */
namespace UI
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using System;

    public class ConfirmBuildPanel : BasePanel
    {
        [SerializeField] private System.Collections.Generic.List<Animator> openAnimatorList;

        [SerializeField] private Button flagBtn;
        [SerializeField] private Button yesBtn;
        [SerializeField] private Button noBtn;
        [SerializeField] private Button sellBtn;
        [SerializeField] private Button upgradeBtn;
        [SerializeField] private Button infoBtn;

        [SerializeField] private TowerPanel towerPanel;
        [SerializeField] private CurrencyPanel sellPanel;

        [SerializeField] private CurrencyPanel buyCurrencyPanel;
        [SerializeField] private CurrencyPanel sellCurrencyPanel;
        [SerializeField] private CurrencyPanel upgradeCurrencyPanel;

        [SerializeField] private Image preview;
        [SerializeField] private RectTransform visibleArea;
        [SerializeField] private Material grayscaleBlack;

        private CellView cell;

        private LevelGUIManager Manager;

        public Button YesBtn
        {
            get { return yesBtn; }
        }

        public Button NoBtn
        {
            get { return noBtn; }
        }

        public Button SellBtn
        {
            get { return sellBtn; }
        }

        public Button FlagBtn
        {
            get { return flagBtn; }
        }

        public Button UpgradeBtn
        {
            get { return upgradeBtn; }
        }

        public CurrencyPanel UpgradeCurrencyPanel
        {
            get { return upgradeCurrencyPanel; }
        }

        public CurrencyPanel SellCurrencyPanel
        {
            get { return sellCurrencyPanel; }
        }

        public CurrencyPanel BuyCurrencyPanel
        {
            get { return buyCurrencyPanel; }
        }

        /// <summary>
        /// The panel starts hidden, so Update does not run until Load activates it and sets cell.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// stageNum is the current tower stage counted from 1. The sell reward is sellDrop[stageNum
        /// - 1] and the upgrade cost is price[stageNum]. So stage 1 sells for sellDrop[0] and
        /// upgrades for price[1]. From stage 3 on, the upgrade button is hidden.
        /// </summary>
        public void Load(CellView cell, LevelGUIManager manager, TowerTypeData data, int stageNum, bool isForConfirmBuy = false)
        {
            // The camera check waits one frame so that the panel's activation and placement show
            // up in its world corners.
            manager.InvokeAfterWaitFrame(TryMoveCamera, 1);

            HideAll();

            gameObject.SetActive(true);
            this.cell = cell;
            this.Manager = manager;

            cell.TryShowTowerArea();

            // The flag button is loaded before the mode split. LoadForConfirmBuy begins with
            // HideAll, so the flag button stays visible only in the manage view.
            TryLoadFlagBtn();

            if (isForConfirmBuy)
            {
                LoadForConfirmBuy(data);
                return;
            }

            LoadInfoBtn(data);
            towerPanel.Load(data);

            // needClose is false, so this click switches to the sell confirmation rather than
            // hiding the panel.
            LoadBtn(sellBtn, true, false, () => LoadForConfirmSell(data, stageNum));
            sellCurrencyPanel.Load(data.sellDrop[stageNum - 1], true);

            if (stageNum >= 3)
            {
                upgradeBtn.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                // Affordability is checked against the next stage's price at the level's current
                // local time.
                var enableUpgrade = Manager.LevelView.Model.inventory.HasPrice(Manager.LevelView.LocalTime, data.price[stageNum].Currency);

                LoadBtn(upgradeBtn, enableUpgrade, true, () =>
                {
                    HideAll();

                    cell.levelView.Controller.UpgradeTower(cell.levelView.LocalTime, cell.model);
                });

                UpgradeCurrencyPanel.Load(data.price[stageNum], enableUpgrade);
            }
        }

        /// <summary>
        /// Unity returns world corners as bottom-left, top-left, top-right, bottom-right, so index
        /// 0 is the bottom edge and index 1 the top edge. If the panel's bottom lies below the
        /// visible area's bottom, the camera is moved by the gap; for example, bottoms at -3 and -2
        /// give a move of (0, 1). If the panel's top lies above the visible top, the move is
        /// negative in the same way.
        /// </summary>
        private void TryMoveCamera()
        {
            var corners = new Vector3[4];
            GetComponent<RectTransform>().GetWorldCorners(corners);

            var corners2 = new Vector3[4];
            visibleArea.GetWorldCorners(corners2);

            var y = corners[0].y;
            var otherY = corners2[0].y;

            if (y < otherY)
            {
                Manager.LevelView.Layers.camera.ForceMove(new Vector3(0, otherY - y));
            }

            var y2 = corners[1].y;
            var otherY2 = corners2[1].y;

            if (y2 > otherY2)
            {
                Manager.LevelView.Layers.camera.ForceMove(new Vector3(0, otherY2 - y2));
            }
        }

        /// <summary>
        /// Keeps the panel pinned over its cell every frame while it is shown.
        /// </summary>
        private void Update()
        {
            transform.position = cell.transform.position;
        }

        private void LoadForConfirmBuy(TowerTypeData data)
        {
            HideAll();

            towerPanel.Load(data);

            preview.transform.parent.gameObject.SetActive(true);
            preview.sprite = TowerIconLoader.GetSprite(data.Id, TowerIconLoader.Type.preview);
            preview.SetNativeSize();

            // A new tower costs price[0]. When it is unaffordable, the yes button is disabled and
            // greyed and the cost turns red.
            var enableBuy = Manager.LevelView.Model.inventory.HasPrice(Manager.LevelView.LocalTime, data.price[0].Currency);

            LoadBtn(noBtn, true);

            LoadBtn(yesBtn, enableBuy, true, () =>
            {
                cell.levelView.Controller.SpawnTower(cell.levelView.LocalTime, cell.model, data.Id);
                cell.levelView.AchieveByGroup(AchievementData.BUILD_TOWER_GROUP_ID);
                // Building while the level speed is zero or less restores normal speed.
                if (cell.levelView.Speed <= 0)
                    cell.levelView.Speed = LevelView.NORMAL_SPEED;
            });

            buyCurrencyPanel.Load(data.price[0], enableBuy);

            LoadInfoBtn(data);
        }

        /// <summary>
        /// Rebuilds the panel as a yes/no prompt. The sell amount keeps its current color because
        /// needColor is false.
        /// </summary>
        private void LoadForConfirmSell(TowerTypeData data, int stageNum)
        {
            HideAll();

            LoadBtn(noBtn, true);
            LoadBtn(yesBtn, true, true, () =>
            {
                cell.levelView.Controller.RemoveTower(cell.levelView.LocalTime, cell.model);
                cell.levelView.AchieveByGroup(AchievementData.SELL_TOWER_GROUP_ID);
            });

            sellPanel.Load(data.sellDrop[stageNum - 1], true, false);
        }

        /// <summary>
        /// Hides every button and sub-panel through their parent objects, so each load starts from
        /// a blank panel and shows only what it loads.
        /// </summary>
        private void HideAll()
        {
            preview.transform.parent.gameObject.SetActive(false);
            flagBtn.transform.parent.gameObject.SetActive(false);
            yesBtn.transform.parent.gameObject.SetActive(false);
            noBtn.transform.parent.gameObject.SetActive(false);
            sellBtn.transform.parent.gameObject.SetActive(false);
            upgradeBtn.transform.parent.gameObject.SetActive(false);

            towerPanel.panelObject.SetActive(false);
            sellPanel.panelObject.SetActive(false);
            buyCurrencyPanel.panelObject.SetActive(false);
            sellCurrencyPanel.panelObject.SetActive(false);
            UpgradeCurrencyPanel.panelObject.SetActive(false);
            infoBtn.transform.parent.gameObject.SetActive(false);
        }

        private void TryLoadFlagBtn()
        {
            // Only a tower that currently has soldiers gets the flag button. Its click sets a
            // tower-layer flag that Close also reads.
            if (!cell.model.HasTowerWithSoldiers(cell.levelView.LocalTime))
                return;

            LoadBtn(flagBtn, true, true, () =>
            {
                cell.levelView.Layers.tower.NeedSetFlagForSoldier = true;
            });
        }

        private void LoadInfoBtn(TowerTypeData data)
        {
            infoBtn.transform.parent.gameObject.SetActive(true);
            infoBtn.onClick.RemoveAllListeners();
            infoBtn.onClick.AddListener(() =>
            {
                Manager.OpenTowerInfoPanel(data);
            });
        }

        /// <summary>
        /// Disabled buttons get the grayscaleBlack material on their own and child images; enabled
        /// ones get the default material back. Old listeners are removed so reloading never stacks
        /// handlers. On click the button disables itself before running onClick, which blocks a
        /// second click. It then hides the build panel through the manager when needClose is set.
        /// Every call pauses the level; the delayed step in Close unpauses it.
        /// </summary>
        private void LoadBtn(Button btn, bool enabled, bool needClose = true, UnityAction onClick = null)
        {
            btn.transform.parent.gameObject.SetActive(true);

            btn.enabled = enabled;

            if (enabled)
            {
                btn.GetComponent<Image>().material = null;
                foreach (var image in btn.GetComponentsInChildren<Image>())
                {
                    image.material = null;
                }
            }
            else
            {
                btn.GetComponent<Image>().material = grayscaleBlack;
                foreach (var image in btn.GetComponentsInChildren<Image>())
                {
                    image.material = grayscaleBlack;
                }
            }

            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() =>
            {
                btn.enabled = false;
                if (onClick != null)
                    onClick();

                if (needClose)
                {
                    Manager.HideTowerBuildPanel();
                }
                   
            });
            
            Manager.LevelView.PauseGame();
        }

        public override void Close()
        {
            // Interaction stays locked from here until the delayed callback finishes.
            Manager.IteractionLocked = true;

            foreach (var animator in openAnimatorList) {
                if (animator.isActiveAndEnabled) {
                    animator.SetTrigger("Close");
                }
            }
            // The tower range stays visible while a soldier flag is waiting to be placed.
            if (cell != null && !cell.levelView.Layers.tower.NeedSetFlagForSoldier)
                cell.HideTowerArea();

            // After 0.25 seconds the panel deactivates and the level resumes. OnClose is cleared
            // after running, so each subscribed handler fires only once.
            this.Invoke(0.25f, () =>
            {
                gameObject.SetActive(false);
                Manager.LevelView.UnPauseGame();
                Manager.IteractionLocked = false;
                if (OnClose != null)
                    OnClose();
                OnClose = null;
            }
            );
        }

        [Serializable]
        public class CurrencyPanel
        {
            [SerializeField]
            public GameObject panelObject;
            [SerializeField]
            public Text currencyCount;
            [SerializeField]
            public CurrencyIconLoader currencyIcon;

            /// <summary>
            /// With needColor false the text color is left as it is. Otherwise the count is white
            /// when affordable and red when not.
            /// </summary>
            public void Load (ResourceData price, bool enable, bool needColor = true)
            {
                panelObject.SetActive(true);
                currencyIcon.ShowFirst(price, currencyCount);

                if (!needColor)
                    return;

                currencyCount.color = enable ? Color.white : Color.red;
            }
        }

        [Serializable]
        public class TowerPanel
        {
            [SerializeField]
            public GameObject panelObject;
            [SerializeField]
            public Text title;
            [SerializeField]
            public Text description;

            public void Load(TowerTypeData data) {
                panelObject.SetActive(true);
                title.text = data.Title;
                description.text = data.Description;
            }
        }
    }
}
