/*
 * One targeting rule from the library JSON. Its criteria reuse three small shapes: Range with min
 * and max, Inequality with lt and gt, and InequalityEnable, which adds an active flag and is used
 * only by lastSeen. Plain strings, an int array named defeat and an array of BoughtBank records,
 * each with a present flag and a bankType, make up the rest.
 */
namespace GameServer
{
	[System.Serializable]
	public class TargetingLibItem
	{
		public int id;
        public string title;
        public string type;
        public bool online;
        public Range level;
        public Inequality paid;
        public Inequality paidCount;
        public Range age;
        public Inequality lastPaid;
        public InequalityEnable lastSeen;
        public Inequality balance;
        public SocialPlatform platform;
        public string city;
        public string country;
        public Range creation;
        public BoughtBank[] boughtBankTypes;
        public int[] defeat;
        [System.Serializable]
        public class Range
        {
            public int min;
            public int max;
        }

        [System.Serializable]
        public class Inequality
        {
            public int lt;
            public int gt;
        }
        [System.Serializable]
        public class InequalityEnable
        {
            public bool active;
            public int lt;
            public int gt;
        }
        [System.Serializable]
        public class SocialPlatform
        {
            public string sex;
            public string[] ids;
        }
        [System.Serializable]
        public class BoughtBank
        {
            public bool present;
            public int bankType;
        }
    }
}
