/*
 * One tower entry: texts, price and technologyPrice lists, sellDrop, abilities, resists, tags, and
 * ints for grade, towerLevel, technologyTime and prevId. turnSpeed is its only float field.
 */
namespace GameServer
{
    [System.Serializable]
    public class TowerLibItem
    {
        public int id;
        public string title;
        public string description;
        public DropLibItem[] sellDrop;
        public int[] tag;
        public float turnSpeed;
        public int radiusRally;
        public AbilityLibItem[] abilityList;
        public int[] resistList;
        public PriceLibItem[] price;
        public int technologyTime;
        public int grade;
        public int towerLevel;
        public PriceLibItem[] technologyPrice;
        public int prevId;
        public string recommend;
    }
}
