/*
 * Turns the server's daily bonus entries into objects, each carrying its drop as ResourceData
 * tagged with the entry id for error messages. Load clears the table first, so it can be run
 * again.
 */
using System.Collections.Generic;

public class DailyBonusData
{
    public readonly int id;
    public readonly int day;
    public readonly string title;
    public readonly string description;

    public readonly ResourceData drop;
    
    private DailyBonusData(GameServer.DailyBonusLibItem libItem)
    {
        id = libItem.id;
        day = libItem.day;
        title = libItem.title;
        description = libItem.description;

        drop = new ResourceData(libItem.drop, string.Format("DailyBonusData {0}", id));
    }

    public static readonly Dictionary<int, DailyBonusData> itemDic = new Dictionary<int, DailyBonusData>();
    public static void Load(GameServer.JSONContainer lib)
    {
        itemDic.Clear();
        foreach (var item in lib.response.dailyBonus) {
			// The table is keyed by day, not by id, so two entries for the same day make Add
			// throw.
			itemDic.Add(item.day, new DailyBonusData(item));
        }
    }
}
