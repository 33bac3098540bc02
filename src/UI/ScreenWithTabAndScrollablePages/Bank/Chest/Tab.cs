using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI.ScreenWithTabAndScrollablePages.Bank.Chest
{
    /// <summary>
    /// Bank tab of the chest packs: the regular store products whose drop holds a chest.
    /// </summary>
    public class Tab : BaseTab
    {
        [SerializeField] private GameObject chestOpenEffect;

        protected override List<int> LoadData()
        {
            return BankTypeData.itemDic.Values.Where(data => data.IsRegular && data.drop.HasChest).Select(data => data.id).ToList();
        }

        /// <summary>
        /// Plays the opening effect after a successful purchase, while the screen closes.
        /// </summary>
        public void ShowChestOpenEffect()
        {
            chestOpenEffect.SetActive(true);
        }
    }
}
