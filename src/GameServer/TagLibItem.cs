/*
 * Serializable tag record with a name, a title and an integer id.
 */
using System;

namespace GameServer
{
    [System.Serializable]
    public class TagLibItem
    {
        public string name;
        public string title;
        public int id;
    }
}
