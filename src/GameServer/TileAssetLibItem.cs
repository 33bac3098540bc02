/*
 * Holds only an id for each tileAsset entry; JsonUtility skips any other keys in the entry.
 */
namespace GameServer
{
    [System.Serializable]
    public class TileAssetLibItem
    {
        public int id;
    }
}
