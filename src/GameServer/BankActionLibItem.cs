/*
 * Serializable bank action record: id, text, person, duration, level, a type string, bankType, a
 * fields array, display and limit settings, and targeting.
 */
using System;

namespace GameServer
{
    [System.Serializable]
    public class BankActionLibItem
    {
        public int id;
        public string title;
        public string description;
        public int person;
        public int duration;
        public int level;
        public string type;
        public int bankType;
        /// <summary>
        /// Each element is an object that wraps a single id.
        /// </summary>
        public Fields[] fields;
        public bool showDate;
        public int limit;
        public bool limitReset;
        public int targeting;

        /// <summary>
        /// A nested class so that each array element maps to an object with an id key.
        /// </summary>
        [Serializable]
        public class Fields
        {
            public int id;
        }

    }
}
