/*
 * Serializable resist record: id, title, tag integers and integer values for damage, aoe, slowdown
 * and poison.
 */
using System;

namespace GameServer
{
    [System.Serializable]
    public class ResistLibItem
    {
        public int id;
        public string title;
        public int[] tag;
        public int damage;
        public int aoe;
        public int slowdown;
        public int poison;
    }
}
