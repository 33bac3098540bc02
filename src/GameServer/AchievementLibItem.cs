/*
 * Serializable achievement record with an id, text, group, condition, level and value integers,
 * and DropLibItem entries.
 */
using System;

namespace GameServer
{
    [System.Serializable]
    public class AchievementLibItem
    {
        public int id;
        public string title;
        public string description;
        public int group;
        public int condition;
        public int level;
        public int value;

        public DropLibItem[] drop;
    }
}
