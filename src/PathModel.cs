using UnityEngine;

/// <summary>
/// Movement along a path is stored as a HitPointModel whose value is the distance travelled, capped
/// at the path length.
/// </summary>
public class PathModel
{
    private readonly PathData _path;

    private readonly float _defaultSpeed;

    public readonly HitPointModel pathHistory;

    public PathModel(PathData myPath, float start, float speed)
    {
        _path = myPath;
        _defaultSpeed = speed;
        // The value starts at 0 and its maximum is the path length.
        pathHistory = new HitPointModel(_path.totalLength, 0);
        // The unit starts at start and gains distance at speed per time unit.
        pathHistory.AddRate(start, _defaultSpeed);
    }

    public PathModel(PathModelReplay replay, LevelModel level)
    {
        _path = level.data.pathDict[replay.pathId];
        _defaultSpeed = replay.defaultSpeed;
        pathHistory = new HitPointModel(replay.pathHistory);
    }

    /// <summary>
    /// Получить ID пути
    /// </summary>
    public int Id
    {
        get
        {
            return _path.id;
        }
    }

    /// <summary>
    /// Получить позицию по заданному времени на основе пути
    /// </summary>
    public Vector3 this[float time]
    {
        get
        {
            float pathValue = pathHistory[time];
            // At or past the end, the position clamps to the last point.
            if (pathValue >= _path.totalLength)
            {
                return _path.LastPoint;
            }
            return _path[pathValue];
        }
    }

    /// <summary>
    /// Получить направление в заданное время относительно пути
    /// </summary>
    public Vector3 GetDirection(float time)
    {
        // A path with fewer than two points has no direction; forward is the fallback.
        if(_path.Count < 2)
        {
            return Vector3.forward;
        }
        float pathValue = pathHistory[time];
        return  _path.GetDirection(pathValue);
    }

    /// <summary>
    /// Получить время, когда юнит достигает конца пути
    /// </summary>
    public float FinishTime
    {
        get
        {
            return pathHistory.FullTime;
        }
    }

    /// <summary>
    /// Наложение замедления на объект
    /// </summary>
    /// <param name="startTime">Время начала действия замедления</param>
    /// <param name="finishTime">Время конца действия замедления</param>
    /// <param name="percent">Интенсивность эффекта в процентах</param>
    /// <param name="baseSpeed">Базовая скорость</param>
    /// <returns>Время прохождения по пути после расчета</returns>
    public float AppendSlow(float startTime, float finishTime, float percent, float baseSpeed)
    {
        // percent 30 at baseSpeed 2 gives 1.4; 100 stops the unit and values above 100 give a
        // negative speed.
        float speed = baseSpeed * (100 - percent) / 100;
        pathHistory.AppendSlow(startTime, finishTime, speed);
        return pathHistory.FullTime;
    }

    #region Load/Save
    /// <summary>
    /// Сериализовать
    /// </summary>
    public PathModelReplay Serialize()
    {
        PathModelReplay result = new PathModelReplay
        {
            pathId = _path.id,
            defaultSpeed = _defaultSpeed,
            pathHistory = pathHistory.Serialize()
        };
        return result;
    }
    #endregion
}

[System.Serializable]
public class PathModelReplay
{
    public int pathId;
    public float defaultSpeed;
    public HitPointModelReplay pathHistory;
}
