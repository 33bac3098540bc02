/*
 * One hero entry: shared fields at the top, plus a props array of stat records, each with its own
 * level and experience values.
 */
namespace GameServer
{
    [System.Serializable]
    public class HeroLibItem
    {
        public int id;
        public string title;
        public string description;
        public int[] tag;
        public int radiusExp;
        public int respawnCooldown;
        public int distanceToFlag;
        /// <summary>
        /// Props repeats abilityList, resistList and respawnCooldown, so the same kind of value can
        /// appear at both the hero level and the props level; which one applies is decided by the
        /// code that reads them.
        /// </summary>
        public Props[] props;
        public PriceLibItem[] price;
        public AbilityLibItem[] abilityList;
        public string packId; // называется так же как товар в google play стор

        [System.Serializable]
        public class Props
        {
            public int level;
            public int experience;
            public int hp;
            public int hpregen;
            public int speed;
            public int radiusFocus;
            public AbilityLibItem[] abilityList;
            public int[] resistList;
            public int respawnCooldown;
        }
    }
}
