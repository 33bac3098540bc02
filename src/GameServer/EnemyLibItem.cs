/*
 * One enemy entry from the library JSON, which JsonUtility fills by matching keys to field names.
 * Combat numbers are plain ints, while drops, abilities, tags and resists are arrays of nested
 * records or ints.
 */
namespace GameServer
{
    [System.Serializable]
    public class EnemyLibItem
    {
        public int id;
        public int rootEnemyId; // links unique ID and common ID db
        public string title;
        public string description;
        public string asset;
        public DropLibItem[] drop;
        public int[] tag;
        public int hp;
        public int speed;
        public int damageBase;
        public int distanceToFlag;
        public int rank;
        public AbilityLibItem[] abilityList;
        public int[] resistList;
    }
}
