/*
 * Describes one tower type from the library and, across all types, the upgrade lines they form.
 * Load creates every type and links each to its predecessor through nextGradeList. InitGradeDic
 * then groups towers into GenLineDic lines and sets rootGenId and rootTypeId, which IsMaxUpgrade,
 * NextLevel, FragmentId and SoldierTypeData.RootGenId read. Each constructor pulls tags,
 * modificators, currency and stage data from their shared dictionaries, so those must be loaded
 * first. The upgrade-timer members read the player's grade info through Main.Instance and compare
 * it with PFExtension.GetTimestamp.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using PFExtensions;
using ProgressType = PlayerModel.ProgressType;

public class TowerTypeData
{    
    public const int MAX_TOWER_LEVEL             = 15;
    public const int NEXTGEN_AVAILABLE_TOWER_LEVEL = 5;
    public const int MAX_STAGE = 3;
    public int    Id;
    public int    rootTypeId;
    public int    rootGenId;
    public readonly string     Title;
    public readonly string     Description;
    public int    radiusRally;
    public readonly float      rotationSpeed;
    public readonly ResourceData technologyPrice;
    public readonly int       prevId;
    public readonly int       technologyTime;
    public readonly int       Generation;
    public int       Level;
    /// <summary>
    /// Index 0 is the base drop. When stage data is found, one entry per stage follows; each holds
    /// only silver and adds that stage's drop to the previous entry's silver.
    /// </summary>
    public readonly List<ResourceData> sellDrop = new List<ResourceData>();
    public readonly TowerStageData stageData;
    public string recommend;
    
    public readonly List<TagTypeData>   tagList = new List<TagTypeData>();
    public readonly List<AbilityData>   abilityList = new List<AbilityData>(0);
    /// <summary>
    /// Index 0 is the base price, followed by the stage prices from stageData; TotalSilver sums the
    /// first entries of this list.
    /// </summary>
    public readonly List<ResourceData>       price = new List<ResourceData>();
    public List<TowerTypeData> nextGradeList = new List<TowerTypeData>();
    
    /// <summary>
    /// Each family array lists three tower ids. GetAchieveGroupId maps any of them to one progress
    /// group, and FIRST_GRADES and DEFAULT_TOWERS take each family's first id.
    /// </summary>
    public static readonly int[]     HOLY_POST_FIRST = { 1, 2, 17};
    public static readonly int[]     HOLY_POST_SECOND = { 401, 18, 19};
    public static readonly int[]     SALT_CATAPULT = { 3, 4, 20};
    public static readonly int[]     ORGAN = { 7, 8, 12};
    public static readonly int[]     BELL = { 14, 15, 16};
    public static readonly int[]     BALLISTA = { 13, 23, 24};
    public static readonly int[]     LANTERN = { 25, 26, 27};
    public static readonly int[]     BURP = { 28, 29, 30};
    public static readonly int[]     HOLY_BOOM = { 5, 6, 11};
    public static readonly int[]     LIGHT = { 25, 26, 27};
    public static readonly int[]     FIRST_GRADES = { HOLY_POST_FIRST[0],
                                                       HOLY_POST_SECOND[0],
                                                       SALT_CATAPULT[0],
                                                       ORGAN[0],
                                                       BELL[0],
                                                       BALLISTA[0],
                                                       LANTERN[0],
                                                       BURP[0],
                                                       HOLY_BOOM[0] };
    public static readonly int[]     DEFAULT_TOWERS = { SALT_CATAPULT[0],
                                                        HOLY_BOOM[0],
                                                        HOLY_POST_FIRST[0],
                                                        HOLY_POST_SECOND[0] };
    
    
    public static readonly Dictionary<int, TowerTypeData> itemDic = new Dictionary<int, TowerTypeData>();

    public TowerTypeData(TowerLibItem libItem)
    {
        Id                       = libItem.id;
        Description              = libItem.description;
                
        prevId                   = libItem.prevId;
        Debug.AssertFormat(prevId != Id,               "TowerTypeData id {0} = prevId {1}", Id, prevId);
        
        Title                    = libItem.title;
        radiusRally              = libItem.radiusRally;
        Generation               = libItem.grade;
        Level                    = libItem.towerLevel;
        recommend                = libItem.recommend;
        technologyPrice          = new ResourceData(libItem.technologyPrice);
        Debug.AssertFormat(Level == 1 || technologyPrice.HasFragment, "Tower {0} gen {1} level {2} tech price must contain fragments", Id, Generation, Level);
        price.Add(new ResourceData(libItem.price));
        sellDrop.Add(new ResourceData(libItem.sellDrop, string.Format("TowerTypeData {0}", Id)));

        stageData = null;
        // Takes the first stage entry, in dictionary order, whose tower list contains this id.
        // Example: a base sell drop of 50 silver with stage drops of 30 and 40 gives sellDrop
        // silver of 50, 80 and 120.
        foreach (var stage in TowerStageData.ItemDic.Values)
        {
            if (stage.TowerIdList.Contains(Id))
            {
                stageData = stage;
                price.AddRange(stageData.Price);
                CurrencyTypeData silver = CurrencyTypeData.itemDic[1];
                foreach (ResourceData currentResourceData in stageData.SellDrop)
                {
                    ResourceData resource = new ResourceData(new List<IResourceItem>()
                    {
                        new CurrencyDropData(silver, sellDrop[sellDrop.Count-1].Silver + currentResourceData.Silver)
                    });
                    sellDrop.Add(resource);
                }
                break;
            }
        }
        
        technologyTime           = libItem.technologyTime;
        rotationSpeed            = libItem.turnSpeed;
        
        foreach (int tagId in libItem.tag)
        {
            tagList.Add(TagTypeData.TagTypeDic[tagId]);
        }

        Debug.AssertFormat(libItem.tag.Length > 0, "tower {0} has {1} tags", Id, libItem.tag.Length);
        Debug.AssertFormat(libItem.abilityList.Length > 0, "Tower {0} Have {1} abilities", Id, libItem.abilityList.Length);
        
        Debug.AssertFormat(libItem.abilityList.All(a => a.modificatorList.Length > 0), "Tower {0} has zero modificators", Id);
        Debug.AssertFormat(libItem.abilityList.All(a => a.modificatorList.All(m => ModificatorTypeData.ModificatorTypeDic.ContainsKey(m))), "Tower {0} has not existing modificator", Id);
        
        for (int i = 0; i < libItem.abilityList.Length; i++)
        {
            abilityList.Add(new AbilityData(i, libItem.abilityList[i]));
        }

        // Range and BulletSpeed both read the first ability, so the loop above must have created
        // at least one.
        Debug.AssertFormat(Range >= 256, "tower {0} range {1} < 256px", Id, Range);
        Debug.AssertFormat(abilityList[0].BulletSpeed > 0, "tower {0} bulletSpeed {1} <= 10px/sec", Id, abilityList[0].BulletSpeed);

        Debug.AssertFormat(stageData != null, "PhaseData для башни id {0} не существует", Id);
    }

    public int Range
    {
        get
        {
            return abilityList[0].Range;
        }
    }
    
    /// <summary>
    /// Returns the slow percent as a float, not a fraction. It uses the first ability's value, or
    /// the second's when the first is 0 and a second ability exists.
    /// </summary>
    public float Slowdown
    {
        get
        {
            int percent = abilityList[0].SlowPercent;
            if (percent == 0 && abilityList.Count > 1)
            {
                percent = abilityList[1].SlowPercent;
            }
            return percent;
        }
    }
    
    public bool IsMaxUpgrade
    {
        // GenLineDic lines hold one id per level starting at level 1, so a tower whose Level
        // reaches the line length is the last one.
        get { return Level >= GenLineDic[rootGenId].Count; }
    }
    
    public TowerTypeData NextLevel
    {
        get
        {
            if (IsMaxUpgrade) return null;
            
            var genList = GenLineDic[rootGenId];
            if (Level >= genList.Count) return this;
            // Level counts from 1 and the list from 0, so index Level is the next level: in a line
            // [10, 31, 32], a level-2 tower gets 32.
            return itemDic[genList[Level]];
        }
    }
    
    public bool IsUpgradeComplete
    {
        get 
        {
            // Only a level-1 tower that is the last entry of the player's generation list waits on
            // a timer, and it is complete once technologyTime has passed since
            // startUpgradeTimestamp. Every other case counts as complete at once.
            var gradeInfo = Main.Instance.player.Model.GetTowerGradeInfo(this);
            if (gradeInfo.generationGradeList.Count == 0 ||
                gradeInfo.generationGradeList.Last() != Id || Level != 1)
            {
                return true;
            }
            return  (PFExtension.GetTimestamp() >= gradeInfo.startUpgradeTimestamp + technologyTime);
        }
    }
    
    public int LeftedTimeUpgradeComplete
    {
        get
        {
            int timeUpgradeStart = Main.Instance.player.Model.GetTowerGradeInfo(this).startUpgradeTimestamp;
            // Goes negative once the upgrade time has passed.
            return timeUpgradeStart + technologyTime - PFExtension.GetTimestamp();
        }
    } 

    public static void Load(JSONContainer lib)
    {
        itemDic.Clear();
        foreach (TowerLibItem item in lib.response.tower)
        {
            itemDic.Add(item.id, new TowerTypeData(item));
        }

        // A second pass is needed so that every prevId target already exists. prevId 0 means no
        // predecessor, and any other id missing from the library throws KeyNotFoundException.
        foreach (TowerLibItem item in lib.response.tower)
        {
            if (item.prevId != 0)
            {
                itemDic[item.prevId].nextGradeList.Add(itemDic[item.id]);
            }
        }
        InitGradeDic();
    }

    public static readonly Dictionary<int, List<int>> GenLineDic = new Dictionary<int, List<int>>(30);
    /// <summary>
    /// Builds one line per level-1 tower, keyed by its id, listing that tower and then its
    /// higher-level successors. Each pass attaches the remaining towers whose prevId is a tower
    /// found in the previous pass and whose Level is higher, so lines grow one level per pass. A
    /// level-1 tower with a nonzero prevId starts a new generation's line, and its prevId links it
    /// to the previous generation.
    /// </summary>
    private static void InitGradeDic()
    {
        GenLineDic.Clear();
        List<TowerTypeData> firstGradeList = new List<TowerTypeData>(itemDic.Values);
        foreach (TowerTypeData towerType in firstGradeList)
        {
            if (towerType.Level == 1)
            {
                GenLineDic.Add(towerType.Id, new List<int>(MAX_TOWER_LEVEL) { towerType.Id });
                
                towerType.rootGenId = towerType.Id;
                if (towerType.prevId == 0)
                {
                    towerType.rootTypeId = towerType.Id;
                }
            }
        }

        List<TowerTypeData> currentGradeList = new List<TowerTypeData>(GenLineDic.Count);
        foreach (List<int> towerList in GenLineDic.Values)
        {
            TowerTypeData towerType = itemDic[towerList[0]];
            firstGradeList.Remove(towerType);
            currentGradeList.Add(towerType);
        }

        List<TowerTypeData> nextGradeList = new List<TowerTypeData>(GenLineDic.Count*2);
        while (firstGradeList.Count > 0)
        {
            nextGradeList.Clear();
            foreach (var currentGradeTower in currentGradeList)
            {
                foreach (var towerType in firstGradeList)
                {
                    if (towerType.prevId == currentGradeTower.Id && towerType.Level > currentGradeTower.Level)
                    {
                        towerType.rootGenId = currentGradeTower.rootGenId;
                        nextGradeList.Add(towerType);
                        GenLineDic[currentGradeTower.rootGenId].Add(towerType.Id);
                    }
                }
            }

            // If a pass attaches nothing while towers remain, those towers cannot join any line.
            // They are logged, and the method returns before rootTypeId is propagated below.
            if (nextGradeList.Count <= 0)
            {
                Debug.LogErrorFormat("Error InitGradeDic: {0}", firstGradeList.Aggregate(string.Empty, ( current,  tower) => current + string.Format(" {0}_{1}_{2}", tower.Id, tower.rootGenId, tower.rootTypeId)));
                return;
            } 
            currentGradeList.Clear();
            currentGradeList.AddRange(nextGradeList);
            foreach (var towerType in nextGradeList)
            {
                firstGradeList.Remove(towerType);
            }
        }

        // Pass i handles lines of generation i or lower. Each line root copies rootTypeId from its
        // prevId tower, then every member takes the root's rootGenId and rootTypeId. When a
        // generation-g root's parent lies in generation g-1, that parent was settled in an earlier
        // pass, so three passes reach generation 3 whatever the dictionary order.
        for (int i = 1; i <= MAX_STAGE; i++)
        {
            foreach (var towerList in GenLineDic.Values)
            {
                var firstTower = itemDic[towerList[0]];
                firstTower.rootGenId = firstTower.Id;
                if (firstTower.Generation > i) continue;
                var parent = itemDic.ContainsKey(firstTower.prevId) ? itemDic[firstTower.prevId] : null;
                if (parent != null)
                {
                    firstTower.rootTypeId = parent.rootTypeId;
                }
                for (int j = 1; j < towerList.Count; j++)
                {
                    var child = itemDic[towerList[j]];
                    child.rootGenId = firstTower.rootGenId;
                    child.rootTypeId = firstTower.rootTypeId;
                }
            }
        }
    }
    
    /// <summary>
    /// Integer-divides the argument by 60 to get min, then applies a piecewise linear count. A min
    /// of 1 or less gives 2. A min of 10 gives (int)(21.4286 - 0.142857) = 21. A min of 20, past
    /// the MAX_TOWER_LEVEL threshold of 15, gives (int)(14.69504 + 20.9787) = 35.
    /// </summary>
    public int GetCompleteUpgradeHardCount(int lefttedTimeStamp)
    {
        int min = lefttedTimeStamp / 60;

        if (min <= 1)
            return 2;
        else if (min >= MAX_TOWER_LEVEL)
            return (int)(0.734752f * min + 20.9787f);
        else
            return (int)(2.14286f * min - 0.142857f);
    }

    /// <summary>
    /// Sums the silver of the first phase price entries, so phase 2 is the base price plus the
    /// stage 2 price. A phase above price.Count throws ArgumentOutOfRangeException.
    /// </summary>
    public int TotalSilver(int phase)
    {
        int silverPrice = 0;

        for (int i = 0; i < phase; i++)
        {
            silverPrice += price[i].Silver;
        }

        return silverPrice;
    }
    
    /// <summary>
    /// Uses the first fragment in this tower's technology price, or else follows NextLevel until a
    /// tower has one. The line must reach such a tower before NextLevel turns null at its end.
    /// </summary>
    public int FragmentId
    {
        get
        {         
            if (technologyPrice.Fragment.Any())
            {
                return technologyPrice.Fragment.First().TypeId;
            }

            return NextLevel.FragmentId;
        }
    }
    
    /// <summary>
    /// Adds up the quantity of this fragment type across the technology prices of all loaded
    /// towers.
    /// </summary>
    public static int GetAllFragmentQuantity(int fragmentId)
    {
        int countFragment = 0;
        foreach (TowerTypeData t in itemDic.Values)
        {
            foreach (IResourceItem fragment in t.technologyPrice.Fragment)
            {
                if (fragment.TypeId == fragmentId)
                {
                    countFragment += fragment.Quantity;
                }
            }
        }

        return countFragment;
    }
    
    public override string ToString()
    {
        return string.Format("{0}:{1} gen {2} lvl {3} rootTypeId {4} rootGenId {5}", Id, Title, Generation, Level, rootTypeId, rootGenId);
    }
    
    /// <summary>
    /// Families are checked in the listed order, and both holy post families map to HolyArrow. An
    /// id in no family is logged and returns -1.
    /// </summary>
    public static int GetAchieveGroupId(int killByTowerId)
    {
        if (SALT_CATAPULT.Any(towerId => killByTowerId == towerId)) { return (int)ProgressType.Catapult; }
        if (HOLY_POST_FIRST.Any(towerId => killByTowerId == towerId) || HOLY_POST_SECOND.Any(towerId => killByTowerId == towerId)) { return (int)ProgressType.HolyArrow; }
        if (ORGAN.Any(towerId => killByTowerId == towerId)) { return (int)ProgressType.MagicBomb; }
        if (BELL.Any(towerId => killByTowerId == towerId)) { return (int)ProgressType.Tower; }
        if (BALLISTA.Any(towerId => killByTowerId == towerId)) { return (int)ProgressType.Ballista; }
        if (LANTERN.Any(towerId => killByTowerId == towerId)) { return (int)ProgressType.MagicMortair; }
        if (BURP.Any(towerId => killByTowerId == towerId)) { return (int)ProgressType.SulfurWell; }
        if (HOLY_BOOM.Any(towerId => killByTowerId == towerId)) { return (int)ProgressType.GoldenMace; }
        
        Debug.LogErrorFormat("There is no tower with id {0}", killByTowerId);
        return -1;
    }
}
