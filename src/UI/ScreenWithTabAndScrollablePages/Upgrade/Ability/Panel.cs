/*
 * Upgrade page for buffs. It builds upgrade data from the buff table and takes its completed list
 * from the player's completed abilities.
 */
using System.Collections.Generic;

namespace UI.ScreenWithTabAndScrollablePages.Upgrade.Ability
{
    public class Panel : UpgradePanel
    {
        protected override UpgradeData CreateData(int id)
        {
            return new UpgradeData(BuffTypeData.itemDic[id]);
        }

        protected override List<int> GetCompleteUpgradeList()
        {
            return Main.Instance.player.Model.GetCompleteUpgradeAbilityList();
        }
    }
}
