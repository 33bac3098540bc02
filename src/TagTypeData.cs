/*
 * Holds one tag from the loaded library and keeps all tags in TagTypeDic by id. Load clears and
 * refills it, and resist, soldier and tower types look tags up there, so it has to run before
 * their loads.
 */
using System.Collections.Generic;
using GameServer;

public class TagTypeData
{   
    public static readonly Dictionary<int, TagTypeData> TagTypeDic = new Dictionary<int, TagTypeData>();

    public const int BUFF_ON_START_LEVEL = 12;
    public const int BUFF_FOR_REKLAMA = 13;
    public const int FLYING_ENEMY = 2;

    public readonly int    id;
    public readonly string name;
    public readonly string title;

    public TagTypeData(TagLibItem libItem)
    {
        id = libItem.id;
        this.name = libItem.name;
        title    = libItem.title;
    }
    
    public static void Load(JSONContainer lib)
    {
        
        TagTypeDic.Clear();
        foreach (var item in lib.response.tag)
        {
            TagTypeDic.Add(item.id, new TagTypeData(item));
        }
    }
}
