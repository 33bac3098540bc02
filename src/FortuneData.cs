/*
 * Loads fortune entries into itemDic by id, each with two slot lists built from the freeSpin and
 * paySpin drop arrays.
 */
using System.Linq;
using System.Collections.Generic;

public class FortuneData
{
    public readonly int id;
    public readonly string title;

    public readonly List<ResourceData> freeSlotList = new List<ResourceData>();
    public readonly List<ResourceData> paySlotList = new List<ResourceData>();

    private FortuneData(GameServer.FortuneLibItem libItem)
    {
        id = libItem.id;
        title = libItem.title;
        
        // Each drop item is wrapped in a one-element array so it becomes its own ResourceData
        // slot; three freeSpin drops give three slots rather than one combined slot.
        foreach (GameServer.DropLibItem[] item in libItem.freeSpin.Select(item => new[]{item}).ToList()) {
            freeSlotList.Add(new ResourceData(item, string.Format("FortuneData {0}", id)));
        }
        
        foreach (GameServer.DropLibItem[] item in libItem.paySpin.Select(item => new[]{item}).ToList()) {
			paySlotList.Add(new ResourceData(item, string.Format("FortuneData {0}", id)));
        }
    }
    
    public static readonly Dictionary<int, FortuneData> itemDic = new Dictionary<int, FortuneData>();
    public static void Load(GameServer.JSONContainer lib)
    {
        itemDic.Clear();
        foreach (GameServer.FortuneLibItem item in lib.response.fortune) {
			itemDic.Add(item.id, new FortuneData(item));
        }
    }
}
