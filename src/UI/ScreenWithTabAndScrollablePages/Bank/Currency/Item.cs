using UnityEngine;
using UnityEngine.UI;

namespace UI.ScreenWithTabAndScrollablePages.Bank.Currency
{
    /// <summary>
    /// Bank item for a currency pack bought through in-app purchase; Main.OnPurchaseSucess grants
    /// the currency.
    /// </summary>
    public class Item : BaseItem
    {
        [SerializeField] private Image icon;
        [SerializeField] private Button button;
        [SerializeField] private Text priceCount;
        [SerializeField] private PanelHeader title;
        [SerializeField] private Text description;

        private BaseTab tab;
        public override void Load(int dataId, BaseTab tab)
        {
            this.tab = tab;
            BankTypeData data = BankTypeData.itemDic[dataId];

            icon.sprite = BankIconLoader.GetSprite(dataId);
            icon.SetNativeSize();
            priceCount.text = Main.Instance.purchaser.GetPriceString(data.packId);
            title.Load(data.title);
            description.text = data.description;

            button.onClick.AddListener(() =>
            {
                Main.Instance.purchaser.onSucces += OnPurchaseSuccess;
                Main.Instance.purchaser.onFail += OnPurchaseFail;
                Main.Instance.purchaser.BuyProductID(data.packId);
            });
        }

        /// <summary>
        /// Runs after Main.OnPurchaseSucess has granted the pack; the shown tab is rebuilt.
        /// </summary>
        private void OnPurchaseSuccess(string packId)
        {
            Main.Instance.purchaser.onFail -= OnPurchaseFail;
            Main.Instance.purchaser.onSucces -= OnPurchaseSuccess;
            tab.Manager.UpdateView();
        }

        private void OnPurchaseFail()
        {
            Main.Instance.purchaser.onFail -= OnPurchaseFail;
            Main.Instance.purchaser.onSucces -= OnPurchaseSuccess;
        }

        /// <summary>
        /// A currency pack is bought by its tap, so it never takes the selection.
        /// </summary>
        public override bool SetSelected(bool value)
        {
            return false;
        }
    }
}
