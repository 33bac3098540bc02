using UnityEngine;

/// <summary>
/// Auto build controller.
/// </summary>
public class AutoBuildController
{
    private readonly LevelController _controller;
    private readonly BuildOrderReplay _buildOrder;

    private int _currentIndex;

    private TowerTypeData _currentTowerType;

    /// <summary>
    /// Private: only CreateAutoBuilder makes one, after checking that a replay exists for the
    /// level.
    /// </summary>
    private AutoBuildController(LevelController mainController)
    {
        _controller = mainController;

        var levelId = _controller.Model.data.id;

        _buildOrder = ReplayManager.ParseReplay<BuildOrderReplay>(levelId.ToString());

        Debug.LogFormat("Level id {0} build order get successfully", levelId);

        _currentIndex = 0;
    }

    /// <summary>
    /// Base health at the start of the last recorded node; nodeList must not be empty.
    /// </summary>
    public float ReplayBaseHp
    {
        get
        {
            return _buildOrder.baseHealthHistory.nodeList[_buildOrder.baseHealthHistory.nodeList.Length - 1].startValue;
        }
    }

    public static AutoBuildController CreateAutoBuilder(LevelController mainController)
    {
        if (!ReplayManager.IsReplayExist(mainController.Model.data.id))
        {
            return null;
        }

        return new AutoBuildController(mainController);
    }

    /// <summary>
    /// Builds at most one step per call; returns true only when a tower was placed or upgraded.
    /// </summary>
    public bool Update(float time)
    {
        if (_currentIndex < 0)
        {
            return false;
        }

        if (_currentIndex >= _buildOrder.towerList.Length)
        {
            return false;
        }

        if (_currentTowerType == null)
        {
            var typeId = _buildOrder.towerList[_currentIndex].dataType;

            // An unknown type sets the index to -1, which stops auto building for the rest of the
            // level.
            if (!TowerTypeData.itemDic.TryGetValue(typeId, out _currentTowerType))
            {
                Debug.LogErrorFormat("Can't find  model.levelData.towerTypeDic[{0}]", typeId);
                _currentIndex = -1;
                return false;
            }
        }

        var cell = _controller.Model.cellList[_buildOrder.towerList[_currentIndex].cell];
        var tower = cell[time];
        // Without enough resources the step waits, and the same entry is tried again on the next
        // call: an empty cell waits for the recorded type's first stage, an occupied one for its
        // tower's next stage.
        var price = tower == null ? _currentTowerType.price[0] : tower.data.price[tower.stageNum];
        if (!_controller.Model.inventory.HasPrice(time, price.ResourceList))
        {
            return false;
        }

        // An empty cell gets a new tower of the recorded type; an occupied one is upgraded.
        if (tower == null)
        {
            _controller.SpawnTower(time, cell, _currentTowerType.Id);
        }
        else
        {
            _controller.UpgradeTower(time, cell);
        }

        _currentIndex++;
        _currentTowerType = null;

        return true;
    }

}
