/*
 * One soldier entry: texts, ints for hp, regen, speed, focus radius and flag distance, ability
 * records, and int arrays for resists and tags.
 */
namespace GameServer
{
    [System.Serializable]
    public class SoldierLibItem
    {
        public int id;
        public string title;
        public string description;
        public AbilityLibItem[] abilityList;
        public int[] resistList;
        public int hp;
        public int hpregen;
        public int speed;
        public int radiusFocus;
        public int distanceToFlag;
        public int[] tag;
    }
}
