/*
 * Serializable fragment group record: id, title and an integer list.
 */
namespace GameServer
{
    [System.Serializable]
    public class FragmentGroupLibItem
    {
        public int id;
        public string title;
        public int[] list;
    }
}
