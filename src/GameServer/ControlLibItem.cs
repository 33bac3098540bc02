/*
 * Serializable tree of client settings. The single client object holds the level map layout,
 * dailyChestId, last-chance options with a PriceLibItem list, and integer ranges and speeds for
 * towers, enemies and heroes. The nested classes follow the nesting of the serialized data,
 * because field names map to keys.
 */
namespace GameServer
{
    [System.Serializable]
    public class ControlLibItem
    {
        public Client client;

        [System.Serializable]
        public class Client
        {
            public Level level;

            /// <summary>
            /// A single chest id, kept apart from the per-chest ChestLibItem records.
            /// </summary>
            public int dailyChestId;


            public float towerRadiusFlattenCoef;
            public bool isLastChanceActive;
            public bool isLastChanceAdvAvailable;
            public int lastChanceAdLimit;
            public PriceLibItem[] lastChancePrice;

            public int towerMiddleRange;
            public int towerFarRange;

            public int enemyFarAttack;
            public int enemySlowSpeed;
            public int enemyFastSpeed;
            public int enemyVeryFastSpeed;

            public int heroFarRange;

            [System.Serializable]
            public class Level
            {
                public Map map;

                [System.Serializable]
                public class Map
                {
                    /// <summary>
                    /// The map carries two sizes: its own size and, under tile, the size of one
                    /// tile, both as width and height.
                    /// </summary>
                    public Tile tile;
                    public Size size;
                    
                    [System.Serializable]
                    public class Tile
                    {
                        public Size size;
                    }

                    [System.Serializable]
                    public class Size
                    {
                        public int width;
                        public int height;
                    }
                }
            }

            [System.Serializable]
            public class Probability
            {
                public int id;
                public int probability;
            }
        }
    }
}
