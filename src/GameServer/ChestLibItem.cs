/*
 * Serializable chest record: id, text, a time value, PriceLibItem arrays for openPrice and price,
 * DropLibItem entries and fragmentsAmount.
 */
using System;

namespace GameServer
{
    [System.Serializable]
    public class ChestLibItem
    {
        public int id;
        public string title;
        public string description;
        public int time;
        public PriceLibItem[] openPrice;
        public PriceLibItem[] price;
        public DropLibItem[] drop;
        
        public int fragmentsAmount;
    }
}
