/*
 * An object asset id and its size, with width and height nested under a size key in the JSON.
 */
namespace GameServer
{
    [System.Serializable]
    public class ObjectAssetLibItem
    {
        public int id;
        public Size size;

        [System.Serializable]
        public class Size
        {
            public int width;
            public int height;
        }
    }
}
