/*
 * Plain serializable records that JsonUtility writes and reads as parts of a LevelModelReplay.
 * GunnerModelReplay holds the id and the attack and boost histories. UnitModelReplay adds health,
 * shield and buff histories, and towers, soldiers, heroes and enemies add their own fields on top.
 */
using System;
using UnityEngine;

/// <summary>
/// Класс, описывающий точку визуализации
/// </summary>
[System.Serializable]
public class TargetModelReplay
{
    public float defaultSpeed;
    public HitPointModelReplay pathHistory;
    public Vector3[] pointList;
    public float[] timeList;
}

/// <summary>
/// Класс, описывающий башню 
/// </summary>
[System.Serializable]
public class TowerModelReplay : GunnerModelReplay
{
    /// <summary>
    /// Index of gun position
    /// </summary>
    public int cell;

    /// <summary>
    /// Both default to 0 when not set.
    /// </summary>
    public float birthTime = 0;

    public float removeTime = 0;

    public int dataType;

    public int stageNum;
}

[System.Serializable]
public class SoldierModelReplay : UnitModelReplay
{
    /// <summary>
    /// Soldiers and heroes keep arrays of birth and death times, while enemies keep one of each.
    /// </summary>
    public float[] birthTime;
    public float[] deathTime;
    public int tower;
    public int data;
    public TargetModelReplay positionHistory;
}

[System.Serializable]
public class HeroModelReplay : UnitModelReplay
{
    public float[] birthTime;
    public float[] deathTime;
    public int data;
    public int levelData;
    public int heroLevel;
    public TargetModelReplay positionHistory;
}

[System.Serializable]
public class EnemyModelReplay : UnitModelReplay
{
    public float deathTime;
    public bool willBeKilled;
    public int wave;
    /// <summary>// Сообщения об убийстве</summary>
    public string obituaryText = string.Empty;
    public int dataType;
    public float birthTime;
    /// <summary>
    /// Enemies record movement as a PathModelReplay along a level path; soldiers and heroes use
    /// TargetModelReplay instead.
    /// </summary>
    public PathModelReplay positionHistory;
}

[System.Serializable]
public class UnitModelReplay : GunnerModelReplay
{
    public HitPointModelReplay healthHistory;

    public HitPointModelReplay shieldHistory;

    public string KillerId;

    public HitPointModelReplay poisonBuffHistory;

    public HitPointModelReplay aoeBuffHistory;

    public HitPointModelReplay healBuffHistory;

    public float[] healTimeList;
}

[System.Serializable]
public class FireTraceModelReplay
{
    public string tower;
    public int abilityIndex;
    /// <summary>
    /// Becomes the fireTraceDic key when LevelModel rebuilds from a replay.
    /// </summary>
    public string id;
    public HitPointModelReplay pathHistory;
    public string[] targetList;
    public float[] shootTimeList;
    public float[] hitTimeList;
}

[System.Serializable]
public abstract class GunnerModelReplay
{
    /// <summary>
    /// For enemies and soldiers, this id becomes the dictionary key on load.
    /// </summary>
    public string id;
    /// <summary>
    /// Starts as an empty array and fresh histories, so a new instance has no null members before
    /// its model fills them.
    /// </summary>
    public GunnerModel.SpellTime[] attackTimeList = new GunnerModel.SpellTime[0];

    public HitPointModelReplay damageBoostHistory = new HitPointModelReplay();

    public HitPointModelReplay attackBoostHistory = new HitPointModelReplay();

    public HitPointModelReplay cooldownSlowHistory = new HitPointModelReplay();

    public HitPointModelReplay treatBuffHistory = new HitPointModelReplay();

    public HitPointModelReplay angleHistory = new HitPointModelReplay();
}
