using System;

/// <summary>
/// Класс, описывающий вид данных для волны
/// </summary>
[System.Serializable]
public class WaveModelReplay
{
    /// <summary>
    /// Время спавна волны
    /// </summary>
    public float spawnTime;

    /// <summary>
    /// Id врагов, которые появятся в этой волне
    /// </summary>
    public string[] enemyList;

    /// <summary>
    /// Field names must match the JSON keys in saved replays, because JsonUtility matches fields by
    /// name.
    /// </summary>
    public int dataType;

    public int[] pathList;

    public int number;

    public bool isSkipped;
}
