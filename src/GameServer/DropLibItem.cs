/*
 * Serializable drop entry: an _id plus a data block holding a chestId, arrays of items and
 * options, and data and probability integers.
 */
using System;

namespace GameServer
{
    [Serializable]
    public class DropLibItem
    {
        public int _id;
        public Data data;

        [Serializable]
        public class Data
        {
            public int chestId;
            public Items[] items;
            public Options[] options;

            public int data;
            public int probability;

            [Serializable]
            public class Options
            {
                /// <summary>
                /// Each Options element wraps its fields in one inner object named options, which
                /// follows an element-within-key nesting in the serialized form.
                /// </summary>
                public OptionsOfOptions options;

                [Serializable]
                public class OptionsOfOptions
                {
                    public int value;
                    public int probability;
                    public int delta;
                    public int type;
                }
            }

            [Serializable]
            public class Items
            {
                /// <summary>
                /// Items elements wrap an inner items object in the same way, holding probability,
                /// count and id.
                /// </summary>
                public ItemsOfItems items;

                [Serializable]
                public class ItemsOfItems
                {
                    public int probability;
                    public int count;
                    public int id;
                }
            }
        }
    }
}
