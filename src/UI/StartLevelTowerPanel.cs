/*
 * Lists the player's towers that can be swapped into the start-level slots. LoadItems walks the
 * player's tower grades and skips ids missing from TowerTypeData.itemDic. It also skips towers
 * whose rootGenId already sits in a start-level slot, and adds one grid item for each remaining
 * tower. Items take themselves out through RemoveItem when they are swapped with a slot that held
 * no tower.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class StartLevelTowerPanel : MonoBehaviour
    {
        const int MAX_ITEM_FIT_ON_SCREEN = 9;
        [SerializeField]
        Transform grid;
        [SerializeField]
        ScrollRect scroll;
        [SerializeField]
        StartLevelPanel startLevelPanel;
        [SerializeField]
        Animator openAnimator;
        public readonly List<StartLevelTowerPanelItem> buildItemList = new List<StartLevelTowerPanelItem>();

        public BuildItem SelectedItem { get; set; }
        public StartLevelPanel StartLevelPanel
        {
            get
            {
                return startLevelPanel;
            }
        }

        public void Load(StartLevelPanel rootPanel)
        {
            LoadItems();
        }

        public void DeselectAll()
        {
            foreach (var item in buildItemList)
            {
                item.Select(false);
            }
        }

        public void RemoveItem(StartLevelTowerPanelItem item)
        {
            // Unity defers Destroy to the end of the frame, so the item is still valid when it
            // leaves the list.
            Destroy(item.gameObject);
            buildItemList.Remove(item);
        }

        void LoadItems()
        {
            var player = Main.Instance.player;
            foreach (var id in player.Model.GetAllTowerGrade())
            {
                TowerTypeData towerData;
                if (!TowerTypeData.itemDic.TryGetValue(id, out towerData))
                {
                    continue;
                }
                // Matching on rootGenId rather than id hides any tower that shares a root with one
                // already in a slot.
                if (startLevelPanel.towerItemList.Any(f => f.Data != null && f.Data.rootGenId == towerData.rootGenId))
                {
                    continue;
                }
                var item = StartLevelTowerPanelItem.Create();
                item.GetComponent<RectTransform>().SetParent(grid, false);
                item.Load(towerData, startLevelPanel);
                buildItemList.Add(item);
            }

            // Nine or fewer items fit without scrolling; the scroll is disabled one frame later,
            // not at once.
            if (buildItemList.Count <= MAX_ITEM_FIT_ON_SCREEN)
            {
                this.InvokeAfterWaitFrame(() => { scroll.enabled = false; }, 1);
            }
        }
    }
}
