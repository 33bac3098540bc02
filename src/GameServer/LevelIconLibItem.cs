/*
 * One level icon entry: an int array named level, its texts, an asset string, needs, the ids of a
 * dialog before and after, slot counts, store links and a developing flag.
 */
using UnityEngine;

namespace GameServer
{
    [System.Serializable]
    public class LevelIconLibItem
    {
        public int id;
        public int[] level;
        public string title;
        public string description;
        public int[] buffOfferList;
        public string asset;
        public int dotId;
        public NeedLibItem[] needs;
        /// <summary>
        /// dialog is a single nested object holding preId and postId, not an array.
        /// </summary>
        public Dialog dialog;
        public int slotsNumber;
        public int slotsLocked;
        public int effect;
        public string andLink; //android markets upgrade link
        public string iosLink; //ios markets upgrade link
        public bool developing;

        [System.Serializable]
        public class Dialog
        {
            public int preId;
            public int postId;
        }
    }
}
