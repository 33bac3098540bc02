/*
 * Represents one grid cell of a level: its coordinates, world position, tile asset, whether it can
 * be built on, its soldier rally point and every tower placed on it. Towers are appended to
 * _buildingList in build order, and the time indexer returns the first one enabled at a given
 * time. Cells round-trip through CellModelReplay, where towers are stored as ids; LoadBuildList
 * reattaches them by looking them up in the level's towerList, so that list must be filled first.
 */
using System.Collections.Generic;
using UnityEngine;

public class CellModel
{
    private readonly LevelModel _level;
    public readonly int x;
    public readonly int y;
    public readonly Vector3 position;
    public readonly int tileAssetId;
    public readonly bool canBuild;

    public Vector3 soldierPoint;

    private readonly List<TowerModel> _buildingList = new List<TowerModel>(2);


    /// <summary>
    /// Used by CreateCell; position comes from the level's grid mapping and the rally point starts
    /// at the cell position.
    /// </summary>
    private CellModel(LevelData.CellData cellData, LevelModel level)
    {
        x = cellData.x;
        y = cellData.y;

        position = level.GetPos(x, y);
        tileAssetId = cellData.assetId;
        canBuild = cellData.canBuild;
        soldierPoint = position;
    }

    public CellModel(CellModelReplay replay, LevelModel level)
    {
        _level = level;
        x = replay.x;
        y = replay.y;
        position = replay.position;
        tileAssetId = replay.tileAssetId;
        canBuild = replay.canBuild;
        soldierPoint = replay.soldierPoint;
    }

    public static void CreateCell(LevelModel model)
    {
        foreach (var cellData in model.data.cellMap)
        {
            model.cellList.Add(new CellModel(cellData, model));
        }
    }

    /// <summary>
    /// Scans in build order and returns null if no tower is enabled at time.
    /// </summary>
    public TowerModel this[float time]
    {
        get
        {
            foreach (var tower in _buildingList)
            {
                if (tower.IsEnabled(time))
                    return tower;
            }

            return null;
        }
    }

    public bool HasTowerWithSoldiers(float time)
    {
        // True only when a tower is enabled at time and its spawn ability passes CanSpawn.
        return this[time] != null && this[time].AbilitySpawn != null && this[time].AbilitySpawn.CanSpawn;
    }

    public void Add(TowerModel newTower)
    {
        _buildingList.Add(newTower);
    }

    public override string ToString()
    {
        return string.Format("[{0},{1}]", x, y);
    }

    public void LoadBuildList(CellModelReplay replay)
    {
        // Each replay id is compared with every tower in the level, so every matching tower is
        // added, and ids with no match are dropped.
        foreach (var id in replay.buildingList)
        {
            foreach (var tower in _level.towerList)
            {
                if (tower.Id == id)
                    _buildingList.Add(tower);
            }
        }
    }

    public CellModelReplay Serialize()
    {
        var result = new CellModelReplay
        {
            x = x,
            y = y,
            position = position,
            tileAssetId = tileAssetId,
            canBuild = canBuild,
            soldierPoint = soldierPoint,
            buildingList = new string[_buildingList.Count]
        };
        // Towers are written as ids in build order, matching what LoadBuildList reads back.
        for (var i = 0; i < _buildingList.Count; i++)
        {
            result.buildingList[i] = _buildingList[i].Id;
        }
        return result;
    }
}
