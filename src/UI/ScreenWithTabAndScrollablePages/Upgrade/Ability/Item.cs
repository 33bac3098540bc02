/*
 * Upgrade item for buffs. It builds its data from the buff table and shows the completed state
 * instead of the normal load when the id is in the player's completed ability list.
 */
using UnityEngine;

namespace UI.ScreenWithTabAndScrollablePages.Upgrade.Ability
{
    public class Item : UpgradeItem
    {
        public override void Load(int dataId, BaseTab tab)
        {
            data = CreateData(dataId);
            if (Main.Instance.player.Model.GetCompleteUpgradeAbilityList().Contains(dataId))
            {
                SetCompleteUpgrade();
            } else
            {
                base.Load(dataId, tab);
            }
        }

        protected override UpgradeData CreateData(int id)
        {
            return new UpgradeData(BuffTypeData.itemDic[id]);
        }
    }
}
