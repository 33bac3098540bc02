/*
 * Serializable record pairing an id and title with a list of integers.
 */
namespace GameServer {
    [System.Serializable]
    public class ModificatorIconLibItem {
        public int id;
        public string title;
        public int[] list;
    }
}
