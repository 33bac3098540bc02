/*
 * Drives one hero tab. Create instantiates a prefab under a parent and returns its HeroItem; Load
 * stores the hero data and click callbacks; UpdateView shows exactly one of the selected, bought,
 * store-price or currency-price views from the player model. Pointer down and up implement the
 * click: with a long-click callback, holding for 0.2 seconds sets wasLongClick so release runs
 * onLongClick instead of onClick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class HeroItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        Action onLongClick;

        /// <summary>
        /// Public so HeroGUIManager can invoke a tab's click directly to preselect it.
        /// </summary>
        public Action onClick;
        [SerializeField] Image heroIcon;
        [SerializeField] CurrencyIconLoader currencyIconLoader;
        [SerializeField] Text currencyText;
        [SerializeField] Animator anim;
        [SerializeField] GameObject currency;
        [SerializeField] GameObject bought;
        [SerializeField] GameObject selected;
        [SerializeField] GameObject money;
        [SerializeField] List<GameObject> selectedList;

        public HeroTypeData Data;
        bool wasLongClick;

        public Animator Anim
        {
            get
            {
                return anim;
            }
        }

        public List<GameObject> SelectedList
        {
            get
            {
                return selectedList;
            }
        }
        public bool IsSelected
        {
            get
            {
                // Selection and purchase state are read live from the player model rather than
                // stored on the item.
                return Main.Instance.player.Model.currentHeroId == Data.id;
            }
        }
        public bool IsBought
        {
            get
            {
                return Main.Instance.player.Model.boughtHeroList.Contains(Data.id);
            }
        }

        public static HeroItem Create(Transform parent, string prefabName)
        {
            var view = Instantiate(Main.Instance.Prefabs.GetGui(prefabName));
            // The component may sit on a child of the prefab root; the root is what gets parented.
            var newHeroItem = view.GetComponentInChildren<HeroItem>();
            view.transform.SetParent(parent, false);

            return newHeroItem;
        }

        public void Load(HeroTypeData data, Action onClick, Action onLongClick = null)
        {
            Data = data;
            this.onLongClick = onLongClick;
            this.onClick = onClick;

            heroIcon.sprite = HeroIconLoader.GetSprite(data.id, HeroIconLoader.Type.small);
            currencyIconLoader.ShowFirst(data.price, currencyText);
            UpdateView();
        }

        public void UpdateView()
        {
            // Order matters: selected wins over bought, and only unbought heroes show a price.
            if (IsSelected)
            {
                SetView(selected);
                return;
            }
            else if (IsBought)
            {
                SetView(bought);
                return;
            }

            if (!string.IsNullOrEmpty(Data.packId))
            {
                SetView(money);
                money.GetComponent<Text>().text = Main.Instance.purchaser.GetPriceString(Data.packId);
            }
            else
            {
                SetView(currency);
                // Red marks a price the player cannot currently afford.
                currencyText.color = Main.Instance.player.Model.HasPrice(Data.price.Currency) ? Color.white : Color.red;
            }
        }

        void SetView(GameObject view)
        {
            currency.SetActive(false);
            bought.SetActive(false);
            selected.SetActive(false);
            money.SetActive(false);

            view.SetActive(true);
        }

        public void SetSelected(bool value)
        {
            foreach (var s in selectedList)
                s.SetActive(value);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Without a long-click callback nothing is scheduled, so every release counts as a
            // plain click.
            if (onLongClick != null)
                this.Invoke(0.2f, () => wasLongClick = true);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (wasLongClick)
            {
                if (onLongClick != null)
                    onLongClick();
            }
            else
            {
                if (onClick != null)
                    onClick();
            }
            // Stops coroutines on this component and clears the flag so the next press starts as a
            // normal click.
            StopAllCoroutines();
            wasLongClick = false;
        }
    }
}
