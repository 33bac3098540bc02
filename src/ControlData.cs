/*
 * Global gameplay settings from the control section of the server library, held in a single static
 * instance that Load replaces. It stores the map and cell sizes, range and speed thresholds,
 * last-chance options and price, and the daily chest id. The range helpers turn a numeric range
 * into a localized label from LocaleData.instance, so both Load here and the locale data must be
 * loaded first.
 */
#region Using Directives

using GameServer;
using UnityEngine;

#endregion

public class ControlData
{
    public static ControlData instance;

    /// <summary>
    /// An id paired with a probability, both copied from the library data.
    /// </summary>
    public class Probability
    {
        public int id;
        public int probability;

        public Probability(ControlLibItem.Client.Probability lib)
        {
            id = lib.id;
            probability = lib.probability;
        }
    }

    public class Size
    {
        public int width;
        public int height;
    }

    public int dailyChestId;                            // id сундука, который выдается раз в день.
    public readonly Size cellSize;                        // размер клетки на карте
    /// <summary>
    /// Map size in cells, taken from level.map.size.
    /// </summary>
    public readonly Size mapCellSize;                        // размер карты в клетках
    /// <summary>
    /// Derived as cell count times cell size, e.g. a 10 by 8 map of 64 by 64 cells gives 640 by
    /// 512.
    /// </summary>
    public readonly Size mapSize;                        // размер карты
    public int towerMiddleRange;
    public int towerFarRange;
    public readonly float towerRadiusFlattenCoef;
    public int enemyFarAttack;
    public int enemySlowSpeed;
    public int enemyFastSpeed;
    public int enemyVeryFastSpeed;
    public int heroFarRange;
    public readonly bool isLastChanceActive;
    public readonly bool isLastChanceAdAvailable;
    public readonly int lastChanceAdLimit;
    public readonly ResourceData lastChancePrice;

    public ControlData(ControlLibItem lib)
    {
        dailyChestId = lib.client.dailyChestId;
        towerRadiusFlattenCoef = lib.client.towerRadiusFlattenCoef;
        isLastChanceActive = lib.client.isLastChanceActive;
        isLastChanceAdAvailable = lib.client.isLastChanceAdvAvailable;
        lastChanceAdLimit = lib.client.lastChanceAdLimit;
        lastChancePrice = new ResourceData(lib.client.lastChancePrice);

        towerMiddleRange = lib.client.towerMiddleRange;
        towerFarRange = lib.client.towerFarRange;
        enemyFarAttack = lib.client.enemyFarAttack;
        enemySlowSpeed = lib.client.enemySlowSpeed;
        enemyFastSpeed = lib.client.enemyFastSpeed;
        enemyVeryFastSpeed = lib.client.enemyVeryFastSpeed;
        heroFarRange = lib.client.heroFarRange;

        mapCellSize = new Size { width = lib.client.level.map.size.width, height = lib.client.level.map.size.height };
        cellSize = new Size { width = lib.client.level.map.tile.size.width, height = lib.client.level.map.tile.size.height };
        // Must come after both sizes above are set, because it reads them.
        mapSize = new Size { width = mapCellSize.width * cellSize.width, height = mapCellSize.height * cellSize.height };
    }

    /// <summary>
    /// Checks the far threshold first, so a range at or above it is far even though it also passes
    /// the middle one. With middle 200 and far 400: 100 is small, 300 is middle and 400 is far.
    /// </summary>
    public string GetTowerRangeStr(int range)
    {
        if (range >= towerFarRange)
        {
            return LocaleData.instance.towerFarRange;
        }
        if (range >= towerMiddleRange)
        {
            return LocaleData.instance.towerMiddleRange;
        }
        return LocaleData.instance.towerSmallRange;
    }

    /// <summary>
    /// Heroes have only two tiers, and this reuses the tower far and small labels.
    /// </summary>
    public string GetHeroRangeStr(int range)
    {
        if (range >= heroFarRange)
        {
            return LocaleData.instance.towerFarRange;
        }
        return LocaleData.instance.towerSmallRange;
    }

    public static void Load(JSONContainer lib)
    {
        // Replaces the previous instance; code that kept the old reference still sees the old
        // values.
        instance = new ControlData(lib.response.control);
    }
}
