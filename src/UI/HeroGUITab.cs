/*
 * One hero entry in a selection list. Create instantiates the tab prefab under a parent, and Load
 * binds it to hero data, an icon, a price and a click handler. UpdateView then shows exactly one
 * of three states (selected, bought, or price), reading the current player model each time rather
 * than caching it. It can be called again whenever the player's hero or purchases change.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UI
{
    public class HeroGUITab : MonoBehaviour
    {
        public UnityEngine.UI.Button Btn
        {
            get { return btn; }
        }
        public Animator Anim
        {
            get { return anim; }
        }
        public bool IsSelected
        {
            get
            {
                // Evaluated on every access against the live player model, so it needs Data to be
                // set by Load first.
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

        [SerializeField]
        Image heroIcon;
        [SerializeField]
        CurrencyIconLoader currencyIconLoader;
        [SerializeField]
        Text currencyText;
        [SerializeField]
        Button btn;
        [SerializeField]
        Animator anim;
        [SerializeField]
        GameObject currency;
        [SerializeField]
        GameObject bought;
        [SerializeField]
        GameObject selected;

        public HeroTypeData Data;

        public static HeroGUITab Create(Transform parent)
        {
            GameObject g = Instantiate(Main.Instance.Prefabs.GetGui("GUI/HeroGUITab"));
            var item = g.GetComponent<HeroGUITab>();
            // Passing false keeps the prefab's local layout values instead of preserving its world
            // position.
            g.transform.SetParent(parent, false);
            return item;
        }

        public void Load(HeroTypeData data, Action onClick)
        {
            this.Data = data;
            heroIcon.sprite = HeroIconLoader.GetSprite(data.id, HeroIconLoader.Type.small);
            currencyIconLoader.ShowFirst(data.price, currencyText);
            UpdateView();
            // The callback is captured at load time, and a null onClick makes the click do
            // nothing.
            btn.onClick.AddListener(() =>
            {
                if (onClick != null)
                {
                    onClick();
                }
            });
        }

        public void UpdateView()
        {
			// Selected takes priority over bought, and bought over price, so a bought and selected
			// hero shows only the selected marker.
			if(IsSelected)
			{
				SetView(selected);
				return;
			}
			if(IsBought)
			{
				SetView(bought);
				return;
			}
			SetView(currency);
            // The price turns red when HasPrice reports the player cannot cover this currency and
            // amount, and white otherwise.
            currencyText.color = Main.Instance.player.Model.HasPrice(Data.price.Currency) ? Color.white : Color.red;
        }
		/// <summary>
		/// Turning all three views off before enabling the chosen one guarantees exactly one is
		/// visible.
		/// </summary>
		void SetView(GameObject view)
		{
			currency.SetActive(false);
			bought.SetActive(false);
			selected.SetActive(false);
			view.SetActive(true);
		}
    }
}
