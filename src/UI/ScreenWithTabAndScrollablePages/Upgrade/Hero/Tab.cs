/*
 * Supplies every hero id, in HeroTypeDic key order, as the tab's data list.
 */
using System.Collections.Generic;
using System.Linq;

namespace UI.ScreenWithTabAndScrollablePages.Upgrade.Hero {
    public class Tab : BaseTab {
        protected override List<int> LoadData() {
            var list = HeroTypeData.HeroTypeDic.Keys.ToList();
            return list;
        }
    }
}
