/*
 * Tower phase numbers stored as flat pairs with the suffixes 2 and 3 for each price, sell drop and
 * modifier, plus the motherTower int array. A further phase would need new fields, not another
 * array entry.
 */
namespace GameServer
{
	[System.Serializable]
	public class TowerPhaseLibItem
	{
        public int id;
        public int[] motherTower;
        public int phasePrice2;
        public int phasePrice3;
        public int sellDrop2;
        public int sellDrop3;
        public int atackMod2;
        public int atackMod3;
        public int speedMod2;
        public int speedMod3;
        public int rangeMod2;
        public int rangeMod3;
    }
}
