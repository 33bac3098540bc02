using System;

/// <summary>
/// Класс, описывающий порядок строительства для демо
/// </summary>
[Serializable]
public class BuildOrderReplay
{
    /// <summary>
    /// Only the tower type, cell and base health are kept for a demo build order.
    /// </summary>
    public TowerBuildOrder[] towerList;
    public HitPointModelReplay baseHealthHistory;

    [Serializable]
    public class TowerBuildOrder
    {
        public int dataType;
        public int cell;
    }
}
