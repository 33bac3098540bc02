/*
 * Holds one wave of a level: its number, spawn time, timeout, skip reward and dialog id; the
 * constructor leaves enemyList and groupList empty.
 */
using System.Collections.Generic;
using GameServer;


public class WaveData
{
    public const float MIN_TIMEOUT = 1f;
    public const float MIN_SPEED = 0.1f;

    public readonly int number;
    public readonly float spawnTime;
    public readonly float timeout;
    public readonly ResourceData skipDrop;

    public readonly List<EnemyData> enemyList = new List<EnemyData>();
    public readonly List<GroupData> groupList = new List<GroupData>();
    public int dialogId;
    
    public WaveData(LevelLibItem.Wave libItem, int id, float beforeWave, float timeout)
    {
        number = id;
        // Adds the wave's own timeout to the given beforeWave time, so 30 and 5 give 35.
        spawnTime = beforeWave + timeout;
        this.timeout = timeout;
        skipDrop = new ResourceData(libItem.skipDrop, string.Format("WaveData {0} skipDrop", id));
        dialogId = libItem.dialogId;
    }
}
