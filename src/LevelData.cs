/*
 * Builds each level's runtime description from its server library entry. Load finds the chapter
 * that lists the level, then the constructor copies the scalar settings and calls the Load*
 * helpers to fill paths, tiles, objects, obstacles, towers, enemies and buffs. LoadPathDict must
 * run before LoadEnemyList, because groups look up their path in pathDict. LoadEnemyList expands
 * waves into groups and groups into enemies, giving each a spawn time relative to its parent, then
 * checks that no two enemies on one path start within 0.1 of each other. Chapters, locations,
 * fragments, towers, buffs, group types, enemy types, object assets and ControlData are read here,
 * so they must be loaded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelData {
    /// <summary>
    /// Smallest wave or group timeout that the assertions in LoadEnemyList accept.
    /// </summary>
    const int MIN_TIMEOUT = 1;
    public const int FIRST_ID = 32;
    public const int SECOND_ID = 33;
    public const int THIRDH_ID = 34;
    public const int FOURTH_ID = 35;
    public const int FIFTH_ID = 36;
    public const int SIXTH_ID = 38;
    public const int EIGTH_ID = 39;
    public const int NINTH_ID = 40;
    public const int TENTH_ID = 41;
    public const int TWENTY_ID = 197;
    public const int THIRTY_ID = 176;
    public const int THIRTY_NINE_ID = 207;
    /// <summary>
    /// Every loaded level, keyed by id; Load clears and refills it.
    /// </summary>
    public static readonly Dictionary<int, LevelData> LevelDic = new Dictionary<int, LevelData>();

    public readonly int id;
    public readonly int chapterId;
    public readonly int dotId;
    /// <summary>
    /// Filled from the library's tier field. Zero here together with a zero randomDropCount means
    /// no random fragment drop; the constructor asserts that both are zero or both are positive.
    /// </summary>
    public readonly int randomDropGroupId;
    public readonly int randomDropCount;
    public readonly float baseMaxHp;
    public readonly bool enableHeroSelect;
    public readonly int exp;
    public readonly int numLevel;
    public string description;
    public readonly Dictionary<int, PathData> pathDict = new Dictionary<int, PathData>();
    public readonly ResourceData startCurrency;
    public readonly ResourceData Drop;
    public readonly List<WaveData> waveList = new List<WaveData>();
    public readonly List<GroupData> groupList = new List<GroupData>();
    public readonly List<EnemyData> enemyList = new List<EnemyData>();
    public readonly List<TowerData> towerList = new List<TowerData>();
    public readonly List<TowerTypeData> availableTowerList = new List<TowerTypeData>();
    public readonly List<BuffTypeData> availableBuffList = new List<BuffTypeData>();
    /// <summary>
    /// The 20 * 20 only preallocates capacity; the list grows past 400 entries if the map has more.
    /// </summary>
    public readonly List<CellData> cellMap = new List<CellData>(20 * 20);
    public readonly List<ObjectData> objectMap = new List<ObjectData>(20 * 20);
    /// <summary>
    /// Holds only obstacles that cannot be passed, because LoadObstacles skips the rest.
    /// </summary>
    public readonly List<ObstacleData> obstacleMap = new List<ObstacleData>(20 * 20);
    public readonly Vector3 heroSpawnPoint;
    /// <summary>
    /// Copies the library entry and fills the collections. chapterId comes from Load and is not
    /// read from the entry.
    /// </summary>
    public LevelData(GameServer.LevelLibItem libItem, int chapterId) {
        id = libItem.id;
        description = libItem.description;
        this.chapterId = chapterId;
        dotId = libItem.dotId;
        baseMaxHp = libItem.hp;
        // Debug assertions only report bad data, so construction continues after a failed check.
        Debug.AssertFormat(baseMaxHp > 0, "{0} level: baseMaxHp {1}", id, baseMaxHp);
        enableHeroSelect = libItem.enableHeroSelect;
        exp = libItem.exp;
        numLevel = libItem.numLevel;
        randomDropGroupId = libItem.tier;
        randomDropCount = libItem.fragmentCount;
        Debug.AssertFormat(((randomDropGroupId == 0 && randomDropCount == 0) || (randomDropGroupId > 0 && randomDropCount > 0)), "LevelData {0} tier {1} but count {2}", id, randomDropGroupId, randomDropCount);
        Debug.AssertFormat(randomDropGroupId == 0 || FragmentTypeData.GroupDic.ContainsKey(randomDropGroupId), "LevelData {0} tier {1} - can't find fragmentGroup", id, randomDropGroupId);
        Drop = new ResourceData(libItem.drop, string.Format("LevelData {0} drop", id));
        Debug.AssertFormat(Drop.Soft > 0, "LevelData {0}: drop без золота!", id);
        // The location is fetched only so the assertion can check that the level belongs to one.
        var location = LocationData.GetLocationByLevel(id);
        Debug.AssertFormat(location != null, "level {0} not linked to location", id);
        // pathDict must be filled before LoadEnemyList, which resolves each group's pathId in it.
        LoadPathDict(libItem);
        LoadCell(libItem);
        LoadObjects(libItem);
        LoadObstacles(libItem);
        LoadTowerList(libItem);
        LoadEnemyList(libItem);
        LoadBuffList(libItem);
        startCurrency = new ResourceData(libItem.startCurrency, string.Format("LevelData {0} startCurrency", id));
        // At least one resource must be non-empty, so a list made only of empty entries also
        // fails.
        Debug.AssertFormat(startCurrency.ResourceList.Count > 0 && startCurrency.ResourceList.Any(item => !item.IsEmpty), "StartCurrency level id {0} is empty", id);
        heroSpawnPoint = new Vector3(libItem.map.heroSpawn.x, libItem.map.heroSpawn.y, libItem.map.heroSpawn.z);
        // A spawn exactly at the origin is treated as unset.
        Debug.AssertFormat(heroSpawnPoint != Vector3.zero, "{0} level: heroSpawn zero {1}", id, heroSpawnPoint);
    }
    
    public List<int> RandomDropFragmentList {
        // Indexes GroupDic directly, so randomDropGroupId must be a key there or
        // KeyNotFoundException is thrown.
        get {return FragmentTypeData.GroupDic[randomDropGroupId];}
    }

    public static void Load(GameServer.JSONContainer lib) {
        LevelDic.Clear();
        // A level's chapter is the one whose locations list its id. If several chapters match, the
        // assertion reports it and the last match wins; if none match, chapterId stays 0.
        foreach (var item in lib.response.level) {
            var chapterId = 0;
            foreach (var chapter in ChapterData.ChapterDic.Values) {
                foreach (var location in chapter.LocationList) {
                    if(location.LevelList.Contains(item.id)) {
                        Debug.AssertFormat(chapterId == 0, "Level id {0} assign to several zone: id {1}, id {2} ", item.id, chapterId, chapter.Id);
                        chapterId = chapter.Id;
                    }
                }
            }
            Debug.AssertFormat(chapterId > 0, "Level whith id {0} not assign to any zone", item.id);
            // A repeated level id makes Dictionary.Add throw ArgumentException.
            LevelDic.Add(item.id, new LevelData(item, chapterId));
        }
        // This cross-check runs after all levels are built: every level referenced by a location
        // icon must exist.
        foreach (var data in LocationData.IconDic.Values) {
            foreach (var level in data.levelList) {
                Debug.AssertFormat(LevelDic.ContainsKey(level), "LevelIcon {0} can't find level {1}", data.id, level);
            }
        }

    }

    /// <summary>
    /// Builds waveList, groupList and enemyList together, and adds the same GroupData and EnemyData
    /// objects to their wave's own lists. Spawn times are relative: an enemy's is measured from its
    /// group's start, a group's from its wave's start, and a wave's from the level start.
    /// </summary>
    void LoadEnemyList(GameServer.LevelLibItem _levelLibItem) {
        Debug.AssertFormat(_levelLibItem.wave.Length > 0, "Level id {0} waves count = 0", _levelLibItem.id);
        for (var i = 0; i < _levelLibItem.wave.Length; i++) {
            //Создаем Wave
            var wave = _levelLibItem.wave[i];
            Debug.AssertFormat(wave.timeout >= MIN_TIMEOUT, "Level id {0} wave id {1} timeout {2}/10 < 0.1", _levelLibItem.id, i, wave.timeout);
            // A wave starts after the timeouts of all earlier waves. With timeouts 30, 20 and 40,
            // the third wave starts at 50.
            var waveSpawnTime = 0f;
            for (var j = 0; j < i; j++) {
                waveSpawnTime += _levelLibItem.wave[j].timeout * 1f;
            }
            // Wave numbers are 1-based (i + 1), while the log messages here report the 0-based
            // index i.
            var waveData = new WaveData(wave, i + 1, waveSpawnTime, wave.timeout * 1f);
            Debug.AssertFormat(waveData.skipDrop.ResourceList.Count > 0
                               && waveData.skipDrop.ResourceList.Any(item => !item.IsEmpty),
                "Wave id {0} skip drop list is empty, level id {1}", waveData.number, _levelLibItem.id);
            Debug.AssertFormat(_levelLibItem.wave[i].group.Length > 0, "Level id {0} wave id {1} groupes count = 0", _levelLibItem.id, i);
            waveList.Add(waveData); 
            //Создаем Group
            for (int j = 0; j < _levelLibItem.wave[i].group.Length; j++) {
                var group = _levelLibItem.wave[i].group[j];
                
                // Groups in a wave run one after another, each taking timeout * count. If group 0
                // has timeout 5 and count 2, group 1 starts at 10.
                var groupSpawnTime = 0f;
                for (var k = 0; k < j; k++) {
                    groupSpawnTime += _levelLibItem.wave[i].group[k].timeout * 1f * _levelLibItem.wave[i].group[k].count;
                }

                Debug.AssertFormat(pathDict.ContainsKey(group.pathId), "can't find path.id {0} for level id {1} wave id {2} group id {3}", group.pathId, _levelLibItem.id, i, group.id);
                Debug.AssertFormat(group.count > 0, "Count in subgroup = 0 Check level {0}, wave id {1}, subgroup id {2}", _levelLibItem.id, i, j);
                //Создаем subGroup
                for (var k = 0; k < group.count; k++) {
                    Debug.AssertFormat(GroupTypeData.GroupTypeDic.ContainsKey(group.id),
                        "can't find wave.group.id {0} level id {1} wave id {2}", group.id, _levelLibItem.id, i);
                    Debug.AssertFormat(group.count <= 1 || (group.timeout > 0 && group.count > 1), "Level id {0} wave id {1} group timeout = 0 but group.count=={2}", _levelLibItem.id, i, group.count);
                    GroupTypeData groupType;
                    // An unknown group type is logged and produces no groups or enemies.
                    if (GroupTypeData.GroupTypeDic.TryGetValue(group.id, out groupType)) {
                        Debug.AssertFormat(group.timeout >= MIN_TIMEOUT, "Level id {0} wave {1} group {2} timeout {3}/10 < 0.1", _levelLibItem.id, i, k, group.timeout);
                        // The pathDict indexer throws KeyNotFoundException if the path was absent
                        // or was left out by LoadPathDict, even though the assertion above only
                        // logs.
                        var groupData = new GroupData(group.id, j, waveData, pathDict[group.pathId], group.timeout * 1f * (k + 1) + groupSpawnTime);
                        groupList.Add(groupData);
                        waveData.groupList.Add(groupData);
                        //Создаем Enemy
                        for (var l = 0; l < groupType.enemyList.Count; l++) {
                            // Enemy entries of a group type follow each other in the same way.
                            // Entry l starts after timeout * count of all earlier entries, and its
                            // m-th enemy starts timeout * (m + 1) after that. Entries (timeout 2,
                            // count 2) then (timeout 3, count 1) give 2, 4 and 7.
                            var enemySpawnTime = 0f;
                            for (var m = 0; m < l; m++) {
                                enemySpawnTime += groupType.enemyList[m].timeout * groupType.enemyList[m].count;
                            }

                            var enemy = groupType.enemyList[l];
                            for (var m = 0; m < enemy.count; m++) {
                                var spawnTime = enemy.timeout * (m + 1) + enemySpawnTime;
                                // EnemyTypeDic is indexed directly, so an unknown enemy type
                                // throws.
                                var enemyData = new EnemyData(l, EnemyTypeData.EnemyTypeDic[enemy.typeId], groupData, spawnTime);
                                waveData.enemyList.Add(enemyData);
                                enemyList.Add(enemyData);
                            }
                        }
                    }
                    else {
                        Debug.LogErrorFormat("Can't find GroupTypeDic {0} (Level id {1} wave {2} group {3})", group.id, _levelLibItem.id, i, k);
                    }
                }
            }
        }

        // Groups the built enemies by path and compares each enemy's absolute start (own + group +
        // wave spawn time) with every earlier enemy on the same path. A gap under 0.1 flags it, so
        // two enemies on one path at 15.0 and 15.05 flag the second. Returns true when nothing is
        // flagged.
        Func<bool> checkEnemyTimeout = () => {
            var dic = new Dictionary<int, List<EnemyData>>();
            foreach (var enemyData in enemyList) {
                var curPathId = enemyData.groupData.pathId;
                if (dic.ContainsKey(curPathId)) {
                    dic[curPathId].Add(enemyData);
                }
                else {
                    var newList = new List<EnemyData> {enemyData};
                    dic.Add(curPathId, newList);
                }
            }
            var list = new List<EnemyData>();
            foreach (var data in dic.Values) {
                var curList = new List<float>();
                foreach (var item in data) {
                    var localEnemy = item;
                    var item1 = item;
                    // The wave is found by number, which is 1-based and matches waveData.number
                    // set above.
                    var spawnTime = item.spawnTime + item.groupData.spawnTime + waveList.First((p) => p.number == localEnemy.groupData.waveNumber).spawnTime;
                    // Decimal arithmetic keeps the 0.1 threshold exact. The current enemy is added
                    // once for each earlier start it is too close to, so it can be logged more
                    // than once.
                    list.AddRange(curList.Select(spawnTimeItem => Math.Abs((decimal)spawnTimeItem - (decimal)spawnTime) < 0.1m).Where(isTimeoutCorrect => isTimeoutCorrect)
                                    .Select(isTimeoutCorrect => item1));
                    // The start is added only after comparing, so an enemy is never compared with
                    // itself.
                    curList.Add(spawnTime);
                }
            }
            //Check
            foreach (var data in list) {
                var localEnemy = data;
                Debug.LogErrorFormat("Level id {0} has enemy with uncorrect timeout: wave id {1} group id {2} group type id {3} enemy id {4} enemy type id {5} spawn time {6} already exist",
                    _levelLibItem.id, data.groupData.waveNumber - 1, data.groupData.id, data.groupData.type, data.id, data.typeData.id, data.spawnTime + data.groupData.spawnTime + waveList.First((p) => p.number == localEnemy.groupData.waveNumber).spawnTime);
            }
            return list.Count == 0;
        };
        //выводим информацию о том, что существуют враги, которые стартуют в одинаковое время, требуется исправление баланса
        Debug.AssertFormat(checkEnemyTimeout(), "Level id {0} has enemies that start in same time on same path (check timeouts) ", _levelLibItem.id);
    }

    /// <summary>
    /// Only paths with at least two points are stored; a shorter path is reported and left out. A
    /// repeated pathId makes Add throw.
    /// </summary>
    void LoadPathDict(GameServer.LevelLibItem _levelLibItem) {
        Debug.AssertFormat(_levelLibItem.map.path.Length > 0, "{0} Level has no path {1}", _levelLibItem.id, _levelLibItem.map.path.Length);
        foreach (var path in _levelLibItem.map.path) {
            Debug.AssertFormat(path.points.Length >= 2, "level {0} libItem.pathId {1} count {2} <2", id, path.pathId, path.points.Length);

            if (path.points.Length >= 2) {
                pathDict.Add(path.pathId, new PathData(path));
            }
        }
    }

    void LoadCell(GameServer.LevelLibItem _levelLibItem) {
        // Map and tile sizes come from the global ControlData instance, so it must be loaded
        // before levels.
        Debug.AssertFormat(ControlData.instance.mapCellSize.width > 0, "level {0}  control.client.map.size.width = {1} !", this.id, ControlData.instance.mapCellSize.width);
        Debug.AssertFormat(ControlData.instance.mapCellSize.height > 0, "level {0}  control.client.map.size.height = {1} !", this.id, ControlData.instance.mapCellSize.height);
        Debug.AssertFormat(ControlData.instance.cellSize.width > 0, "level {0}  control.client.map.tile.size.width = {1} !", this.id, ControlData.instance.cellSize.width);
        Debug.AssertFormat(ControlData.instance.cellSize.height > 0, "level {0}  control.client.map.tile.size.height = {1} !", this.id, ControlData.instance.cellSize.height);
        Debug.AssertFormat(_levelLibItem.map.tileAsset.Length > 0, " control.client.map.tile.count = {1} !", this.id, _levelLibItem.map.tileAsset.Length);

        // Every tile is copied, buildable or not, and canBuild is kept on each cell.
        foreach (var cell in _levelLibItem.map.tileAsset) {
            var cellData = new CellData {
                x = cell.x,
                y = cell.y,
                assetId = cell.tileId,
                canBuild = cell.canBuild
            };
            cellMap.Add(cellData);
        }

        // The count covers all tiles, whatever their canBuild, and must exceed 3.
        Debug.AssertFormat(this.cellMap.Count > 3, "level {0} cellMap(canBuild=true).count = {1} !", this.id, cellMap.Count);
    }
    void LoadObjects(GameServer.LevelLibItem _levelLibItem) {

        foreach (var objects in _levelLibItem.map.objectAsset) {
            ObjectAssetData data;
            // Objects whose asset id is not in ObjectAssetDic are logged and skipped, so
            // ObjectAssetData.Load must run before levels.
            if (!ObjectAssetData.ObjectAssetDic.TryGetValue(objects.objectId, out data)) {
                Debug.LogErrorFormat("level id {0}: can't find ObjectAsset id {1}", _levelLibItem.id, objects.objectId);
                continue;
            }
            // The size comes from the asset definition, not from the level entry.
            var objSize = data.size;

            var objectData = new ObjectData{
                x = objects.x,
                y = objects.y,
                size = new ControlData.Size{
                    width = objSize.width,
                    height = objSize.height
                },
                assetId = objects.objectId,
                reflected = objects.reflected
            };
            objectMap.Add(objectData);
        }
        
    }

    void LoadObstacles(GameServer.LevelLibItem _levelLibItem) {
        // A missing item, map or obstacle array leaves obstacleMap empty instead of throwing.
        if (_levelLibItem == null) return;
        if (_levelLibItem.map == null) return;
        if (_levelLibItem.map.obstacleAsset == null) return;

        foreach (var obstacle in _levelLibItem.map.obstacleAsset) {
            // Passable obstacles are dropped, so obstacleMap lists only blocking cells.
            if (obstacle.canPass) continue;
            obstacleMap.Add(new ObstacleData {
                x = obstacle.x,
                y = obstacle.y
            });
        }
    }

    /// <summary>
    /// Preset towers placed on the map go to towerList, and tower types the player may build go to
    /// availableTowerList. In both loops, unknown tower type ids are logged and skipped.
    /// </summary>
    void LoadTowerList(GameServer.LevelLibItem _levelLibItem) {
        foreach (var towerItem in _levelLibItem.map.tower) {
            TowerTypeData towerTypeData;
            if (TowerTypeData.itemDic.TryGetValue(towerItem.towerId, out towerTypeData)) {
                towerList.Add(new TowerData(towerItem, towerTypeData));
            }
            else {
                Debug.LogErrorFormat("level {0} Preset Tower [{1},{2}] can't find towerType {3}", id, towerItem.x, towerItem.y, towerItem.towerId);
            }
        }
        foreach (var towerTypeId in _levelLibItem.available.tower) {
            TowerTypeData towerTypeData;
            if (TowerTypeData.itemDic.TryGetValue(towerTypeId, out towerTypeData)) {
                availableTowerList.Add(towerTypeData);
            }
            else {
                Debug.LogErrorFormat("level {0} available Tower can't find towerType {1}", id, towerTypeId);
            }
        }
    }

    void LoadBuffList(GameServer.LevelLibItem _levelLibItem) {
        // Unknown buff ids are logged and left out of availableBuffList.
        foreach (var buffTypeId in _levelLibItem.available.buff) {
            BuffTypeData typeData;
            if(BuffTypeData.itemDic.TryGetValue(buffTypeId, out typeData)) {
                availableBuffList.Add(typeData);
            }
            else {
                Debug.LogErrorFormat("level {0} can't find available buff {1}", _levelLibItem.id, buffTypeId);
            }
        }
    }

    /// <summary>
    /// One map tile: its grid position, tile asset id and whether it accepts building.
    /// </summary>
    public class CellData {
        public int x;
        public int y;
        public int assetId;
        public bool canBuild;
    }

    public class ObstacleData {
        public int x;
        public int y;
    }

    /// <summary>
    /// A placed map object whose size is copied from its ObjectAssetData.
    /// </summary>
    public class ObjectData {
        public int x;
        public int y;
        public ControlData.Size size;
        public int assetId;
        public bool reflected;
    }
}
