/*
 * Shows one buyable buff in the market grid: its price, big icon, owned count and selection
 * highlight. Create instantiates the prefab under a page and can attach an alpha animator. Load
 * then binds the buff data and wires the click that makes this item the manager's selection and
 * loads the buy panel for it. UpdateView recolours the price by affordability and refreshes the
 * owned-count badge, so it depends on Load having set Data first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MarketGUIItem : MonoBehaviour
    {
        [SerializeField]
        Text currencyPrice;
        [SerializeField]
        Text currentCount;
        /// <summary>
        /// Every object in this array is switched on or off together by SetSelected.
        /// </summary>
        [SerializeField]
        GameObject[] selected;
        [SerializeField]
        CurrencyIconLoader currencyIcon;
        [SerializeField]
        Button button;
        [SerializeField]
        RectTransform bgRectTransform;
        [SerializeField]
        Image icon;
        /// <summary>
        /// Fires "Animate" through the buy panel's onBuy callback after a purchase made while this
        /// item is selected.
        /// </summary>
        [SerializeField]
        Animator sizeAnimator;


        /// <summary>
        /// Null unless Create was asked for alpha animation; OnOpen checks this before running it.
        /// </summary>
        public GridItemAlphaAnimator AlphaAnimator { get; private set; }
        public BuffTypeData Data { get; private set; }
        /// <summary>
        /// Read from the player model on every access, so it reflects purchases without any cached
        /// value.
        /// </summary>
        public int Count { get { return Main.Instance.player.Model.GetCurrentCount(Data); } }
        public Button Button
        {
            get
            {
                return button;
            }
        }
        public Text CurrencyPrice
        {
            get
            {
                return currencyPrice;
            }
        }

        /// <summary>
        /// SetParent with worldPositionStays false makes the new item take its place in the
        /// parent's layout instead of keeping its world position.
        /// </summary>
        public static MarketGUIItem Create(RectTransform parent, bool needAlphaAnimate)
        {
            var instance = Instantiate(Main.Instance.Prefabs.GetGui("GUI/MarketGUIItem"));
            var item = instance.GetComponent<MarketGUIItem>();
            instance.transform.SetParent(parent, false);
            if (needAlphaAnimate)
            {
                item.AlphaAnimator = instance.AddComponent<GridItemAlphaAnimator>();
            }
            return item;
        }

        public void OnOpen(Vector3[] pageRect)
        {
            if (AlphaAnimator != null)
            {
                // The page's world corners come from the manager, which fills them when the market
                // opens.
                AlphaAnimator.Run(bgRectTransform, pageRect, 0.2f);
            }
        }

        public void Load(BuffTypeData data, MarketGUIManager manager)
        {
            Data = data;
            currencyIcon.ShowFirst(data.technologyPrice, currencyPrice, 1);
            icon.sprite = BuffIconLoader.GetSprite(data.id, BuffIconLoader.Type.big);
            icon.SetNativeSize();
            // Load adds a listener without clearing earlier ones, so each call stacks one more
            // click handler.
            button.onClick.AddListener(delegate
            {
                // The previous highlight is cleared before this item takes over, so only one item
                // shows as selected.
                if (manager.SelectedItem != null)
                {
                    manager.SelectedItem.SetSelected(false);
                }
                manager.SelectedItem = this;
                manager.SelectedItem.SetSelected(true);
                // The callback plays the size pulse on this item once the panel completes a
                // purchase.
                manager.BuyPanel.Load(data, () => { sizeAnimator.SetTrigger("Animate"); });
                manager.Trader.Play(Trader.CharAnimAction.OnSelect);
            });
            UpdateView();
        }

        public void UpdateView()
        {
            currencyPrice.color = Main.Instance.player.Model.HasPrice(Data.technologyPrice.Currency, 1) ? Color.white : Color.red;
            // Items without a count label stop here, after the price colour has already been
            // updated.
            if (currentCount == null)
            {
                return;
            }
            if (Count == 0)
            {
                currentCount.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                currentCount.transform.parent.gameObject.SetActive(true);
                if (currentCount.text != Count.ToString())
                {
                    currentCount.transform.parent.GetComponent<Animator>().SetTrigger("Animate");
                }
            }
            // The count gets a coloured x prefix; a count of 3 shows as a green x followed by 3.
            currentCount.text = string.Format("<color=#80FF40FF>x</color>{0}", Count);
        }

        public void SetSelected(bool value)
        {
            foreach (var selectedObject in selected)
            {
                selectedObject.SetActive(value);
            }
        }
    }
}
