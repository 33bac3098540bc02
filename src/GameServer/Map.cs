/*
 * Layout of a zone map: a background id and level icons placed by float position and size.
 * ZoneLibItem.map uses this class, not LevelLibItem.Map.
 */
namespace GameServer
{
    [System.Serializable]
    public class Map
    {
        public LevelIcon[] levelIcon;
        public int bgId;

        [System.Serializable]
        public class LevelIcon
        {
            public float x;
            public float y;
            public int iconId;
            public float width;
            public float height;
            public int[] level;
        }
    }
}
