/*
 * Page selector that builds one indicator item per id and tracks the selected id. A page changes
 * on a click on an item or on a horizontal swipe past the threshold. Either way onScroll is asked
 * first, and the selection moves only if it returns true.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace UI
{
    public class PageScroll : MonoBehaviour
    {
        public Func<int, bool> onScroll;

        /// <summary>
        /// Swipe threshold is one eighth of screen width at Awake, e.g. 135 px on a
        /// 1080-px-wide screen.
        /// </summary>
        private int MIN_SCROLL_DELTA;
        private int selected = -1;
        private Vector3 lastTouchPosition;
        private bool canScroll;
        private List<int> idList;
        public Dictionary<int, GameObject> itemDic = new Dictionary<int, GameObject>();

        private void Awake()
        {
            MIN_SCROLL_DELTA = Screen.width / 8;
            // The component stays disabled, so Update ignores input, until Load enables it with at
            // least one item.
            enabled = false;
        }

        private void Update()
        {
            if (InputHelper.TouchDown())
            {
                OnScrollBtnDown();
            }

            if (InputHelper.TouchUp() && canScroll)
            {
                OnScrollBtnUp();
            }
        }

        /// <summary>
        /// Load destroys every existing child of scrollBarParent and clears itemDic before building
        /// new items. The item clicks, swipes and Select all work from idList and itemDic.
        /// </summary>
        public void Load(Transform scrollBarParent, List<int> idList, int selectedId)
        {
            this.idList = idList;

            foreach (Transform child in scrollBarParent)
            {
                Destroy(child.gameObject);
            }

            itemDic.Clear();
            foreach (var id in idList)
            {
                var item = Instantiate(Main.Instance.Prefabs.GetGui("GUI/ScrollBarItem"));
                item.transform.SetParent(scrollBarParent, false);
                var id2 = id;
                itemDic.Add(id2, item);
                item.name = id2.ToString();
                item.GetComponent<Button>().onClick.AddListener(
                    () =>
                    {
                        // Clicks are ignored while the component is disabled or when they land on
                        // the item that is already selected.
                        if (!enabled || id2 == selected)
                        {
                            return;
                        }

                        if (onScroll != null && onScroll(id2))
                        {
                            Select(id2);
                        }
                    });
            }

            // An empty idList leaves the component disabled, so neither swipes nor clicks respond.
            enabled = itemDic.Count > 0;
            selected = selectedId;
            Select(selectedId);
        }

        private void OnScrollBtnDown()
        {
            // A touch that starts over a selected UI object is not treated as a swipe, so button
            // presses do not also change the page.
            if (EventSystem.current.IsPointerOverGameObject()
                && EventSystem.current.currentSelectedGameObject != null)
            {
                canScroll = false;
                return;
            }

            canScroll = true;
            lastTouchPosition = InputHelper.TouchPosition();
        }

        private void OnScrollBtnUp()
        {
            var difference = InputHelper.TouchPosition() - lastTouchPosition;
            // Movements no wider than MIN_SCROLL_DELTA count as taps and are ignored.
            if (Mathf.Abs(difference.x) <= MIN_SCROLL_DELTA)
            {
                return;
            }

            // A leftward swipe goes to the next id and a rightward one to the previous. With ids
            // [3,5,7], selected 5 and a swipe 200 px to the left on a 1080-px screen, the target
            // is 7. If the selected id is not in the list, IndexOf gives -1: a left swipe then
            // targets the first id and a right swipe does nothing.
            var curIndex = idList.IndexOf(selected);
            if (difference.x < 0)
            {
                if (curIndex >= idList.Count - 1) 
                {
                    return;
                }

                canScroll = true;
                var id = idList[curIndex + 1];

                if (onScroll != null && onScroll(id))
                {
                    Select(id);
                }
            }
            else
            {
                if (curIndex <= 0)
                {
                    return;
                }

                canScroll = true;
                var id = idList[curIndex - 1];

                if (onScroll != null && onScroll(id))
                {
                    Select(id);
                }
            }
        }

        private void Select(int selected)
        {
            this.selected = selected;
            foreach (var kv in itemDic)
            {
                // Each item must have a child named "Selected"; it is turned on only for the
                // chosen id.
                kv.Value.transform.Find("Selected").gameObject.SetActive(kv.Key == selected);
            }
        }
    }
}
