/*
 * Base for the end-of-level win screens. Load hides every drop row, copies the last win's killed
 * and saved texts from Main, and wires the next and restart buttons to virtual handlers that
 * subclasses override. ShowDropPanel fills one row with drop items, widens it to fit them, then
 * shows it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class BaseWinPanel : BasePanel
    {
        [SerializeField] private Text killedText;
        [SerializeField] private Text savedText;

        /// <summary>
        /// Rows that ShowDropPanel can fill; subclasses pick them by index.
        /// </summary>
        [SerializeField] protected List<RectTransform> dropParentList;

        [SerializeField] protected Button nextBtn;
        [SerializeField] protected Button restartBtn;

        /// <summary>
        /// needAds is not read here; it is passed through for subclasses.
        /// </summary>
        public virtual void Load(BaseGUIManager gui, bool needAds)
        {
            foreach (var item in dropParentList)
                item.gameObject.SetActive(false);
            
            killedText.text = Main.Instance.KilledLastWin;
            savedText.text = Main.Instance.SavedLastWin;

            nextBtn.onClick.AddListener(OnNextClick);
            restartBtn.onClick.AddListener(OnRestartClick);
        }

        protected virtual void OnNextClick()
        {
        }

        protected virtual void OnRestartClick()
        {
        }

        /// <summary>
        /// Row width is the group's current width plus each item's preferred width plus the group's
        /// left and right padding. For example, a width of 0, three items of 100 and padding of 10
        /// and 10 give 320.
        /// </summary>
        protected void ShowDropPanel(List<IResourceItem> dropList, RectTransform dropParent)
        {
            // The row is still hidden here (Load hides every row), so its inactive group is asked for.
            HorizontalLayoutGroup parentLayoutGroup = dropParent.GetComponentInChildren<HorizontalLayoutGroup>(true);
            Vector2 size = parentLayoutGroup.GetComponent<RectTransform>().sizeDelta;
            foreach (IResourceItem item in dropList)
            {
                // Currency items get the currency prefab; every other type, buffs included, gets
                // the fragment prefab.
                GameObject dropItemObject = Instantiate(Main.Instance.Prefabs.GetGui((item.ResourceType == ResourceType.Currency) ? "GUI/LevelCurrencyDropItem" : "GUI/LevelFragmentDropItem"));
                if (dropItemObject != null)
                {
                    dropItemObject.transform.SetParent(parentLayoutGroup.transform, false);
                    dropItemObject.GetComponent<LevelDropItem>().Load(item);
                    size.x += dropItemObject.GetComponent<LayoutElement>().preferredWidth;
                    if (item.ResourceType == ResourceType.Buff)
                    {
                        Image image = dropItemObject.GetComponentInChildren<Image>();
                        image.SetNativeSize();
                    }
                }
            }

            size.x += parentLayoutGroup.padding.left + parentLayoutGroup.padding.right;
            parentLayoutGroup.GetComponent<RectTransform>().sizeDelta = size;
            dropParent.gameObject.SetActive(true);
        }
    }
}
