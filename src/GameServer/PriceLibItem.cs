/*
 * One price: an _id plus data.options, where each option wraps another options object holding an
 * id and a count. The JSON path to a count is therefore data.options[i].options.count.
 */
namespace GameServer
{
    [System.Serializable]
    public class PriceLibItem
    {
        public int _id;
        public Data data;

        [System.Serializable]
        public class Data
        {
            public Options[] options;

            [System.Serializable]
            public class Options
            {
                public OptionsOfOptions options;

                [System.Serializable]
                public class OptionsOfOptions
                {
                    public int id;
                    public int count;
                }
            }
        }
    }
}
