/*
 * Serializable bank offer record: id and text, currency, amount and price, a packId string,
 * DropLibItem entries, a type code and a consumable flag.
 */
using System;

namespace GameServer
{
    [System.Serializable]
    public class BankLibItem
    {
        public int id;
        public string title;
        public string description;
        public int currency;
        public int amount;
        public int price;
        public string packId;
        public DropLibItem[] drop;
        public int type;
        public bool consumable;
    }
}
