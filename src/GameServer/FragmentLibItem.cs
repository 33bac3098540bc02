/*
 * Serializable fragment record holding an id and a title.
 */
namespace GameServer
{
    [System.Serializable]
    public class FragmentLibItem
    {
        public int id;
        public string title;
    }
}
