/*
 * One need: an id under the JSON key _id, and a data object holding value and id.
 */
namespace GameServer
{
    [System.Serializable]
    public class NeedLibItem
    {
        public int _id;
        public Data data;
        [System.Serializable]
        public class Data
        {
            public int value;
            public int id;
        }
    }
}
