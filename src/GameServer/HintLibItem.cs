/*
 * One hint entry: its texts, an asset string and an int array named levels.
 */
namespace GameServer
{
    [System.Serializable]
    public class HintLibItem
    {
        public int id;
        public string title;
        public string description;
        public string asset;
        public int[] levels;
    }
}
