/*
 * Runs the achievement screen as swipeable pages. Awake keeps one achievement per group, splits
 * the list into pages of maxCountOnPage items, shows the first page and registers a scroll
 * handler. Each scroll builds a new page behind the current one, fills it and starts slide
 * animations. When the animation ends, the page calls OnScrollAnimFinish, which destroys the old
 * page and re-enables scrolling. nextPage and nextPageId carry the pending page between those two
 * steps.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class AchieveGUIManager : BaseGUIManager
    {
        [SerializeField] private AchieveGUIPage currentPage;
        [SerializeField] private Transform scrollBarParent;
        [SerializeField] private PageScroll pageScroll;
        [SerializeField] private int maxCountOnPage;
        [SerializeField] private string itemPrefabPath;

        private List<AchieveGUIItem> scrollItems = new List<AchieveGUIItem>();
        private AchieveGUIPage nextPage;
        private int currentPageId;
        private AchieveGUIItem selectedItem;
        private int nextPageId;

        protected override void Awake()
        {
            DebugLogger.StartTracking("Achieve");

            base.Awake();

            var dataList = BreakData(LoadData());

            // Disabling pageScroll blocks further scrolls until OnScrollAnimFinish enables it
            // again.
            pageScroll.onScroll = (nextPageId) =>
            {
                pageScroll.enabled = false;

                this.nextPage = Instantiate(Main.Instance.Prefabs.GetGui("GUI/AchieveGUIPage")).GetComponent<AchieveGUIPage>();
                this.nextPage.Load(this);

                nextPage.transform.SetParent(currentPage.transform.parent, false);
                // As first sibling the new page draws beneath the current one.
                nextPage.transform.SetAsFirstSibling();

                HideAllOpenedPanel();

                OpenPage(dataList[nextPageId], nextPage.transform);

                // A target above currentPageId slides both pages left; a lower one slides them
                // right.
                if (nextPageId > currentPageId)
                {
                    currentPage.Animator.SetTrigger("ToLeftOut");
                    nextPage.Animator.SetTrigger("ToLeftIn");
                }
                else
                {
                    currentPage.Animator.SetTrigger("ToRightOut");
                    nextPage.Animator.SetTrigger("ToRightIn");
                }

                this.nextPageId = nextPageId;

                return true;
            };

            Open(dataList, currentPage.transform);
        }

        private void OnDestroy()
        {
            DebugLogger.FinishTracking("Achieve");
        }

        /// <summary>
        /// Depends on nextPage and nextPageId set by the scroll handler, so it must follow a
        /// scroll.
        /// </summary>
        public void OnScrollAnimFinish()
        {
            this.currentPageId = this.nextPageId;
            Destroy(this.currentPage.gameObject);
            this.currentPage = this.nextPage;
            this.pageScroll.enabled = true;
        }

        protected List<AchievementData> LoadData()
        {
            var player = Main.Instance.player.Model;

            var dataList = new List<AchievementData>(AchievementData.itemDic.Count / 3);

            // Keeps one entry per group: the first one seen, replaced by a later entry of that
            // group whenever the kept one is rewarded. Order follows dictionary enumeration, and a
            // replaced group moves to the end.
            foreach (var data in AchievementData.itemDic.Values)
            {
                var existedData = dataList.FirstOrDefault(item => item.group == data.group);

                if (existedData == null)
                {
                    dataList.Add(data);
                }
                else if (player.IsAchieveRewarded(existedData))
                {
                    dataList.Remove(existedData);
                    dataList.Add(data);
                }
            }

            return dataList;
        }

        private List<List<AchievementData>> BreakData(List<AchievementData> dataList)
        {
            // Groups by index divided by maxCountOnPage; e.g. 7 items at 3 per page give pages of
            // 3, 3 and 1. maxCountOnPage must be above zero.
            return dataList
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / maxCountOnPage)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }

        private void Open(List<List<AchievementData>> pageScrollDataList, Transform parent)
        {
            if (pageScrollDataList.Count == 0)
            {
                return;
            }

            OpenPage(pageScrollDataList[0], parent);

            if (pageScrollDataList.Count == 1)
            {
                return;
            }

            // Scroll controls appear only with two or more pages; page indices 0 to Count-1 are
            // passed, starting at 0.
            pageScroll.Load(scrollBarParent, Enumerable.Range(0, pageScrollDataList.Count).ToList(), 0);
        }

        private void OpenPage(List<AchievementData> dataList, Transform parent)
        {
            HideAllOpenedPanel();

            scrollItems.Clear();

            foreach (var itemData in dataList)
            {
                var data = itemData;
                var item = AchieveGUIItem.Create(parent, itemPrefabPath);
                scrollItems.Add(item);
                item.Load(data, this);
            }
        }
    }
}
