/*
 * Builds the tower tab's id list, starting from the first-grade towers. For each tower in the
 * player's in-progress upgrade list, and then in the completed upgrade list, the id replaces its
 * root tower's slot and is passed to SetToFirst. SetToFirst is then called for three fixed towers.
 * Each call runs after the earlier ones, so if SetToFirst moves an item to the front,
 * SALT_CATAPULT ends first, then HOLY_POST_FIRST, then HOLY_POST_SECOND.
 */
using System.Collections.Generic;
using System.Linq;

namespace UI.ScreenWithTabAndScrollablePages.Upgrade.Tower {
    public class Tab : BaseTab {
        protected override List<int> LoadData() {
            var list = TowerTypeData.FIRST_GRADES.ToList<int>();
            var updateTowerList = Main.Instance.player.Model.GetUpdateTowerList();

            foreach (int id in updateTowerList) {
                // The lookup uses the root id, which is found only while the root is still in the
                // list; an id whose root slot has already been replaced by another id would get
                // index -1.
                list[list.IndexOf(TowerTypeData.itemDic[id].rootTypeId)] = id;
                PFExtensions.PFExtension.SetToFirst(list, id);
            }
            var updateCompleteTowerList = Main.Instance.player.Model.GetCompleteUpgradeTowerList();

            foreach (int id in updateCompleteTowerList) {
                list[list.IndexOf(TowerTypeData.itemDic[id].rootTypeId)] = id;
                PFExtensions.PFExtension.SetToFirst(list, id);
            }

            PFExtensions.PFExtension.SetToFirst(list, TowerTypeData.HOLY_POST_SECOND);
            PFExtensions.PFExtension.SetToFirst(list, TowerTypeData.HOLY_POST_FIRST);
            PFExtensions.PFExtension.SetToFirst(list, TowerTypeData.SALT_CATAPULT);

            return list;
        }
    }
}
