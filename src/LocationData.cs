/*
 * Builds map locations from the server levelIcon list into IconDic by id. Each location holds
 * level ids, buff offers, slot counts, an effect, dialog ids and needs. GetLocationByLevel goes
 * from a level id to its location by scanning every location. GetLevel goes from an index to
 * LevelData through LevelData.LevelDic, which has to be loaded for it to return anything.
 */
using System.Collections.Generic;

public class LocationData
{
    public enum EffectType
    {
        Night = 1
    }

    public int id;
    public readonly string title;
    public readonly string description;
    public readonly int dotId;

    public readonly int preDialogId;
    public readonly int postDialogId;

    public int openSlotCount;
    public int adsSlotCount;

    public EffectType effect;

    public readonly string BundleLink;

    public bool developing;

    public List<int> levelList = new List<int>(3);
    public List<int> buffOfferList = new List<int>(3);

    public readonly List<INeedItem> needList = new List<INeedItem>();

    public LocationData(GameServer.LevelIconLibItem libItem)
    {
        id = libItem.id;

        // levelList takes every level from the library, whatever count the assertion checks.
        Debug.AssertFormat(libItem.level.Length == 3, "levelIcon {0}: levels {1}/{2}", id, libItem.level.Length, 3);
        levelList.AddRange(libItem.level);
        Debug.AssertFormat(libItem.level.Length > 0, "levelIcon {0}: level is empty!", id); 

        title = libItem.title;
        Debug.AssertFormat(!string.IsNullOrEmpty(libItem.title), "levelIcon {0}: title is empty!", id);

        description = libItem.description;

        Debug.AssertFormat(libItem.buffOfferList.Length == 3, "levelIcon {0}: buffOfferList {1}/{2}", id, libItem.buffOfferList.Length, 3);
		buffOfferList.AddRange(libItem.buffOfferList);

        Debug.AssertFormat(!string.IsNullOrEmpty(libItem.description), "levelIcon {0}: description is empty!", id); 
        
        dotId = libItem.dotId;
        Debug.AssertFormat(libItem.dotId > 0, "levelIcon {0}: dotId = {1}", id, dotId); 

        openSlotCount = libItem.slotsNumber;
        adsSlotCount = libItem.slotsLocked;

        // The cast accepts any integer; a value other than 1 produces an EffectType with no named
        // member.
        effect = (EffectType) libItem.effect;

        developing = libItem.developing;

        BundleLink = libItem.andLink;

        // Without a dialog block, both dialog ids stay 0.
        if (libItem.dialog != null) {

            preDialogId = libItem.dialog.preId;
            postDialogId = libItem.dialog.postId;
        }

        InventoryModel.LoadFromLib(needList, libItem.needs);
    }

    public static readonly Dictionary<int, LocationData> IconDic = new Dictionary<int, LocationData>();
    public static void Load(GameServer.JSONContainer lib)
    {
        IconDic.Clear();
        foreach (GameServer.LevelIconLibItem item in lib.response.levelIcon) {
            IconDic.Add(item.id, new LocationData(item));
        }
    }

    /// <summary>
    /// Returns the first location, in dictionary enumeration order, whose list contains the level,
    /// or null if none does. If two locations share a level, Dictionary does not define which one
    /// is returned.
    /// </summary>
    public static LocationData GetLocationByLevel(int levelId)
    {
        foreach (LocationData iconLoc in IconDic.Values) {
            if (iconLoc.levelList.Contains(levelId))
                return iconLoc;
        }

        return null;
    }

    public LevelData GetLevel(int index)
    {
        // Expects index to be zero or more; an index past the end, or a level id missing from
        // LevelDic, gives null.
        if(levelList.Count <= index)
            return null;

        LevelData levelData;
        if (LevelData.LevelDic.TryGetValue(levelList[index], out levelData)) {
            return levelData;
        }

        return null;
    }

    public int GetIndex(int levelId)
    {
        for (int i = 0; i < levelList.Count; ++i) {
            if (levelList[i] == levelId) {
                return i;
            }
        }

        // A level id not in the list also returns 0, the same value as for the first level.
        return 0;
    }
}
