/*
 * One entry of the notificationMobile section: an array of text variants, each with a title, a
 * message and a short message, plus int settings, a name and a drop list.
 */
namespace GameServer
{
    [System.Serializable]
    public class NotificationLibItem
    {
        public NotificationText[] text;
        public int id;
        public string name;
        public int targeting;
        public int priority;
        public int interval;
        public DropLibItem[] drop;
        [System.Serializable]
        public class NotificationText
        {
            public string title;
            public string message;
            public string shortMessage;
        }
    }
}
