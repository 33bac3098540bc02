/*
 * One group type: an id, its texts and an array of Enemy records, each with a timeout, a count and
 * an id.
 */
namespace GameServer
{
    [System.Serializable]
    public class GroupTypeLibItem
    {

        public int id;
        public string title;
        public string description;
        public Enemy[] enemy;

        /// <summary>
        /// JsonUtility fills the enemy array only because this nested class carries
        /// [System.Serializable].
        /// </summary>
        [System.Serializable]
        public class Enemy
        {
            public int timeout;
            public int count;
            public int id;
        }
    }
}
