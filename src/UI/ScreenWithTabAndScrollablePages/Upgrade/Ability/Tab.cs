/*
 * Builds the ability tab's ids: one slot per first-grade buff, replaced first by the player's
 * current upgrade in that chain and then by a completed one, so completed entries win. Hiding the
 * tab also stops the page's upgrade effect.
 */
using System.Collections.Generic;
using System.Linq;

namespace UI.ScreenWithTabAndScrollablePages.Upgrade.Ability
{
    public class Tab : BaseTab
    {
        protected override List<int> LoadData()
        {
            var data = BuffTypeData.FIRST_GRADES.ToList();
            foreach (var id in Main.Instance.player.Model.GetUpgradeAbilityList())
            {
                data[data.IndexOf(BuffTypeData.itemDic[id].FirstGradeId)] = id;
            }
            // A fresh copy is searched here because slots in data may already hold upgraded ids
            // that no longer match their first-grade id.
            var firstGrades = BuffTypeData.FIRST_GRADES.ToList();
            foreach (var id in Main.Instance.player.Model.GetCompleteUpgradeAbilityList())
            {
                data[firstGrades.IndexOf(BuffTypeData.itemDic[id].FirstGradeId)] = id;
            }
            return data;
        }

        public override void SetActive(bool value)
        {
            base.SetActive(value);
            if(!value)
                ((Panel)pageTabPanel).StopUpgradeEffect();
        }
    }
}
