using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI.ScreenWithTabAndScrollablePages.Bank.Currency
{
    /// <summary>
    /// Bank tab of the currency packs (the gold tab or the ruby tab): the regular store products
    /// without a chest that grant the tab's currency.
    /// </summary>
    public class Tab : BaseTab
    {
        /// <summary>
        /// Id of the currency whose packs the tab lists (CurrencyTypeData).
        /// </summary>
        [SerializeField] private int currencyId;

        protected override List<int> LoadData()
        {
            return BankTypeData.itemDic.Values.Where(data => data.IsRegular && !data.drop.HasChest && data.currency.id == currencyId).Select(data => data.id).ToList();
        }
    }
}
