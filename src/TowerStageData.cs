/*
 * Holds the second- and third-stage upgrade data shared by the towers listed in TowerIdList: the
 * silver price and sell drop for each stage, plus the damage, cooldown and range modifiers. Each
 * list stores stage 2 at index 0 and stage 3 at index 1, matching StageType. TowerTypeData's
 * constructor searches ItemDic for its tower id, so Load must run before towers are loaded.
 * Currency id 1 must already be in CurrencyTypeData.itemDic.
 */
using System.Collections.Generic;
using GameServer;

public class TowerStageData
{
    public enum StageType
    {
        Second = 0,
        Third = 1
    }
    
    public readonly int Id;
    public readonly List<int> TowerIdList;
    public readonly List<ResourceData> Price = new List<ResourceData>(2);
    public readonly List<ResourceData> SellDrop = new List<ResourceData>(2);

    private readonly List<int> _damageMod = new List<int>(2);
    private readonly List<int> _cooldownMod = new List<int>(2);
    private readonly List<int> _rangeMod = new List<int>(2);

    public TowerStageData(TowerPhaseLibItem libItem)
    {
        Id = libItem.id;
        TowerIdList= new List<int>(libItem.motherTower);
        CurrencyTypeData silver = CurrencyTypeData.itemDic[1];
        
        Price.Add(new ResourceData(new List<IResourceItem>(1){new CurrencyPriceData(silver, libItem.phasePrice2)}));
        Price.Add(new ResourceData(new List<IResourceItem>(1){new CurrencyPriceData(silver, libItem.phasePrice3)}));
        SellDrop.Add(new ResourceData(new List<IResourceItem>(1){new CurrencyDropData(silver, libItem.sellDrop2)}));
        SellDrop.Add(new ResourceData(new List<IResourceItem>(1){new CurrencyDropData(silver, libItem.sellDrop3)}));

        _damageMod.Add(libItem.atackMod2);
        _damageMod.Add(libItem.atackMod3);
        _cooldownMod.Add(libItem.speedMod2);
        _cooldownMod.Add(libItem.speedMod3);
        _rangeMod.Add(libItem.rangeMod2);
        _rangeMod.Add(libItem.rangeMod3);
    }

    public static readonly Dictionary<int,TowerStageData> ItemDic = new Dictionary<int, TowerStageData>();
    public static void Load(JSONContainer lib)
    {
        ItemDic.Clear();
        foreach (TowerPhaseLibItem libItemId in lib.response.towerPhase)
        {
            ItemDic.Add(libItemId.id, new TowerStageData(libItemId));
        }
    }

    /// <summary>
    /// Stage 1 or lower gives 1. A stageNum equal to StageLevel.Stage2 reads index 0, and any other
    /// higher stage reads index 1. The percent becomes a multiplier, so a modifier of 25 gives
    /// 1.25.
    /// </summary>
    public float GetDamageMod(int stageNum)
    {
        if (stageNum <= 1) return 1f;
        int index = (stageNum == StageLevel.Stage2) ? (int) StageType.Second : (int) StageType.Third;
        return (100f + _damageMod[index]) / 100;
    }

    /// <summary>
    /// Uses the inverse form, so a modifier of 25 gives 100/125 = 0.8, and a positive modifier
    /// shortens the cooldown.
    /// </summary>
    public float GetCooldownMod(int stageNum)
    {
        if (stageNum <= 1) return 1f;
        int index = (stageNum == StageLevel.Stage2) ? (int) StageType.Second : (int) StageType.Third;
        return 100f / (100f + _cooldownMod[index]);
    }

    public int GetRangeAdd(int stageNum)
    {
        if (stageNum <= 1) return 0;
        int index = (stageNum == StageLevel.Stage2) ? (int) StageType.Second : (int) StageType.Third;
        return _rangeMod[index];
    }
}
