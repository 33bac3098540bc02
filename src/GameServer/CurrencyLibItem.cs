/*
 * Serializable currency record with an id and title, name, preview and type strings.
 */
using System;

namespace GameServer
{
    [System.Serializable]
    public class CurrencyLibItem
    {
        public int id;
        public string title;
        public string name;
        public string preview;
        public string type;
    }
}
