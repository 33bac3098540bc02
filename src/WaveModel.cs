/*
 * Holds the runtime state of one enemy wave: its spawn time, the ids of enemies it produced and
 * the distinct paths its groups use. It is built either from level data or from a replay record.
 * Serialize writes the replay form and stores the wave data as its index in the level's wave list,
 * so the replay constructor can look it up again. Completion and last birth time are read from the
 * level's enemy dictionary.
 */
using System.Collections.Generic;
using System.Linq;

public class WaveModel
{
    public const float SkipTimer = 10;

    public float spawnTime;
    public readonly List<string> enemyList = new List<string>(20);
    public readonly WaveData data;
    public readonly List<int> pathList = new List<int>(5);
    public readonly int number;
    public bool isSkipped;
	public bool puckupDrop;
	public List<IResourceItem> SkipDrop
	{
		get { return data.skipDrop.ResourceList; }
	}


    public WaveModel(int number, WaveData data)
    {
        this.number = number;
        this.spawnTime = data.spawnTime;
        this.data = data;

        // Collects distinct path ids in first-seen order, so groups on paths 2, 0 and 2 give [2,
        // 0].
        foreach (var group in data.groupList)
        {
            if (!this.pathList.Contains(group.pathId))
            {
                this.pathList.Add(group.pathId);
            }
        }
    }

    public WaveModel(WaveModelReplay replay, LevelModel level)
    {
        this.spawnTime = replay.spawnTime;
        this.enemyList.Clear();
        this.enemyList.AddRange(replay.enemyList);
        this.data = level.data.waveList[replay.dataType];
        this.pathList.Clear();
        this.pathList.AddRange(replay.pathList);
        this.number = replay.number;
        this.isSkipped = replay.isSkipped;
    }

    public bool IsCompleted(LevelModel level, float time)
    {
        // An empty enemy list counts as not completed, so a wave with no enemies yet never
        // finishes.
        if (enemyList.Count <= 0)
        {
            return false;
        }
        foreach (var enemyId in enemyList)
        {
            EnemyModel enemy;
            // Ids missing from the dictionary are ignored. An enemy dying after the given time, or
            // still needing a death spawn, keeps the wave open. With deaths at 5 and 8, time 6
            // gives false and time 9 gives true.
            if (level.enemyDic.TryGetValue(enemyId, out enemy))
            {
                if (enemy.DeathTime > time || enemy.NeedDeathSpawn)
                {
                    return false;
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Последнее время рождения врага в волне.
    /// </summary>
    /// <param name="level"></param>
    public float LastEnemyBirth(LevelModel level)
    {
        // Stays float.MinValue when no listed enemy is found in the dictionary.
        var result = float.MinValue;
        foreach (var enemyId in enemyList)
        {
            EnemyModel enemy;
            if (level.enemyDic.TryGetValue(enemyId, out enemy))
            {
                if (enemy.BirthTime > result)
                {
                    result = enemy.BirthTime;
                }
            }
        }
        return result;
    }

    public WaveModelReplay Serialize(LevelModel level)
    {
        var result = new WaveModelReplay();
        result.spawnTime = spawnTime;
        result.enemyList = enemyList.ToArray();
        result.dataType = level.data.waveList.IndexOf(data);
        result.pathList = pathList.ToArray();
        result.number = number;
        result.isSkipped = isSkipped;

        return result;
    }
}
