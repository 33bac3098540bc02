/*
 * Builds a soldier type from its library entry, scaling and checking its stats and resolving its
 * abilities, resists and tags. The constructor reads the TagTypeData, ResistTypeData and
 * ModificatorTypeData dictionaries, so those must be loaded before Load fills SoldierTypeDic.
 * RootGenId traces a soldier back to the tower line that spawns it by scanning
 * TowerTypeData.itemDic, so it only gives a line result after towers are loaded and their
 * rootGenId values are set.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;

public class SoldierTypeData
{
    public const int HOLY_ROCK = 8;

    public readonly int      id;
    public readonly string   title;
    public readonly string   description;
    public readonly int      hp;
    public readonly float    hpregen;
    public readonly int      radiusFocus2;
    public readonly int      distanceToFlag;
    public readonly float    speed;
    public readonly List<TagTypeData> tagList = new List<TagTypeData>();
    public readonly List<AbilityData> abilityList = new List<AbilityData>(1);
    public readonly List<ResistTypeData> resistList = new List<ResistTypeData>(1);
    
    public SoldierTypeData(SoldierLibItem libItem)
    {
        id              = libItem.id;
        title           = libItem.title;
        description     = libItem.description;
        hp              = libItem.hp;
        Debug.AssertFormat(hp > 0, "Soldier id {0} hp {1} <= 0", id, hp);

        // The library stores hpregen and speed in tenths, so a library speed of 15 becomes 1.5.
        hpregen         = libItem.hpregen * 0.1f;
        
        speed           = libItem.speed * 0.1f;
        Debug.AssertFormat(speed > 0, "Soldier id {0} speed {1} <= 0", id, speed);

        // Keeps the square of radiusFocus, e.g. 150 becomes 22500; the plain value is not stored.
        radiusFocus2    = libItem.radiusFocus * libItem.radiusFocus;
        distanceToFlag  = libItem.distanceToFlag;
        Debug.AssertFormat(distanceToFlag >= 16, "Soldier id {0} distanceToFlag {1} < 16", id, distanceToFlag);
        Debug.AssertFormat(distanceToFlag <= 96, "Soldier id {0} distanceToFlag {1} > 96", id, distanceToFlag);
        Debug.AssertFormat(libItem.abilityList.Length > 0, "Soldier {0} has {1} abilities", id, libItem.abilityList.Length);
        Debug.AssertFormat(libItem.abilityList.All(a => a.modificatorList.Length > 0), "Soldier {0} has zero modificators", id);
        Debug.AssertFormat(libItem.abilityList.All(a => a.modificatorList.All(m => ModificatorTypeData.ModificatorTypeDic.ContainsKey(m))), "Soldier {0} has not existing modificator", id);
        
        for (int i = 0; i < libItem.abilityList.Length ; i++)
        {
            abilityList.Add(new AbilityData(i, libItem.abilityList[i]));
        }

        // The first ability decides which rule applies. With no positive range, radiusFocus alone
        // must be at least 128. Otherwise the range must be at least 128 and radiusFocus may not
        // exceed it.
        int range = abilityList[0].Range;
        if(range <= 0)
        {
            Debug.AssertFormat(libItem.radiusFocus >= 128, "Soldier id {0}  radiusFocus {1} < 128", id, libItem.radiusFocus);
        }
        else
        {
            Debug.AssertFormat(range >= 128, "Soldier id {0}  range {1} < 128", id, range);
            Debug.AssertFormat(libItem.radiusFocus <= range, "Soldier id {0}  radiusFocus {1} > range {2}", id, libItem.radiusFocus, range);
        }
        
        Debug.AssertFormat(libItem.resistList.Length > 0, "Soldier {0} has {1} resists", id, libItem.resistList.Length);
        foreach (int resistId in libItem.resistList)
        {
            resistList.Add(ResistTypeData.ResistTypeDic[resistId]);
        }
        
        foreach (int tagId in libItem.tag)
        {
            tagList.Add(TagTypeData.TagTypeDic[tagId]);
        }

        Debug.AssertFormat(libItem.tag.Length > 0, "soldier {0} has {1} tags", id, libItem.tag.Length);
    }
    
    /// <summary>
    /// Finds the first tower ability, in dictionary order, that can spawn and whose first
    /// modificator spawns this soldier. It then returns the soldier spawned by the first ability of
    /// that tower's line root. Example: a higher-level tower that spawns soldier 9, whose line root
    /// spawns soldier 5, gives 5. A soldier that no tower spawns returns its own id.
    /// </summary>
    public int RootGenId
    {
        get
        {
            foreach (TowerTypeData towerType in TowerTypeData.itemDic.Values)
            {
                foreach (var towerAbility in towerType.abilityList)
                {
                    if (towerAbility.CanSpawn && towerAbility.modificatorList[0].spawnId == id)
                    {
                        TowerTypeData towerRootGen = TowerTypeData.itemDic[ towerType.rootGenId ];
                        return towerRootGen.abilityList[0].modificatorList[0].spawnId;
                    }
                }
            }

            return id;
        }
    }
    
    public static readonly Dictionary<int, SoldierTypeData> SoldierTypeDic = new Dictionary<int, SoldierTypeData>();
    public static void Load(JSONContainer lib)
    {
        SoldierTypeDic.Clear();
        foreach (SoldierLibItem item in lib.response.soldier)
        {
            SoldierTypeDic.Add(item.id, new SoldierTypeData(item));
        }
    }
}
