/// <summary>
/// Класс, описывающий данные модели для воссоздания
/// </summary>
[System.Serializable]
public class LevelModelReplay
{
    /// <summary>
    /// Level id; the replay constructor looks it up in LevelData.LevelDic.
    /// </summary>
    public int data;

    public WaveModelReplay[] waveList;

    /// <summary>
    /// Dictionaries are stored as arrays; each entry's own id becomes its key again on load.
    /// </summary>
    public EnemyModelReplay[] enemyDic;

    public CellModelReplay[] cellList;

    public TowerModelReplay[] towerList;

    public AbilityModelReplay[] abilityList;

    public FireTraceModelReplay[] fireTraceDic;

    public SoldierModelReplay[] soldierDic;

    public HitPointModelReplay baseHealthHistory;

    public InventoryModelReplay inventory;

    public HeroModelReplay[] heroList;
}
