/*
 * Holds the whole state of one level (waves, enemies, cells, towers, abilities, fire traces,
 * soldiers and heroes) and answers time-based questions about it. One constructor builds a fresh
 * level from LevelData for play or bot runs. The other rebuilds a level from a LevelModelReplay,
 * and Serialize produces that replay, so the two must keep matching field by field. UpdateModel
 * stores localTime and advances every unit. GetWhenLivingEnemy, GetBuildTowerList and
 * GetBuildTowerStageList read localTime instead of taking a time, so they reflect the last
 * UpdateModel call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelModel
{
    public readonly LevelData data;

    public readonly HitPointModel baseHealthHistory;

    public readonly InventoryModel inventory;

    public enum PlayMode
    {
        GamePlay,

        Replay,

        Bot
    }

    /// <summary>
    /// Set once per constructor; the replay constructor always uses Replay, whatever mode the
    /// recorded level ran in.
    /// </summary>
    public readonly PlayMode WorkMode;

    /// <summary>
    /// List order matters: FirstWave is index 0, and GetWaveModel and GetSpawnTime map a 1-based
    /// waveNumber to index waveNumber - 1.
    /// </summary>
    public readonly List<WaveModel> waveList = new List<WaveModel>();

    /// <summary>
    /// Keyed by enemy id; when rebuilt from a replay, each EnemyModelReplay.id becomes the key
    /// again, so duplicate ids make Add throw.
    /// </summary>
    public readonly Dictionary<string, EnemyModel> enemyDic = new Dictionary<string, EnemyModel>(100);

    /// <summary>
    /// Capacity preallocated for a 20 by 20 grid, 400 cells; the list still grows past that if
    /// needed.
    /// </summary>
    public readonly List<CellModel> cellList = new List<CellModel>(20 * 20);

    public readonly List<TowerModel> towerList = new List<TowerModel>(10);

    public readonly List<AbilityModel> abilityList = new List<AbilityModel>(20);

    public readonly Dictionary<string, FireTraceModel> fireTraceDic = new Dictionary<string, FireTraceModel>(20);

    public readonly Dictionary<string, SoldierModel> soldierDic = new Dictionary<string, SoldierModel>(10);

    public readonly List<HeroModel> heroList = new List<HeroModel>(10);

    public readonly Dictionary<string, float> damageByUnit = new Dictionary<string, float>();

    public bool FakeWin;

    /// <summary>
    /// Written only by UpdateModel; it stays 0 after either constructor until the first update.
    /// </summary>
    public float localTime;

    public float nextFightTime;

    public float nextTowerSpawn;

    public float nextEnemySpawn;

    public float nextSoldierSpawn;

    public float nextAoeHit;

    public Vector3 heroPoint;

    public readonly PathFindController pathFinder;

    /// <summary>
    /// levelId must be a key of LevelData.LevelDic, otherwise the lookup throws
    /// KeyNotFoundException. Base health starts full, with both values set to baseMaxHp.
    /// </summary>
    public LevelModel(int levelId, PlayMode playMode, int heroTypeId = 1, int heroLevel = 0, List<AbilityData> abilityList = null)
    {
        WorkMode = playMode;
        data = LevelData.LevelDic[levelId];
        baseHealthHistory = new HitPointModel(data.baseMaxHp, data.baseMaxHp);
        inventory = new InventoryModel(this);                  
        heroPoint = data.heroSpawnPoint;
        HeroTypeData heroType;
        // An unknown heroTypeId adds no hero, so heroList stays empty and GetHero and GetPrevHero
        // return null.
        if (HeroTypeData.HeroTypeDic.TryGetValue(heroTypeId, out heroType))
        {
            heroList.Add(new HeroModel(0, data.heroSpawnPoint, heroType, heroLevel, abilityList, this));
        }
        pathFinder = new PathFindController(data);
    }

    /// <summary>
    /// Rebuilds a model from a replay, in Replay mode; pathFinder stays null here.
    /// </summary>
    public LevelModel(LevelModelReplay replay)
    {
        // Collections are rebuilt in a fixed order: waves, enemies, cells, towers, soldiers,
        // heroes, traces. Each model receives this, so it can see only the collections filled
        // before it.
        WorkMode = PlayMode.Replay;
        data = LevelData.LevelDic[replay.data];
        waveList.Clear();
        foreach (var waveReplay in replay.waveList)
        {
            waveList.Add(new WaveModel(waveReplay, this));
        }
        enemyDic.Clear();
        foreach (var enemyReplay in replay.enemyDic)
        {
            // Dictionary.Add throws ArgumentException if two enemy replays share an id; the same
            // holds for soldiers and fire traces below.
            enemyDic.Add(enemyReplay.id, new EnemyModel(enemyReplay, this));
        }
        cellList.Clear();
        foreach (var cellReplay in replay.cellList)
        {
            cellList.Add(new CellModel(cellReplay, this));
        }
        towerList.Clear();
        foreach (var towerReplay in replay.towerList)
        {
            towerList.Add(new TowerModel(towerReplay, this));
        }
        soldierDic.Clear();
        foreach (var enemyReplay in replay.soldierDic)
        {
            soldierDic.Add(enemyReplay.id, new SoldierModel(enemyReplay, this));
        }
        heroList.Clear();
        foreach (var heroReplay in replay.heroList)
        {
            heroList.Add(new HeroModel(heroReplay));
        }
        fireTraceDic.Clear();
        foreach (var traceReplay in replay.fireTraceDic)
        {
            fireTraceDic.Add(traceReplay.id, new FireTraceModel(traceReplay, this, 0));
        }
        // Build lists are loaded in a second pass, after towers, soldiers, heroes and traces
        // exist. It pairs cellList and replay.cellList by index, which lines up because cellList
        // was filled from replay.cellList in the same order.
        for (int index = 0; index < cellList.Count; index++)
        {
            cellList[index].LoadBuildList(replay.cellList[index]);
        }
        abilityList.Clear();
        foreach (var abilityReplay in replay.abilityList)
        {
            abilityList.Add(new AbilityModel(abilityReplay));
        }
        // Base health and inventory come last; the inventory receives this with every other
        // collection already filled.
        baseHealthHistory = new HitPointModel(replay.baseHealthHistory);
        inventory = new InventoryModel(replay.inventory,this);
    }

    /// <summary>
    /// Обновление объектов, присутсвующих в модели
    /// </summary>
    public void UpdateModel(float time)
    {
        // localTime is stored before any unit updates. Units are then advanced in the order
        // enemies, soldiers, heroes, towers, all with the same time.
        localTime = time;
        foreach (var enemy in enemyDic.Values)
        {
            enemy.UpdateState(time);
        }
        foreach (var soldier in soldierDic.Values)
        {
            soldier.UpdateState(time);
        }
        foreach (var hero in heroList)
        {
            hero.UpdateState(time);
        }
        foreach (var tower in towerList)
        {
            tower.UpdateState(time);
        }
    }

    /// <summary>
    /// Получить последную завершенную волну 
    /// </summary>
    public WaveModel GetLastCompletedWave(float time)
    {
        // Last in list order, not the highest spawnTime. Unlike GetCompetedWaves it needs
        // spawnTime strictly below time: a wave spawning at 10 is excluded here for time 10 but
        // can be counted there. Returns null when no wave qualifies.
        return waveList.LastOrDefault(item => item.spawnTime < time && item.IsCompleted(this,time));
    }

    /// <summary>
    /// Получить первую волну 
    /// </summary>
    public WaveModel FirstWave
    {
        get
        {
            // Throws ArgumentOutOfRangeException when waveList is empty; CompleteLevel reads it
            // without checking.
            return waveList[0];
        }
    }

    /// <summary>
    /// Получить следующую волну 
    /// </summary>
    public WaveModel GetNextWave(float time)
    {
        // A wave spawning exactly at time counts as next. Skipped waves are passed over. Returns
        // null when none is left.
        return waveList.FirstOrDefault(item => item.spawnTime >= time && item.isSkipped == false);
    }

    /// <summary>
    /// Получить текущую волну
    /// </summary>
    public WaveModel GetCurrentWave(float time)
    {
        // A skipped wave counts as current even if its spawnTime is still ahead. Among matches,
        // the last in list order wins.
        return waveList.LastOrDefault(item => item.spawnTime <= time || item.isSkipped);
    }

    /// <summary>
    /// Получить активные волны
    /// </summary>
    public List<WaveModel> GetActiveWaves(float time)
    {
        // Only waves with spawnTime at or before time qualify, so a wave that has not spawned yet
        // is never reported as active here.
        return waveList.FindAll(item => item.spawnTime <= time && item.IsCompleted(this, time) == false);
    }

     /// <summary>
    /// Получить завершенные волны
    /// </summary>
    public List<WaveModel> GetCompetedWaves(float time)
    {
        // For a given time, waves with spawnTime at or before it fall into this list or
        // GetActiveWaves depending on IsCompleted, while GetFutureWaves takes the rest.
        return waveList.FindAll(item => item.spawnTime <= time && item.IsCompleted(this, time));
    }

    /// <summary>
    /// Получить будущие волны
    /// </summary>
    public List<WaveModel> GetFutureWaves(float time)
    {
        // Strictly after time, and skipped waves are included, unlike GetNextWave.
        return waveList.FindAll(item => item.spawnTime > time);
    }

    /// <summary>
    /// Количество врагов в модели
    /// </summary>
    public int EnemyCount
    {
        get
        {
            return enemyDic.Count;
        }
    }

    /// <summary>
    /// Получить волну по индексу врага в модели
    /// </summary>
    public WaveModel GetWaveModel(int enemyIndex)
    {
        // The assert only logs; the list indexer below still throws for an out-of-range index.
        Debug.AssertFormat(enemyIndex < data.enemyList.Count, "Out of range: enemyIndex {0} enemyList {1}", enemyIndex, data.enemyList.Count);
        EnemyData enemy = data.enemyList[enemyIndex];
        GroupData group = enemy.groupData;
        // waveNumber is 1-based: waveNumber 1 reads waveList[0].
        WaveModel wave = waveList[group.waveNumber - 1];

        return wave;
    }

    /// <summary>
    /// Получить время спавна для врага в модели
    /// </summary>
    public float GetSpawnTime(int enemyIndex)
    {
        Debug.AssertFormat(enemyIndex < data.enemyList.Count, "Out of range: enemyIndex {0} enemyList {1}", enemyIndex, data.enemyList.Count);
        EnemyData enemy = data.enemyList[enemyIndex];
        GroupData group = enemy.groupData;
        WaveModel wave = waveList[group.waveNumber - 1];

        // Three offsets are summed: the enemy's offset within its group, the group's offset within
        // its wave, and the wave's start. Example: 0.5 + 3 + 20 = 23.5. The wave start comes from
        // the model, so a changed WaveModel.spawnTime shifts all its enemies.
        return enemy.spawnTime + group.spawnTime + wave.spawnTime;
    }

    /// <summary>
    /// Получить путь для врага
    /// </summary>
    public PathData GetPath(int enemyIndex)
    {
        // No range check here; enemyIndex must be valid and pathId must be a key of pathDict, or
        // the lookups throw.
        int id = data.enemyList[enemyIndex].groupData.pathId;
        return data.pathDict[id];
    }

    /// <summary>
    /// Получить тип врага
    /// </summary>
    public EnemyTypeData GetEnemyTypeData(int enemyIndex)
    {
        return data.enemyList[enemyIndex].typeData;
    }

    /// <summary>
    /// Получить ближайшее время, когда в модели присутствует активный враг
    /// </summary>
    public float GetWhenLivingEnemy()
    {
        // Returns localTime as soon as any enemy is enabled at it; otherwise it returns the
        // earliest later birth time. Example: localTime 5, no enabled enemy, births at 8 and 12,
        // so the result is 8. float.MaxValue means nothing was found.
        float minTime = float.MaxValue;
        foreach (var enemy in enemyDic.Values)
        {
            if (enemy.IsEnabled(localTime))
            {
                return localTime;
            }
            if (enemy.BirthTime > localTime && enemy.BirthTime < minTime)
            {
                minTime = enemy.BirthTime;
            }
        }
        // A wave whose enemyList is still empty also counts, with its spawnTime. This check does
        // not compare against localTime.
        foreach (var wave in waveList)
        {
            if (wave.enemyList.Count <= 0 && wave.spawnTime < minTime)
            {
                minTime = wave.spawnTime;
            }
        }
        return minTime;

    }

    /// <summary>
    /// Получить позицию на основе координат ячейки
    /// </summary>
    public Vector3 GetPos(int cellX, int cellY)
    {
        // Returns the centre of the cell, with the grid anchored at world zero and z set to 0.
        // Example: cell size 40 by 40, cell (2,3) gives (100, 140, 0).
        Vector3 pos = new Vector3((cellX + 0.5f)*ControlData.instance.cellSize.width, (cellY + 0.5f) * ControlData.instance.cellSize.height, 0);
        return pos;
    }

    /// <summary>
    /// Получить ячейку основываясь на заданной точке 
    /// </summary>
    public CellModel GetCell(Vector3 pos)
    {
        // Linear scan for the nearest cell centre by squared distance. Any point, even far off the
        // grid, gets a cell. Ties keep the earlier cell because of the strict comparison. An empty
        // cellList returns null.
        CellModel result = null;
        float minDist = float.MaxValue;
        foreach (var item in cellList)
        {
            float dist = (pos - item.position).sqrMagnitude;
            if (dist < minDist)
            {
                minDist = dist;
                result = item;
            }
        }
        return result;
    }

    /// <summary>
    /// Определяет, находится ли точка около пути
    /// </summary>
    /// <param name="pos">Точка для проверки нахождению у пути</param>
    /// <returns>Находится ли заданаая точка около пути</returns>
    public bool IsNearPath(Vector3 pos)
    {
        // The threshold is one cell width, compared strictly against the distance to the nearest
        // path. With no paths, PathDist returns float.MaxValue and the result is false.
        int offset = ControlData.instance.cellSize.width;
        return offset > PathDist(pos);
    }

    private float PathDist(Vector3 pos)
    {
        float result = float.MaxValue;
        foreach (var path in data.pathDict.Values)
        {
            var dist = path.GetDistance(pos);
            if(dist < result)
            {
                result = dist;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Получить текущего активного у модели героя
    /// </summary>
    public HeroModel GetHero(float time)
    {
        // The time argument is ignored; the most recently added hero is returned.
        if (heroList.Count <= 0)
        {
            return null;
        }
        return heroList[heroList.Count - 1];
    }

    /// <summary>
    /// Получить предыдущий активный герой
    /// </summary>
    public HeroModel GetPrevHero(float time)
    {
        // Returns the second-to-last hero; with a single hero, that same hero is returned. The
        // time argument is ignored.
        if (heroList.Count <= 0)
        {
            return null;
        }
        if(heroList.Count == 1)
        {
            return heroList[heroList.Count - 1];
        }
        return heroList[heroList.Count - 2];
    }   

    /// <summary>
    /// Количество уничтоженных врагов
    /// </summary>
    public int KilledCount
    {
        get 
        {
            // Counts every enemy flagged WillBeKilled, regardless of localTime.
            int result = 0;
            foreach (EnemyModel enemy in enemyDic.Values)
            {
                if (enemy.WillBeKilled)
                {
                    result++;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Получить время последний волны
    /// </summary>
    public float LastWave
    {
        get
        {
            // Starts at 0, so negative spawn times never lower it. Example: waves at 0, 30 and 60
            // give 61; an empty waveList gives 1.
            float result = 0;
            foreach (WaveModel wave in waveList)
            {
                if (wave.spawnTime > result)
                {
                    result = wave.spawnTime;
                }
            }
            return result + 1; // Минимальное время последней волны
        }
    }

    /// <summary>
    ///  Получить время, когда последний враг будет добит и, соответственно, условие для прекращения боя
    /// </summary>
    public float LastEnemyDeath
    {
        get
        {
            // Only an enemy dying after the running maximum moves it, and a NeedDeathSpawn enemy
            // adds 20 more. Dictionary order therefore matters. Example: LastWave 61; A dies at 70
            // with NeedDeathSpawn, giving 90; B dies at 85 and is skipped. If B came first, the
            // result would be 85.
            float result = LastWave;
            float maxDeath = result;
            foreach (EnemyModel enemy in enemyDic.Values)
            {
                if (enemy.DeathTime > maxDeath)
                {
                    maxDeath = enemy.DeathTime;
                    if (enemy.NeedDeathSpawn)
                    {
                        maxDeath += 20; // Считается как время между волнами
                    }
                }
            }
            // With no enemy death after LastWave, 20 is added. Example: 61 becomes 81.
            if (maxDeath <= result)
            {
                maxDeath += 20;
            }
            return maxDeath;
        }
    }

    /// <summary>
    /// Получить время конца битвы
    /// </summary>
    public float CompleteLevel
    {
        get
        {
            // If the first wave has no enemies, the level never completes. FirstWave throws if
            // waveList is empty.
            if (FirstWave.enemyList.Count <= 0)
            {
                return float.MaxValue;
            }
            // Any base death time below float.MaxValue ends the level at that moment, ahead of the
            // enemy-based end.
            float baseDeath = baseHealthHistory.DeathTime(0);
            if (baseDeath < float.MaxValue)
            {
                return baseDeath;
            }
            return LastEnemyDeath;
        }
    }

    public override string ToString()
    {
        return string.Format("Level: {0}", data.id);
    }

    /// <summary>
    /// Получить массив башен, доступных для строительты в данных момент времени.
    /// </summary>
    /// <param name="chooseList">Список выбранных для уровня башен</param>
    /// <returns>Массив количества башен</returns>
    public int[] GetBuildTowerList(List<int> chooseList)
    {
        // One entry per distinct id from chooseList, so [3, 1, 3] gives two entries. Every tower
        // enabled at localTime must have a data.Id in chooseList, otherwise the increment throws
        // KeyNotFoundException.
        Dictionary<int, int> result = new Dictionary<int, int>(chooseList.Count);
        foreach (int towerIndex in chooseList)
        {
            if(result.ContainsKey(towerIndex) == false)
            {
                result.Add(towerIndex, 0);
            }
        }
        foreach (var tower in towerList)
        {
            if(tower.IsEnabled(localTime))
            {
                result[tower.data.Id]++;
            }
        }
        return result.Values.ToArray();
    }

    /// <summary>
    /// Получить массив уровней, доступных для строительты в данных момент времени.
    /// </summary>
    /// <param name="chooseList">Список выбранных для уровня башен</param>
    /// <returns>Массив уровней построенных башен</returns>
    public int[] GetBuildTowerStageList(List<int> chooseList)
    {
        // Each entry keeps the highest stageNum among enabled towers of that id, and 0 when none
        // is enabled. The same key rule as GetBuildTowerList applies.
        Dictionary<int, int> result = new Dictionary<int, int>(chooseList.Count);
        foreach (int towerIndex in chooseList)
        {
            if(result.ContainsKey(towerIndex) == false)
            {
                result.Add(towerIndex, 0);
            }
        }
        foreach (var tower in towerList)
        {
            if(tower.IsEnabled(localTime) == false)
            {
                continue;
            }
            result[tower.data.Id] = Mathf.Max(result[tower.data.Id], tower.stageNum);
        }
        return result.Values.ToArray();
    }


    #region Load/Save

    /// <summary>
    /// Сериализация данных по уровню
    /// </summary>
    /// <returns>Реплей</returns>
    public LevelModelReplay Serialize()
    {
        // Dictionaries are flattened to arrays in enumeration order, and the replay constructor
        // re-keys them by id. Cells keep their index order, which LoadBuildList pairing depends
        // on. pathFinder, localTime and the next* timers are not written.
        LevelModelReplay result = new LevelModelReplay
        {
            data = data.id,
            waveList = new WaveModelReplay[waveList.Count]
        };
        for (int index = 0; index < waveList.Count; index++)
        {
            result.waveList[index] = waveList[index].Serialize(this);
        }

        result.enemyDic = new EnemyModelReplay[enemyDic.Count];
        int enemyIndex = 0;
        foreach (var enemyModel in enemyDic.Values)
        {
            result.enemyDic[enemyIndex] = enemyModel.Serialize(this);
            enemyIndex++;
        }

        result.cellList = new CellModelReplay[cellList.Count];
        for (int index = 0; index < cellList.Count; index++)
        {
            result.cellList[index] = cellList[index].Serialize();
        }

        result.towerList = new TowerModelReplay[towerList.Count];
        for (int index = 0; index < towerList.Count; index++)
        {
            result.towerList[index] = towerList[index].Serialize();
        }

        result.abilityList = new AbilityModelReplay[abilityList.Count];
        for (int index = 0; index < abilityList.Count; index++)
        {
            result.abilityList[index] = abilityList[index].Serialize();
        }

        result.fireTraceDic = new FireTraceModelReplay[fireTraceDic.Count];
        int traceIndex = 0;
        foreach (var fireTrace in fireTraceDic.Values)
        {
            result.fireTraceDic[traceIndex] = fireTrace.Serialize(this);
            traceIndex++;
        }

        result.soldierDic = new SoldierModelReplay[soldierDic.Count];
        int soldierIndex = 0;
        foreach (var soldierModel in soldierDic.Values)
        {
            result.soldierDic[soldierIndex] = soldierModel.Serialize(this);
            soldierIndex++;
        }

        result.baseHealthHistory = baseHealthHistory.Serialize();
        result.inventory = inventory.Serialize();

        result.heroList = new HeroModelReplay[heroList.Count];
        for (int index = 0; index < heroList.Count; index++)
        {
            result.heroList[index] = heroList[index].Serialize();
        }

        return result;
    }
    #endregion
}
