/*
 * Hero unit built from its type data at a level. Its abilities are the level's abilities followed
 * by extra ones, its health regenerates, and a TargetModel records its path. Each life adds a
 * birth time and a float.MaxValue death time to parallel lists, and UpdateDeath replaces the last
 * death once health reaches zero; IsEnabled and GetDeathTime read these lists. The hero either
 * returns to the level's hero point or closes to melee range of an enemy, and StayAndFight holds
 * it in place. UpdateState refreshes health, enabled state and position for a given time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class HeroModel : UnitModel
{
    public readonly HeroTypeData data;
    public readonly HeroTypeData.Property levelData;
    public readonly TargetModel positionHistory;
    /// <summary>
    /// _birthTime and _deathTime are parallel, with one entry per life. IsEnabled expects birth
    /// times to increase.
    /// </summary>
    public readonly List<float> _birthTime = new List<float>(3);
    private readonly List<float> _deathTime = new List<float>(3);
    private readonly List<AbilityData> abilityList = new List<AbilityData>();

    public EnemyModel currentFight;
    public readonly int currentLevel;

    /// <summary>
    /// The ability list must be filled before Fire, because ClearCooldownAbility sizes NextFireList
    /// from it.
    /// </summary>
    public HeroModel(float time, Vector3 pos, HeroTypeData heroType, int currentLevel, List<AbilityData> abilityList, LevelModel level)
    {
        this.LevelModel = level;
        Id = string.Format("h_{0}", heroType.id);
        data = heroType;
        this.currentLevel = currentLevel;
        levelData = data.propertyList[currentLevel];
        this.abilityList.AddRange(levelData.abilityList); 
        this.abilityList.AddRange(abilityList);
        Debug.AssertFormat(levelData.hp > 0, "hero {0} lvl {1} hp=={2} !", data.id, currentLevel, levelData.hp);
        Debug.AssertFormat(levelData.speed >= 1, "hero {0} lvl {1} speed=={2} !", data.id, currentLevel, levelData.speed);
        HealthHistory = new HitPointModel(levelData.hp, levelData.hp);
        HealthHistory.AddRate(time, levelData.hpregen);
        positionHistory = new TargetModel(levelData.speed);
        Fire(time, pos);
    }

    /// <summary>
    /// Rebuilds the life lists, the type and level data and the path from a replay.
    /// </summary>
    public HeroModel(HeroModelReplay replay): base(replay)
    {
        _birthTime.AddRange(replay.birthTime);
        _deathTime.AddRange(replay.deathTime);
        Id = replay.id;
        data = HeroTypeData.HeroTypeDic[replay.data];
        levelData = data.propertyList[replay.levelData];
        positionHistory = new TargetModel(replay.positionHistory);
    }

    /// <summary>
    /// Starts a new life: it resets cooldowns to birthTime, adds a full-hp impulse to health,
    /// places the hero and opens a life whose death is at float.MaxValue. A periodic spawn ability
    /// schedules its first spawn one interval after birth.
    /// </summary>
    public void Fire(float birthTime, Vector3 pos)
    {
        ClearCooldownAbility(birthTime);
        HealthHistory.AppendShortImpulse(birthTime, levelData.hp);
        _birthTime.Add(birthTime);
        Position = pos;
        positionHistory.Set(birthTime, pos);
        NextMove = positionHistory.LastTime;
        _deathTime.Add(float.MaxValue);
        IsNowEnabled = true;
        NextSpawn = AbilitySpawn != null && AbilitySpawn.CanSpawn ? birthTime + AbilitySpawn.SpawnInterval : float.MaxValue;
    }

    public void UpdateState(float time)
    {
        bool tempEnabled = IsNowEnabled;
        // Position still updates on the step where the hero goes from enabled to disabled, so it
        // is taken at that time and then freezes.
        Health = HealthHistory[time];
        IsNowEnabled = IsEnabled(time);
        if (IsNowEnabled || tempEnabled)
        {
            Position = positionHistory[time];
        }
    }

    public void MoveBackAndWait()
    {
        // Within 1 unit of the hero point the hero idles for 10 units; otherwise it walks back.
        if (IsNearPoint)
        {
            NextMove = LevelModel.localTime + 10;
        }
        else
        {
            MoveBack(LevelModel.localTime);
        }
    }

    public void MoveBack(float time)
    {
        Vector3 current = GetPosition(time);
        Vector3 back = LevelModel.heroPoint - current;
        // If farther than one cell width, the hero follows the path finder's path and rotates at
        // the start of each segment; if closer, it goes straight. path[0] is read, so the path
        // must not be empty.
        if (back.sqrMagnitude > ControlData.instance.cellSize.width * ControlData.instance.cellSize.width)
        {
            List<Vector3> path = LevelModel.pathFinder.FindPath(current, LevelModel.heroPoint);
            Rotate(time, path[0] - current);
            positionHistory.Move(time, path[0]);
            for (int i = 1; i < path.Count; i++)
            {
                Rotate(positionHistory.LastTime, path[i] - path[i - 1]);
                positionHistory.Move(positionHistory.LastTime, path[i]);
            }
        }
        else
        {
            Rotate(time, back);
            positionHistory.Move(time, LevelModel.heroPoint);
        }
        NextMove = positionHistory.LastTime;
        // If no movement ends after time, the hero waits 10 units and its state is refreshed now.
        if (NextMove < time)
        {
            NextMove = time + 10;
            UpdateState(time);
        }
    }

    /// <summary>
    /// The hero always turns to the enemy and stops at half a cell width from it. With width 100
    /// and the enemy 200 away, it moves 150.
    /// </summary>
    public void MoveToMelee(float time, EnemyModel enemy)
    {
        int meleeRange = ControlData.instance.cellSize.width / 2;
        Vector3 enemyPos = enemy.CurrentPosition;
        Vector3 direction = enemyPos - CurrentPosition;
        Rotate(time, direction);
        if (direction.sqrMagnitude < meleeRange * meleeRange)
        {
            return;
        }
        float objLength = direction.magnitude;
        direction *= (objLength - meleeRange) / objLength;
        positionHistory.Move(time, CurrentPosition + direction);
        NextMove = positionHistory.LastTime;
    }

    protected override void AppendSlow(float start, float finish, float percent)
    {
        // The slow percent is capped at 100 before it reaches the path.
        if (percent >= 100)
        {
            positionHistory.AppendSlow(start, finish, 100, levelData.speed);
        }
        else
        {
            positionHistory.AppendSlow(start, finish, percent, levelData.speed);
        }
    }

    /// <summary>
    /// Cuts regeneration for the fight, keeps the first enemy fought, holds position until finish
    /// and waits until then.
    /// </summary>
    public void StayAndFight(float start, float finish, EnemyModel enemy)
    {
        UnderFire(start, finish);
        if (currentFight == null)
        {
            currentFight = enemy;
        }
        if (finish > start)
        {
            positionHistory.HoldPos(finish);
        }
        NextMove = finish;
    }

    public override void UnderFire(float start, float finish)
    {
        if (levelData.hpregen > 0)
        {
            HealthHistory.CutRegenerate(start, finish, levelData.hpregen);
        }
    }

    /// <summary>
    /// Frees the enemy for other attackers only if this hero is its current attacker.
    /// </summary>
    public void WinFight(float time)
    {
        if (currentFight != null)
        {
            if (currentFight.CurrentAttackerId == Id)
            {
                currentFight.CurrentAttackerId = string.Empty;
            }
            currentFight = null;
        }
    }

    /// <summary>
    /// Returns true only for a death after the last birth that is earlier than the death already
    /// stored for this life. The first death of a life passes because the stored value is
    /// float.MaxValue. Any remaining health rate is cancelled from the death time.
    /// </summary>
    internal override bool UpdateDeath(bool needSpawn)
    {
        float deathtime = HealthHistory.DeathTime(LastBirthTime);
        if (deathtime <= LastBirthTime)
        {
            return false;
        }
        if (LastDeathTime <= deathtime)
        {
            return false;
        }
        WinFight(deathtime);
        if (!HealthHistory.IsStable(float.MaxValue))
        {
            float rate = HealthHistory.GetRate(float.MaxValue);
            HealthHistory.AddRate(deathtime, -rate);
        }
        IsNowEnabled = false;
        LastDeathTime = deathtime;
        // A death spawn is due at the death time only when the caller asks for it and the spawn
        // ability spawns on death.
        NeedDeathSpawn = needSpawn && AbilitySpawn != null && AbilitySpawn.CanDeathSpawn;
        if (NeedDeathSpawn)
        {
            NextSpawn = deathtime;
        }
        return true;
    }

    /// <summary>
    /// Returns the latest death that lies before time by less than 10 units, or float.MaxValue if
    /// there is none.
    /// </summary>
    public override float GetDeathTime(float time)
    {
        for (int i = _deathTime.Count - 1; i >= 0; i--)
        {
            if (_deathTime[i] < time && time - _deathTime[i] < 10)
            {
                return _deathTime[i];
            }
        }
        return float.MaxValue;
    }

    public override Vector3 GetPosition(float time)
    {
        return positionHistory[time];
    }

    public float GetDirection(float time)
    {
        return AngleHistory[time];
    }

    /// <summary>
    /// Picks the latest birth not after time and checks that time is before that life's death. With
    /// births [0, 50] and deaths [30, MaxValue], time 40 finds life 0 and the hero is dead, while
    /// time 60 finds life 1 and the hero is alive. Before the first birth the result is false.
    /// </summary>
    public bool IsEnabled(float time)
    {
        int i = _birthTime.Count - 1;
        while (i > 0 && _birthTime[i] > time)
        {
            i--;
        }
        if (_birthTime[i] > time)
        {
            return false;
        }
        return time < _deathTime[i];
    }

    public float LastBirthTime { get { return _birthTime[_birthTime.Count - 1]; } }
    public float LastDeathTime
    {
        get { return _deathTime[_deathTime.Count - 1]; }
        private set { _deathTime[_deathTime.Count - 1] = value; }
    }

    public bool InFight { get { return currentFight != null; } }

    public override List<AbilityData> AbilityList { get { return this.abilityList; } }

    /// <summary>
    /// Uses only the first resist entry of the level.
    /// </summary>
    public override ResistTypeData Resist { get { return levelData.resistList[0]; } }

    public override List<TagTypeData> TagList{ get { return data.tagList; } }

    /// <summary>
    /// Enabled heroes, then enabled soldiers, evaluated lazily on each enumeration.
    /// </summary>
    public override IEnumerable<UnitModel> TargetAllyList
    {
        get
        {
            foreach (HeroModel hero in LevelModel.heroList)
            {
                if (hero.IsNowEnabled)
                    yield return hero;
            }
            foreach (SoldierModel soldier in LevelModel.soldierDic.Values)
            {
                if (soldier.IsNowEnabled)
                    yield return soldier;
            }
        }
    }

    public override IEnumerable<UnitModel> TargetEnemyList
    {
        get
        {
            foreach (EnemyModel enemy in LevelModel.enemyDic.Values)
            {
                if (enemy.IsNowEnabled)
                    yield return enemy;
            }
        }
    }

    public bool InFocusRange(EnemyModel enemy)
    {
        // Measures from the hero point, not from the hero, comparing the squared distance with
        // radiusFocus squared.
        float sqrMagnitude = (LevelModel.heroPoint - enemy.Position).sqrMagnitude;
        int sqrtFocusRadius = levelData.radiusFocus * levelData.radiusFocus;
        return sqrMagnitude < sqrtFocusRadius;
    }

    public bool IsNearPoint
    {
        get
        {
            float sqrMagnitude = (Position - LevelModel.heroPoint).sqrMagnitude;
            return sqrMagnitude < 1;
        }
    }

    public HeroModelReplay Serialize()
    {
        // The level is stored as its index in the type's property list, and then the record is
        // passed through SerializeUnit.
        HeroModelReplay result = new HeroModelReplay()
                      {
                          birthTime = _birthTime.ToArray(),
                          deathTime = _deathTime.ToArray(),
                          id = Id,
                          data = data.id,
                          levelData = data.propertyList.IndexOf(levelData),
                          positionHistory = positionHistory.Serialize()
                      };
        result = (HeroModelReplay)SerializeUnit(result);
        return result;
    }
}
