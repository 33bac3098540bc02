/*
 * Holds one resist entry from the loaded library and picks which of its values applies to an
 * incoming modificator. Load rebuilds the shared ResistTypeDic by id. Each entry looks up its tag
 * ids in TagTypeData.TagTypeDic, so tags must be loaded first.
 */
using System.Collections.Generic;
using GameServer;

public class ResistTypeData
{
    public readonly int      id;
    public readonly int      damage;
    public readonly int      aoe;
    public readonly int      slowdown;
    public readonly int      poison;
    
    public readonly List<TagTypeData> tagList = new List<TagTypeData>();
    
    public ResistTypeData(ResistLibItem libItem)
    {
        id        = libItem.id;
        damage    = libItem.damage;
        aoe       = libItem.aoe;
        slowdown  = libItem.slowdown;
        poison    = libItem.poison;
        
        foreach (int tagId in libItem.tag)
        {
            tagList.Add(TagTypeData.TagTypeDic[tagId]);
        }
    }

    /// <summary>
    /// Checks in order: a Poison-type modificator gets poison, any other with radiusMax above zero
    /// gets aoe, and everything else gets damage.
    /// </summary>
    public int GetResist(ModificatorTypeData modificator)
    {
        var type = modificator.type;
        if (type == ModificatorTypeData.ModificatorType.Poison)
        {
            return poison;
        }
        if (modificator.radiusMax > 0)
        {
            return aoe;
        }
        return damage;
    }

    public static readonly Dictionary<int, ResistTypeData> ResistTypeDic = new Dictionary<int, ResistTypeData>();
    public static void Load(JSONContainer lib)
    {
        ResistTypeDic.Clear();
        foreach (ResistLibItem item in lib.response.resist)
        {
            ResistTypeDic.Add(item.id, new ResistTypeData(item));
        }
    }
}
