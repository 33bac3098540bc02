/*
 * Serializable record of an ability: a title, a description and an integer modificatorList.
 */
using System;

namespace GameServer
{
    [System.Serializable]
    public class AbilityLibItem
    {
        public string title;
        public string description;

        public int[] modificatorList;
    }
}
