using System.Collections.Generic;

namespace UI.ScreenWithTabAndScrollablePages.Upgrade.Tower
{
	/// <summary>
	/// Tower upgrade panel. It builds UpgradeData from TowerTypeData.itemDic and lists the player's
	/// completed tower upgrades.
	/// </summary>
	public class Panel : UpgradePanel
	{
		protected override UpgradeData CreateData( int id )
		{
			// An id missing from itemDic throws KeyNotFoundException.
			return new UpgradeData(TowerTypeData.itemDic[id]);
		}

		protected override List<int> GetCompleteUpgradeList()
		{
			return Main.Instance.player.Model.GetCompleteUpgradeTowerList();
		}
	}
}
