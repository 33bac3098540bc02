/*
 * Builds level-icon records from server library data, keeps them in a static dictionary keyed by
 * id, and provides a reverse lookup from a level id to its icon. Load clears IconDic and refills
 * it. Each constructor call copies the fields, checks them with Debug.AssertFormat and fills
 * needList through InventoryModel.LoadFromLib. A failed assertion logs an error instead of
 * throwing, so a malformed item is still stored.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelIconData
{
    public int id;
	public readonly string title;
    public readonly string description;
    public readonly int dotId;
    public readonly int preDialogId;
    public readonly int postDialogId;
    public int openSlotCount;
    public int adsSlotCount;
    public List<int> levelList = new List<int>(3);
    public List<int> buffOfferList = new List<int>(3);
    public readonly List<INeedItem> needList = new List<INeedItem>();

	public static readonly Dictionary<int, LevelIconData> IconDic = new Dictionary<int, LevelIconData>();
    
	public LevelIconData(GameServer.LevelIconLibItem libItem)
	{
		id = libItem.id;
        // Each icon is expected to cover exactly three levels; a wrong count only logs, and every
        // supplied level is still added.
        Debug.AssertFormat(libItem.level.Length == 3, "levelIcon {0}: levels {1}/{2}", id, libItem.level.Length, 3);
        levelList.AddRange(libItem.level);
        Debug.AssertFormat(libItem.level.Length > 0, "levelIcon {0}: level is empty!", id);
        title = libItem.title;
        Debug.AssertFormat(!string.IsNullOrEmpty(libItem.title), "levelIcon {0}: title is empty!", id);

        description = libItem.description;
        Debug.AssertFormat(libItem.buffOfferList.Length == 3, "levelIcon {0}: buffOfferList {1}/{2}", 
            id, libItem.buffOfferList.Length, 3);
        buffOfferList.AddRange(libItem.buffOfferList);
        Debug.AssertFormat(!string.IsNullOrEmpty(libItem.description), "levelIcon {0}: description is empty!", id);
        
        dotId = libItem.dotId;
        Debug.AssertFormat(libItem.dotId > 0, "levelIcon {0}: dotId = {1}", id, dotId);
        
		openSlotCount = libItem.slotsNumber;
        adsSlotCount = libItem.slotsLocked;
        
        // dialog is optional; when it is null, preDialogId and postDialogId keep their default of
        // 0.
        if (libItem.dialog != null)
        {
            preDialogId = libItem.dialog.preId;
            postDialogId = libItem.dialog.postId;
        }
        
        InventoryModel.LoadFromLib(needList, libItem.needs);
	}
	
	public static void Load(GameServer.JSONContainer lib) 
    {
        IconDic.Clear();
        
        foreach (var item in lib.response.levelIcon)
        {
			// Dictionary.Add throws on a repeated icon id.
			IconDic.Add(item.id, new LevelIconData(item));
        }
    }

    /// <summary>
    /// Linear scan over every icon's levelList, returning the first icon that contains levelId, or
    /// null if none does. If two icons list the same level, which one is returned depends on
    /// dictionary enumeration order.
    /// </summary>
    public static LevelIconData GetLocationByLevel(int levelId)
    {
        foreach (var iconData in IconDic.Values)
        {
            if (iconData.levelList.Contains(levelId))
            {
                return iconData;
            }
        }

        return null;
    }
}
