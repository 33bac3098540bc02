/*
 * One level of the library JSON as JsonUtility parses it: scalar settings, start currency, price
 * and drop lists, waves of enemy groups, and a map of tiles, objects, obstacles, tower spots,
 * paths and a hero spawn. Every nested class carries [System.Serializable], which JsonUtility
 * requires before it fills fields of that type.
 */
namespace GameServer
{
    [System.Serializable]
    public class LevelLibItem
    {
        public int id;
        public string description;
        public int dotId;
        public int hp;
        public int tier;
        public int fragmentCount;
        public bool enableHeroSelect;
        public DropLibItem[] startCurrency;
        public PriceLibItem[] price;
        public Available available;
        public string platformAction;
        /// <summary>
        /// The field and its JSON key are both spelled achievment; changing the field to another
        /// spelling would stop it from being filled.
        /// </summary>
        public AchievementLibItem achievment;
        public Wave[] wave;
        public DropLibItem[] drop;
        public Map map;
        public int exp;
        public int numLevel;

        [System.Serializable]
        public class Available
        {
            public int[] buff;
            public int[] tower;
        }

        [System.Serializable]
        public class Wave
        {
            public int timeout;
            /// <summary>
            /// Each Group carries count, pathId, timeout and id. Group.pathId has the same name as
            /// Map.Path.pathId, but nothing here checks that the two match.
            /// </summary>
            public Group[] group;
            public DropLibItem[] skipDrop;
            public int dialogId;

            [System.Serializable]
            public class Group
            {
                public int count;
                public int pathId;
                public int timeout;
                public int id;
            }
        }

        [System.Serializable]
        public class Map
        {
            /// <summary>
            /// TileAsset and ObjectAsset are placed by int x and y only, Tower by int x, y and z,
            /// and HeroSpawn and path points by float x, y and z.
            /// </summary>
            public TileAsset[] tileAsset;
            public ObjectAsset[] objectAsset;
            public ObstacleAsset[] obstacleAsset;
            public Tower[] tower;
            public Path[] path;
            public HeroSpawn heroSpawn;

            [System.Serializable]
            public class HeroSpawn
            {
                public float x;
                public float y;
                public float z;
            }

            [System.Serializable]
            public class Path
            {
                public int pathId;
                public bool isProcession;
                public Point[] points;

                [System.Serializable]
                public class Point
                {
                    public float x;
                    public float y;
                    public float z;
                }
            }

            [System.Serializable]
            public class Tower
            {
                public int x;
                public int y;
                public int z;
                public int towerId;
            }

            [System.Serializable]
            public class TileAsset
            {
                public int x;
                public int y;
                public int tileId;
                public bool canBuild;
            }

            [System.Serializable]
            public class ObjectAsset
            {
                public int x;
                public int y;
                public int objectId;
                public int width;
                public int height;
                public bool reflected;
            }

            [System.Serializable]
            public class ObstacleAsset
            {
                public int x;
                public int y;
                public bool canPass;
            }
        }
    }
}
