/*
 * Models one enemy whose future is precomputed as timelines: PositionHistory holds its movement
 * along a path and HealthHistory its hit points. DeathTime and WillBeKilled are derived from those
 * two timelines. An enemy is built from a level spawn index, from a parent enemy as a spawned
 * child, or from a replay record; the first two call Fire to reset cooldowns, position and health.
 * SpawnEnemy and SpawnEnemyByDeath create children through CreateChild, which registers each child
 * in the wave and in LevelModel.enemyDic and then stops it briefly. Fights and stops are appended
 * as slows to the path, which pushes DeathTime back unless the enemy is due to be killed.
 * UpdateState samples the timelines at a given time, and Serialize writes the state back to a
 * replay record.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Моделирует игровой персонаж
/// </summary>
[System.Serializable]
public class EnemyModel : UnitModel
{
  /// <summary>
  /// Время смерти. Если враг остался живой, то время когда исчезнет из игры (вышел за карту)
  /// </summary>
  public float DeathTime;
  /// <summary>
  /// Враг будет убит, иначе дойдет до точки выхода
  /// </summary>
  public bool WillBeKilled;

  public readonly WaveModel Wave;
  public readonly EnemyTypeData Data;
  public readonly float BirthTime;
  /// <summary>
  /// Position over time along the path, read through its indexer; FinishTime is when the enemy
  /// reaches the end of the path.
  /// </summary>
  public readonly PathModel PositionHistory;

  /// <summary>
  /// Number of children created so far; it is incremented in the child constructor and makes each
  /// child id unique.
  /// </summary>
  int _spawnCount;

  public float NextFight;
  public string CurrentAttackerId;
  public bool PickupDrop;
  /// <summary>
  /// Id of the path given to the most recent child; CreateChild uses it to move on to other paths.
  /// </summary>
  public int LastSpawnPathId;

  public EnemyModel(LevelModel level, int index)
  {
    LevelModel = level;
    // For example, index 3 gives "e_3".
    Id = string.Format("e_{0}", index);
    Wave = level.GetWaveModel(index);
    BirthTime = level.GetSpawnTime(index);
    Data = level.GetEnemyTypeData(index);
    PositionHistory = new PathModel(level.GetPath(index), BirthTime, Data.speed);

    Fire();
  }

  /// <summary>
  /// Порождение от уже существующего
  /// </summary>
  private EnemyModel(LevelModel level, float startPos, EnemyModel parent, PathData path, EnemyTypeData enemyType)
  {
    LevelModel = level;
    // Incremented before the id is built, so the first child gets suffix 1; a parent "e_3" gives
    // its second child "e_e_3_2".
    parent._spawnCount++;
    parent.LastSpawnPathId = path.id;
    Wave = parent.Wave;
    Id = string.Format("e_{0}_{1}", parent.Id, parent._spawnCount);
    // A child is born at the level's current local time, not at a scheduled spawn time.
    BirthTime = LevelModel.localTime;
    Data = enemyType;
    PositionHistory = new PathModel(path, BirthTime, Data.speed);
    // Places startPos in the path history at BirthTime, so the child begins at the length that
    // CreateChild computed.
    PositionHistory.pathHistory.AppendShortImpulse(BirthTime, startPos);

    Fire();
  }

  /// <summary>
  /// Does not call Fire: all state, including the wave index written by Serialize, comes from the
  /// replay record.
  /// </summary>
  public EnemyModel(EnemyModelReplay replay, LevelModel level):base(replay)
  {
    DeathTime = replay.deathTime;
    WillBeKilled = replay.willBeKilled;
    Wave = level.waveList[replay.wave];
    Data = EnemyTypeData.EnemyTypeDic[replay.dataType];
    BirthTime = replay.birthTime;
    PositionHistory = new PathModel(replay.positionHistory, level);
  }

  /// <summary>
  /// Попытка произвести порождение нового юнита
  /// </summary>
  public void SpawnEnemy(float time)
  {
    // Starts at MaxValue, so NextSpawn stays MaxValue when no spawn ability is pending.
    float nextTime = float.MaxValue;
    for (int i = 0; i < AbilityList.Count; i++)
    {
      var ability = AbilityList[i];
      if (!ability.CanSpawn) continue;
      if (NextFireList[i] > time)
      {
        if (nextTime > NextFireList[i])
          nextTime = NextFireList[i];
      }
      else
      {
        EnemyTypeData spawnEnemy;
        if (EnemyTypeData.EnemyTypeDic.TryGetValue(ability.SpawnId, out spawnEnemy))
        {
          for (int j = 0; j < ability.SpawnCount; j++)
          {
            CreateChild(spawnEnemy);
          }

          // The cooldown advances from the scheduled time, not from the current one: scheduled at
          // 10 with interval 5 and called at 12, the next spawn is at 15.
          NextFireList[i] += ability.SpawnInterval;
          AnimationList.Add(new SpellTime(time, i));
          if (nextTime > NextFireList[i])
            nextTime = NextFireList[i];
        }
        else
        {
          Debug.LogErrorFormat("SpawnEnemy {0}: can't find type {1}", Data.id, ability.SpawnId);
          // An unknown spawn type turns this ability off for good.
          NextFireList[i] = float.MaxValue;
        }
      }
    }

    NextSpawn = nextTime;
  }

  /// <summary>
  /// Запуск порождённых юнитов в случае гибели
  /// </summary>
  public void SpawnEnemyByDeath()
  {
    // Cleared first, so the death spawn runs once per UpdateDeath that sets it.
    NeedDeathSpawn = false;
    EnemyTypeData spawnEnemy;
    foreach (var ability in AbilityList)
    {
      if (!ability.CanDeathSpawn) continue;
      if (EnemyTypeData.EnemyTypeDic.TryGetValue(AbilitySpawn.SpawnId, out spawnEnemy))
      {
        for (int j = 0; j < ability.DeathSpawnCount; j++)
        {
          CreateChild(spawnEnemy);
        }
      }
      else
      {
        Debug.LogErrorFormat("SpawnEnemy {0}: can't find type {1}", Data.id, AbilitySpawn.SpawnId);
      }
    }
  }

  /// <summary>
  /// Создание порождённого юнита. Стараемся найти ближайший трек и двигаться на него
  /// если нет, то запуск порождённого юнита на этот же трек спереди, но со сдвигом
  /// </summary>
  private void CreateChild(EnemyTypeData spawnEnemy)
  {
    // First tries paths with larger ids, then smaller ones, in dictionary order, and stops at the
    // first one within range. The last used path is excluded from both passes.
    foreach (var path in LevelModel.data.pathDict.Values)
    {
      if (path.id <= LastSpawnPathId)
        continue;

      var child = CreateChild(path, spawnEnemy);
      if (child != null)
        return;
    }

    foreach (var path in LevelModel.data.pathDict.Values)
    {
      if (path.id >= LastSpawnPathId)
        continue;

      var child = CreateChild(path, spawnEnemy);
      if (child != null)
        return;
    }

    PathData lastPath;
    // Falls back to the last used path; if its id is not in pathDict, no child is created.
    if (LevelModel.data.pathDict.TryGetValue(LastSpawnPathId, out lastPath))
    {
      CreateChild(lastPath, spawnEnemy);
    }
  }

  private EnemyModel CreateChild(PathData pathData, EnemyTypeData spawnEnemy)
  {
    // Compares squared distance with range2, which avoids a square root; paths too far away return
    // null.
    var nearPos = pathData.GetNearest(Position);
    var dist = (Position - nearPos).sqrMagnitude;
    if (dist > AbilitySpawn.modificatorList[0].range2)
      return null;

    var len = pathData.GetLen(nearPos);
    // сдвинуть чуть вперёд, если предыдущий юнит медленней.
    if (Data.speed < spawnEnemy.speed)
      len += Data.speed * 10;
    else
      len -= Data.speed * 10;

    // The empty loop steps len back by the child's speed * 10 until two such steps fit on the
    // path. With totalLength 100 and child speed 2, len 75 becomes 55.
    for (; len + spawnEnemy.speed * 10 * 2 > pathData.totalLength; len -= spawnEnemy.speed * 10)
    {

    }
    var child = new EnemyModel(LevelModel, len, this, pathData, spawnEnemy);
    Wave.enemyList.Add(child.Id);
    // Dictionary.Add throws on a duplicate id; the _spawnCount suffix keeps child ids distinct.
    LevelModel.enemyDic.Add(child.Id, child);

    // наложить дебаф
    child.CastingStop();

    return child;
  }

  private void Fire()
  {
    ClearCooldownAbility(BirthTime);

    Position = PositionHistory[BirthTime];
    HealthHistory = new HitPointModel(Data.hp, Data.hp);
    // Until UpdateDeath runs, the enemy is assumed to live until it reaches the end of its path.
    DeathTime = PositionHistory.FinishTime;

    NextFight = BirthTime;
    NextMove = NoAttack ? float.MaxValue : BirthTime;
    NextSpawn = float.MaxValue;

    for (int i = 0; i < AbilityList.Count; i++)
    {
      // Only the first modificator decides the kind. Spawn abilities first fire after their
      // cooldown, and NextSpawn is the earliest of these. DeathSpawn is never on a timer and runs
      // only through SpawnEnemyByDeath.
      switch (AbilityList[i].modificatorList[0].type)
      {
        case ModificatorTypeData.ModificatorType.Spawn:
          NextFireList[i] = BirthTime + AbilityList[i].modificatorList[0].cooldown;
          if (NextFireList[i] < NextSpawn)
            NextSpawn = NextFireList[i];
          break;
        case ModificatorTypeData.ModificatorType.DeathSpawn:
          NextFireList[i] = float.MaxValue;
          break;
      }
    }
  }

  public void UpdateState(float time)
  {
    // Taken before the refresh, so the position is still updated on the call where the enemy has
    // just become disabled.
    bool CurrentIsAlive = IsNowEnabled;

    Health = HealthHistory[time];
    IsNowEnabled = IsEnabled(time);
    // While fighting, position and rotation stay frozen unless SlowBuff(time) is true.
    if (InFight && !SlowBuff(time))
      return;

    if (CurrentIsAlive || Health > 0)
    {
      Position = PositionHistory[time];
      if (!InFight)
        Rotate(time, PositionHistory.GetDirection(time));
    }
  }

  /// <summary>
  /// Персонаж стоит и начинает атаковать
  /// </summary>
  public void StayAndFight(float start, float fight, float finish, UnitModel target)
  {
    // A full slow for the whole fight. NextFight moves to finish only once it is already due, so
    // overlapping fights don't pull it earlier.
    AppendSlow(start, finish, 100);
    if (NextFight <= start)
      NextFight = finish;

    NextMove = NextFight;
  }

  /// <summary>
  /// Остановить передвижение число секунд
  /// </summary>
  public void CastingStop()
  {
    var time = LevelModel.localTime;
    // Full stop for 10 seconds from the level's current time.
    AppendSlow(time, time + 10, 100);
  }

  public override void UnderFire(float start, float finish) { }

  internal override bool UpdateDeath(bool needSpawn)
  {
    // Killed if hit points run out before the path ends: a death at 30 with finish at 45 gives
    // WillBeKilled true and DeathTime 30. A death spawn is then scheduled at DeathTime, and the
    // level's nextEnemySpawn is lowered to it if that is earlier.
    var dieTime = HealthHistory.DeathTime();
    var finish = PositionHistory.FinishTime;
    WillBeKilled = dieTime < finish;
    DeathTime = WillBeKilled ? dieTime : finish;

    NeedDeathSpawn = WillBeKilled && (AbilitySpawn != null && AbilitySpawn.CanDeathSpawn);
    if (NeedDeathSpawn)
    {
      NextSpawn = DeathTime;
      if (DeathTime < LevelModel.nextEnemySpawn)
        LevelModel.nextEnemySpawn = DeathTime;
    }

    return WillBeKilled;
  }

  protected override void AppendSlow(float start, float finish, float percent)
  {
    // рассчет смещения
    if (percent >= 100)
    {
      PositionHistory.AppendSlow(start, finish, 100, Data.speed);
    }
    else
      PositionHistory.AppendSlow(start, finish, percent, Data.speed);

    if (!WillBeKilled)
      DeathTime = PositionHistory.FinishTime;
  }

  public override float GetDeathTime(float time)
  {
    return DeathTime;
  }

  public override Vector3 GetPosition(float time)
  {
    return PositionHistory[time];
  }

  public float GetDirection(float time)
  {
    // While an animation is pending, the stored angle is used; otherwise the angle comes from the
    // movement direction.
    var attack = GetNextAnimation(time);
    if (attack != null)
    {
      return AngleHistory[time];
    }
    return Utils2d.CalculateAngleByDirection(PositionHistory.GetDirection(time));
  }

  public bool IsEnabled(float time)
  {
    // Half-open interval: enabled at BirthTime, disabled from DeathTime on.
    return time >= BirthTime && time < DeathTime;
  }

  public override ResistTypeData Resist { get { return Data.resistList[0]; } }
  public override List<AbilityData> AbilityList { get { return Data.abilityList; } }

  public override List<TagTypeData> TagList { get { return Data.tagList; } }
  /// <summary>
  /// Allies are all enabled enemies, including this one.
  /// </summary>
  public override IEnumerable<UnitModel> TargetAllyList
  {
    get
    {
      foreach (var enemy in LevelModel.enemyDic.Values)
      {
        if (enemy.IsNowEnabled)
          yield return enemy;
      }
    }
  }
  public override IEnumerable<UnitModel> TargetEnemyList
  {
    get
    {
      foreach (var enemy in LevelModel.heroList)
      {
        if (enemy.IsNowEnabled)
          yield return enemy;
      }

      foreach (var enemy in LevelModel.soldierDic.Values)
      {
        if (enemy.IsNowEnabled)
          yield return enemy;
      }
    }
  }

  public bool IsKilled(float time)
  {
    // IsKilled and IsFinished exclude each other through WillBeKilled.
    return WillBeKilled && time >= DeathTime;
  }

  public bool IsFinished(float time)
  {
    return !WillBeKilled && time >= DeathTime;
  }

  public bool InFight { get { return !string.IsNullOrEmpty(CurrentAttackerId); } }

  public float Damage { get { return Data.damageBase; } }
  public List<IResourceItem> MoneyDrop { get { return Data.drop.ResourceList; } }

  public override string ToString()
  {
    return string.Format("{0} id {1} fight ({2})", Data.title, Id, CurrentAttackerId);
  }

  public EnemyModelReplay Serialize(LevelModel level)
  {
    var model = new EnemyModelReplay()
    {
      deathTime = DeathTime,
      willBeKilled = WillBeKilled,
      wave = level.waveList.IndexOf(Wave),
      dataType = Data.id,
      birthTime = BirthTime,
      positionHistory = PositionHistory.Serialize()
    };

    // SerializeUnit fills in the base unit fields, and the result is cast back to the enemy
    // record.
    model = (EnemyModelReplay)SerializeUnit(model);

    return model;
  }
}
