/*
 * One dialog from the library JSON: an id and its phrases. Each phrase has a character id, a side,
 * an order number and text, and the order field is separate from the phrase's position in the
 * array.
 */
namespace GameServer
{
    [System.Serializable]
    public class DialogLibItem
    {
        public int id;
        public Phrases[] phrases;

        [System.Serializable]
        public class Phrases
        {
            public int character;
            public string side;
            public int order;
            public string text;
        }
    }
}
