/*
 * Shows one bank chest offer, looked up by id, with its icon, localized store price, title and
 * description. Clicking starts a store purchase of the offer's pack. A success plays the chest
 * opening effect and, once the tab's manager finishes its close animation, loads the chest scene.
 * Success and failure handlers are attached per click, and each one detaches both.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ScreenWithTabAndScrollablePages.Bank.Chest
{
    public class Item : BaseItem
    {
        [SerializeField] private List<GameObject> selected;
        [SerializeField] private Image icon;
        [SerializeField] private Button button;
        [SerializeField] private Text priceCount;
        [SerializeField] private PanelHeader title;
        [SerializeField] private Text description;

        private Tab tab;
        public override void Load(int dataId, BaseTab tab)
        {
            this.tab = (Tab)tab;
            BankTypeData data;
            // An unknown id or a null entry leaves the item's fields untouched.
            if (!BankTypeData.itemDic.TryGetValue(dataId, out data))
            {
                return;
            }

            if (data == null)
            {
                return;
            }

            icon.sprite = BankIconLoader.GetSprite(dataId);
            // SetNativeSize makes the image match the sprite's own pixel size, so icons of
            // different sizes keep their proportions.
            icon.SetNativeSize();
            priceCount.text = Main.Instance.purchaser.GetPriceString(data.packId);
            title.Load(data.title);
            description.text = data.description;

            // Handlers are subscribed on every click before the purchase starts, so the outcome of
            // that purchase reaches this item.
            button.onClick.AddListener(() =>
            {
                Main.Instance.purchaser.onSucces += OnPurchaseSuccess;
                Main.Instance.purchaser.onFail += OnPurchaseFail;
                Main.Instance.purchaser.BuyProductID(data.packId);
                if (onClick != null)
                {
                    onClick();
                }
            });
        }

        /// <summary>
        /// Detaches both handlers first, so a later purchase from another item does not reach this
        /// one. It then shows the effect and queues the chest scene load on the manager's close
        /// before starting the close animation.
        /// </summary>
        private void OnPurchaseSuccess(string packId)
        {
            Main.Instance.purchaser.onFail -= OnPurchaseFail;
            Main.Instance.purchaser.onSucces -= OnPurchaseSuccess;
            this.tab.ShowChestOpenEffect();
            Debug.LogFormat("OpenChest {0}", packId);
            tab.Manager.OnClose += (() => Main.Instance.TryLoadChestScene(true));
            tab.Manager.PlayCloseAnim();
        }

        /// <summary>
        /// A failed purchase only detaches both handlers, leaving the item ready for another click.
        /// </summary>
        private void OnPurchaseFail()
        {
            Main.Instance.purchaser.onFail -= OnPurchaseFail;
            Main.Instance.purchaser.onSucces -= OnPurchaseSuccess;
        }

        /// <summary>
        /// Shows or hides every selection object together and always reports the change as
        /// accepted.
        /// </summary>
        public override bool SetSelected(bool value)
        {
            foreach (var go in selected)
            {
                go.SetActive(value);
            }

            return true;
        }
    }
}
