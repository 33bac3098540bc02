using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ScreenWithTabAndScrollablePages
{
    /// <summary>
    /// One tab of a BaseTabManager screen: its button, the content shown while it is selected, the
    /// entries built from LoadData and the page panel that shows the opened entry. Paging by swipe
    /// steps through the same ids.
    /// </summary>
    public abstract class BaseTab : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private GameObject content;
        /// <summary>
        /// GUI prefab of the tab's entry, created through the manager; empty for a tab without
        /// entries.
        /// </summary>
        [SerializeField] private string itemPath;
        [SerializeField] private Transform itemGrid;
        [SerializeField] private PageScroll pageScroll;
        [SerializeField] private Transform scrollBar;
        [SerializeField] protected BasePanel pageTabPanel;

        private readonly Dictionary<int, BaseItem> scrollItems = new Dictionary<int, BaseItem>();
        private List<int> idList = new List<int>();
        private int selectedId;

        public BaseTabManager Manager { get; private set; }
        public Button Button { get { return button; } }
        public PageScroll PageScroll { get { return pageScroll; } }
        public Dictionary<int, BaseItem> ScrollItems { get { return scrollItems; } }
        public BasePanel PageTabPanel { get { return pageTabPanel; } }
        public BaseItem SelectedItem { get; private set; }

        /// <summary>
        /// Ids of the tab's entries, in the order they are listed.
        /// </summary>
        protected abstract List<int> LoadData();

        public void Load(BaseTabManager manager)
        {
            Manager = manager;
        }

        /// <summary>
        /// Shows or hides the tab. Showing rebuilds the entries and opens the one opened last, or
        /// the first when that one is gone.
        /// </summary>
        public virtual void SetActive(bool value)
        {
            content.SetActive(value);
            if (!value)
                return;

            LoadItems();
            if (idList.Count > 0)
                Open(idList.Contains(selectedId) ? selectedId : idList[0]);
        }

        /// <summary>
        /// Selects the entry and loads the page panel with its id. An id that is not listed (the
        /// next grade after an upgrade) rebuilds the entries first.
        /// </summary>
        public void Open(int id)
        {
            if (!idList.Contains(id))
                LoadItems();

            selectedId = id;
            SelectItem(id);
            LoadPageScroll();
            if (pageTabPanel != null)
                pageTabPanel.Load(id, this);
        }

        /// <summary>
        /// Rebuilds the entries from the current data, keeping the selection, without reloading the
        /// page panel.
        /// </summary>
        public void Reload()
        {
            LoadItems();
            SelectItem(selectedId);
            LoadPageScroll();
        }

        /// <summary>
        /// Alert for an upgrade the player can't pay for.
        /// </summary>
        public void OpenAlert(UpgradeData data)
        {
            Manager.OpenPanel<UpgradeAlert>("GUI/UpgradeAlert").Load(data, Manager);
        }

        private void LoadItems()
        {
            foreach (var item in scrollItems.Values)
                Destroy(item.gameObject);
            scrollItems.Clear();
            SelectedItem = null;

            idList = LoadData();
            if (string.IsNullOrEmpty(itemPath))
                return;

            foreach (var id in idList)
            {
                var item = Manager.CreatePanel<BaseItem>(itemPath);
                item.transform.SetParent(itemGrid, false);
                var itemId = id;
                item.onClick = () => OnItemClick(itemId);
                item.Load(id, this);
                scrollItems.Add(id, item);
            }
        }

        private void OnItemClick(int id)
        {
            if (Manager.IteractionLocked)
                return;
            Open(id);
        }

        private void SelectItem(int id)
        {
            if (SelectedItem != null)
                SelectedItem.SetSelected(false);
            SelectedItem = null;

            BaseItem item;
            if (scrollItems.TryGetValue(id, out item) && item.SetSelected(true))
                SelectedItem = item;
        }

        private void LoadPageScroll()
        {
            if (pageScroll == null)
                return;

            // Load turns paging on again, so paging switched off after an earlier load (by a
            // tutorial) stays off.
            bool locked = pageScroll.itemDic.Count > 0 && !pageScroll.enabled;
            pageScroll.Load(scrollBar, idList, selectedId);
            pageScroll.onScroll = id =>
            {
                if (Manager.IteractionLocked)
                    return false;
                Open(id);
                return true;
            };
            if (locked)
                pageScroll.enabled = false;
        }
    }
}
