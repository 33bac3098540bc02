/*
 * One zone entry: texts, a type, store links, needs, an achievement record spelled achievment, a
 * GameServer.Map layout and a zone number.
 */
using UnityEngine;

namespace GameServer
{
    [System.Serializable]
    public class ZoneLibItem
    {
        public int id;
        public string title;
        public string description;
        public string type;
        public string platformAction;
        public AchievementLibItem achievment;
        public string andLink;
        public string iosLink;
        public NeedLibItem[] needs;
        public Map map;
        public int zoneNumber;
    }
}
