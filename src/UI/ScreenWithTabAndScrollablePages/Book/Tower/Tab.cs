/*
 * Supplies the tower book tab with the player's current tower id list.
 */
using System.Collections.Generic;

namespace UI.ScreenWithTabAndScrollablePages.Book.Tower
{
    public class Tab : BaseTab
    {
        protected override List<int> LoadData()
        {
            return Main.Instance.player.Model.GetCurrentTowerList();
        }
    }
}
