/*
 * Serializable buff record: text, prevId, PriceLibItem arrays for price and technologyPrice,
 * AbilityLibItem entries, drops, usePath, tags, technologyTime and grade.
 */
using System;

namespace GameServer
{
    [System.Serializable]
    public class BuffLibItem
    {
        public int id;
        public string title;
        public string description;

        public int prevId;

        public PriceLibItem[] price;
        public PriceLibItem[] technologyPrice;
        public AbilityLibItem[] abilityList;

        public DropLibItem[] drop;

        public bool usePath;
        public int[] tag;

        public int technologyTime;
        public int grade;
    }
}
