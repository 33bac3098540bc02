using GameServer;


/// <summary>
/// A tower placed on a level map. It always starts at stage 1.
/// </summary>
public class TowerData
{
    public readonly int xCell;                // x центра башни в клетках
    public readonly int yCell;                // y центра башни в клетках
    public readonly int z;                    // место размещения по вертикали(для одной и той же клетки) 

    public readonly int towerId;
    public readonly TowerTypeData towerType;
    
    public readonly int stageNum;

    public TowerData(LevelLibItem.Map.Tower tower, TowerTypeData typeTower)    
    {
        xCell = tower.x;
        yCell = tower.y;
        z = tower.z;
        towerId = tower.towerId;
        towerType = typeTower;
        stageNum = 1;
    }

}
