/*
 * Serializable record pairing an integer id with a name.
 */
using System;

namespace GameServer
{
    [System.Serializable]
    public class CharacterLibItem
    {
        public int id;
        public string name;
    }
}
