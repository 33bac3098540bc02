/*
 * Records the shots fired by one gunner with one ability and answers where each projectile is at a
 * given time. Each Fire call appends a shot time, a target and a hit time to parallel lists that
 * grow in step and in time order. It also writes a 0-to-1 progress curve into _pathHistory.
 * Queries pick the current shot through GetIndex. They then interpolate between the gunner's
 * position when it fired and the target's position at impact, with impact moved earlier if the
 * target dies first. The replay constructor resolves the gunner and target ids against the level's
 * units, and Serialize writes ids and arrays back.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Визуализация полёта пули
/// </summary>
public class FireTraceModel
{
  public readonly GunnerModel gunner;
  public readonly int abilityIndex;

  /// <summary>
  /// Flight progress as a timeline: 0 at firing and 1 at impact, read by time as the Lerp factor.
  /// </summary>
  readonly HitPointModel _pathHistory = new HitPointModel(1f, 0);
  readonly List<UnitModel> _targetList = new List<UnitModel>(100);
  readonly List<float> _shootTimeList = new List<float>(100);

  public readonly List<float> hitTimeList = new List<float>(100);

  public readonly string id;

  public FireTraceModel(GunnerModel gunOwner, int index)
  {
    // The id is the owner id plus the owner's current trace count: a gunner "t_1" with two traces
    // gives "t_1_2".
    id = string.Format("{0}_{1}", gunOwner.Id, gunOwner.FireTraceList.Count);
    gunner = gunOwner;
    abilityIndex = index;
  }

  public FireTraceModel(FireTraceModelReplay replay, LevelModel level, int index = 0)
  {
    abilityIndex = index;

    // Searches towers, enemies, soldiers and heroes; if ids repeat, the last match wins.
    var gunners = new List<GunnerModel>();
    foreach (var tower in level.towerList)
    {
      gunners.Add(tower);
    }
    foreach (var enemy in level.enemyDic.Values)
    {
      gunners.Add(enemy);
    }
    foreach (var soldier in level.soldierDic.Values)
    {
      gunners.Add(soldier);
    }
    foreach (var hero in level.heroList)
    {
      gunners.Add(hero);
    }

    foreach (var gun in gunners)
    {
      if (gun.Id == replay.tower)
      {
        gunner = gun;
      }
    }

    var targets = new List<UnitModel>();
    foreach (var enemy in level.enemyDic.Values)
    {
      targets.Add(enemy);
    }
    foreach (var soldier in level.soldierDic.Values)
    {
      targets.Add(soldier);
    }
    foreach (var hero in level.heroList)
    {
      targets.Add(hero);
    }

    // Targets are rebuilt in replay order; an id not found leaves a null entry so the lists stay
    // aligned by index.
    foreach (var targetId in replay.targetList)
    {
      UnitModel found = null;
      foreach (var target in targets)
      {
        if (target.Id == targetId)
        {
          found = target;
          break;
        }
      }
      _targetList.Add(found);
    }

    Debug.AssertFormat(gunner != null, "There is no gunner with id {0}", replay.tower);
    id = replay.id;
    _pathHistory = new HitPointModel(replay.pathHistory);
    _shootTimeList.Clear();
    _shootTimeList.AddRange(replay.shootTimeList);
    hitTimeList.Clear();
    hitTimeList.AddRange(replay.hitTimeList);
    abilityIndex = replay.abilityIndex;
  }

  public float Fire(LevelModel level, float fireTime, UnitModel target)
  {
    _shootTimeList.Add(fireTime);
    _targetList.Add(target);
    float delay = GetDelayFire(gunner, target, Ability);
    // Distance 10 and bullet speed 20 give a delay of 0.5, so a shot fired at 3 hits at 3.5.
    float hitTime = fireTime + delay;
    hitTimeList.Add(hitTime);

    // Keeps level.nextAoeHit at the earliest pending area hit.
    if (Ability.HasAoe && hitTime < level.nextAoeHit)
    {
      level.nextAoeHit = hitTime;
    }

    // A short impulse of -1 at firing, then a rise of 1 over the flight; shots of 0.001 or less
    // skip the rise.
    _pathHistory.AppendShortImpulse(fireTime, -1);
    if (delay > 0.001f)
    {
      _pathHistory.AppendImpulse(fireTime, hitTime, 1f);
    }

    return hitTime;
  }

  public AbilityData Ability
  {
    get { return gunner.AbilityList[abilityIndex]; }
  }

  public static float GetDelayFire(GunnerModel tower, UnitModel target, AbilityData ability)
  {
    // Abilities without a positive range, or a target at the gunner's position, hit instantly.
    if (ability.Range <= 0)
      return 0;

    float magnitude = (target.Position - tower.CurrentPosition).magnitude;
    if (magnitude < 0.001f)
      return 0;

    float time = magnitude / ability.BulletSpeed;

    return time;
  }

  public bool IsEnable(float time)
  {
    if (_shootTimeList.Count <= 0)
      return false;

    int n = GetIndex(time);
    if (n < 0)
      return false;

    // Active only between the selected shot and its hit.
    return time >= _shootTimeList[n] && time < hitTimeList[n];
  }

  public float LastShoot
  {
    get
    {
      // MaxValue means no shot has been fired yet.
      if (_shootTimeList.Count == 0)
        return float.MaxValue;

      return _shootTimeList[_shootTimeList.Count - 1];
    }
  }

  public float LastHit
  {
    get
    {
      if (hitTimeList.Count == 0)
        return float.MaxValue;

      return hitTimeList[hitTimeList.Count - 1];
    }
  }

  public UnitModel LastTarget
  {
    get
    {
      if (_targetList.Count == 0)
        return null;

      return _targetList[_targetList.Count - 1];
    }
  }

  public Vector3 GetViewPos(float time)
  {
    int n = GetIndex(time);

    Vector3 hitPos = GetHitPos(time);
    Debug.AssertFormat(hitPos.sqrMagnitude > 1f, "Нулевая позиция {0}", hitPos);

    // Interpolates from where the gunner stood when it fired to the impact point.
    Vector3 pos = Vector3.Lerp(
        gunner.GetPosition(_shootTimeList[n]),
        hitPos,
        _pathHistory[time]);

    return pos;
  }

  public Vector3 GetBallisticPos(float time, Vector3 firePos, float height = 1f)
  {
    Vector3 hitPos = GetHitPos(time);
    Debug.AssertFormat(hitPos.sqrMagnitude > 1f, "Нулевая позиция {0}", hitPos);
    float proc = _pathHistory[time];
    Vector3 pos = Vector3.Lerp(firePos, hitPos, proc);
    float len = (hitPos - firePos).magnitude;
    // A parabola whose peak at progress 0.5 equals the flight length: length 10 gives y = 10, then
    // scaled by height.
    float y = 4 * len * (proc * (1f - proc));
    pos.y += y * height;

    return pos;
  }

  public Vector3 GetLinePos(float time, Vector3 firePos, Vector3 hitPos)
  {
    Debug.AssertFormat(hitPos.sqrMagnitude > 1f, "Нулевая позиция {0}", hitPos);
    float proc = _pathHistory[time];
    Vector3 pos = Vector3.Lerp(firePos, hitPos, proc);

    return pos;
  }

  internal float GetHitTime(float time)
  {
    int n = GetIndex(time);
    if (n < 0)
      return 0;

    float start = _shootTimeList[n];
    float finish = hitTimeList[n];

    UnitModel target = _targetList[n];
    // The target's death time is taken at firing; if the target dies in flight, the hit moves to
    // its death time and place.
    float deathTime = target.GetDeathTime(start);

    // если юнита убьют до достижения
    if (deathTime < finish)
    {
      return deathTime;
    }

    return finish;
  }

  internal float GetShootTime(float time)
  {
    int n = GetIndex(time);
    if (n < 0)
      return 0;

    return _shootTimeList[n];
  }

  internal float GetDamageBoost(float time)
  {
    int n = GetIndex(time);
    if (n < 0)
      return 1f;

    float start = _shootTimeList[n];
    // Uses the gunner's boost at firing time, not at impact; returns 1 when there are no shots.
    return gunner.GetDamageBoost(start);
  }

  internal Vector3 GetHitPos(float time)
  {
    int n = GetIndex(time);
    // Returns Vector3.zero when there are no shots; the view methods assert a non-zero position.
    if (n < 0)
      return Vector3.zero;

    UnitModel target = _targetList[n];

    float finish = GetHitTime(time);
    return target.GetPosition(finish);
  }

  public UnitModel GetTarget(float time)
  {
    int n = GetIndex(time);
    if (n < 0)
      return null;

    return _targetList[n];
  }

  private int GetIndex(float time)
  {
    if (_targetList.Count <= 0)
    {
      Debug.LogErrorFormat("FireTrace is Empty!");
      return -1;
    }

    // Finds the last shot fired before time: with shots at 1, 4 and 7, time 5 gives 1, and any
    // time before the second shot gives 0.
    int n = 0;
    for (; n + 1 < _shootTimeList.Count && _shootTimeList[n + 1] < time; n++)
    {
    }

    return n;
  }

  public override string ToString()
  {
    float from = _shootTimeList.Count == 0 ? float.MaxValue : _shootTimeList[0];
    return string.Format("from {0} count {1} ({2}-{3})", gunner.Id, _shootTimeList.Count, from, LastShoot);
  }

  public FireTraceModelReplay Serialize(LevelModel level)
  {
    var model = new FireTraceModelReplay()
    {
      tower = gunner.Id,
      id = id,
      pathHistory = _pathHistory.Serialize(),
      shootTimeList = _shootTimeList.ToArray(),
      hitTimeList = hitTimeList.ToArray(),
      abilityIndex = abilityIndex
    };

    // Target ids are written in shot order, so the replay constructor rebuilds a list aligned by
    // index.
    model.targetList = new string[_targetList.Count];
    int index = 0;
    foreach (UnitModel target in _targetList)
    {
      model.targetList[index] = target.Id;
      index++;
    }

    return model;
  }
}
