using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Menu of the level's chosen towers, anchored to the empty cell that was clicked. Choosing a
    /// tower opens the confirm panel for buying it; the menu stays open until the build is
    /// confirmed or cancelled.
    /// </summary>
    public class BuildPanel : BasePanel
    {
        [SerializeField] private BuildItem itemPrefab;
        [SerializeField] private Transform itemGrid;

        public readonly List<BuildItem> buildItemList = new List<BuildItem>();

        private CellView cell;
        private LevelGUIManager levelGUIManager;

        protected override void Awake()
        {
            base.Awake();
            // Kept in the scene and shown by LevelGUIManager once a cell is chosen.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Moves the panel to the cell and refreshes the prices. The items are made on the first
        /// load, from the towers chosen for the level, and kept for the rest of it.
        /// </summary>
        public void Load(CellView cell, LevelGUIManager manager)
        {
            this.cell = cell;
            levelGUIManager = manager;

            if (buildItemList.Count == 0)
                CreateItems();

            var levelView = cell.levelView;
            foreach (var item in buildItemList)
                item.UpdateView(levelView.Model.inventory.HasPrice(levelView.LocalTime, item.Data.price[0].Currency));

            transform.position = cell.transform.position;
            levelView.ShowCellSelect(cell);
        }

        /// <summary>
        /// Hides the panel after its close animation; it is not destroyed.
        /// </summary>
        public override void Close()
        {
            if (cell != null)
                cell.levelView.HideCellSelect();
            OnClose += () => gameObject.SetActive(false);
            PlayCloseAnim();
        }

        /// <summary>
        /// Opens the buy confirmation for the item's tower; false while the screen is locked.
        /// </summary>
        public bool OnItemClick(BuildItem item)
        {
            if (levelGUIManager.IteractionLocked)
                return false;

            levelGUIManager.ConfirmBuildPanel.Load(cell, levelGUIManager, item.Data, 1, true);
            return true;
        }

        private void Update()
        {
            // Follows the cell while the camera moves.
            if (cell != null)
                transform.position = cell.transform.position;
        }

        private void CreateItems()
        {
            foreach (var id in Main.Instance.player.Model.choosedTowerList)
            {
                TowerTypeData data;
                if (!TowerTypeData.itemDic.TryGetValue(id, out data))
                    continue;

                var item = Instantiate(itemPrefab.gameObject, itemGrid).GetComponent<BuildItem>();
                item.Load(data, this);
                buildItemList.Add(item);
            }
        }
    }
}
