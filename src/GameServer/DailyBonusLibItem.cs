/*
 * One dailyBonus entry from the library JSON: a day number, title and description texts, and a
 * drop list.
 */
namespace GameServer
{
    [System.Serializable]
    public class DailyBonusLibItem
    {
        public int id;
        public int day;
        public string title;
        public string description;
        public DropLibItem[] drop;
    }
}
