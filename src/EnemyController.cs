/*
 * Drives the enemy side of the level in simulation time: launching waves, spawning extra enemies,
 * healing, and firing enemy archers. The constructor resets the shared LevelModel (fire traces,
 * enemies, tower ability cooldowns and wave models), so it must be built before any waves start.
 * StartFirstWave turns relative wave times into absolute ones and launches the first wave; nothing
 * else runs until that happens. Update then handles one event per call in a fixed priority, and
 * NextTime reports the earliest pending event so the caller knows when to call again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Enemy controller.
/// </summary>
public class EnemyController
{
    private readonly LevelModel _level;

    /// <summary>
    /// Running count of enemies created so far; it is passed to each EnemyModel and doubles as the
    /// not-started flag.
    /// </summary>
    int _enemyNumber;

    private float _nextHealingTime;

    private float _nextFireTime;

    /// <summary>
    /// Reusable buffer that collects enemies before spawning, since spawning adds to enemyDic while
    /// it is being enumerated.
    /// </summary>
    private readonly List<EnemyModel> _spawnList = new List<EnemyModel>(1);

    public EnemyController(LevelModel model)
    {
        _level = model;
        _level.fireTraceDic.Clear();
        _level.enemyDic.Clear();
        foreach(var cell in _level.towerList)
        {
            // Clears each tower's ability cooldown as of the tower's own birth time.
            cell.ClearCooldownAbility(cell.birthTime);
        }
        _level.UpdateModel(0);

        // Wave models are built again on each run, so spawn times and skip flags start from the
        // level data.
        _level.waveList.Clear();
        if (_level.waveList.Count <= 0)
        {
            for (int i = 0; i < _level.data.waveList.Count; i++)
            {
                // Waves are numbered from 1 in data order.
                var waveModel = new WaveModel(i + 1, _level.data.waveList[i]);
                _level.waveList.Add(waveModel);
            }
        }

        _enemyNumber = 0;
        foreach (var wave in _level.waveList)
        {
            // An empty enemyList marks a wave as not yet launched; UpdateSpawnWave relies on this.
            wave.enemyList.Clear();
        }
    }

    public bool BeforeFirstWave
    {
        get
        {
            return _enemyNumber <= 0;
        }
    }

    /// <summary>
    /// Launches every unlaunched wave whose spawnTime is at or before newTime.
    /// </summary>
    public void UpdateSpawnWave(float newTime)
    {
        if(BeforeFirstWave)
        {
            return;
        }
        foreach (var wave in _level.waveList)
        {
            if(wave.enemyList.Count <= 0 && wave.spawnTime <= newTime)
            {
                LaunchWave(wave);
            }
        }
    }

    /// <summary>
    /// Creates one enemy per entry in the wave data, each keyed by a fresh running number, then
    /// pulls the spawn and healing checks forward through OnAddEnemy.
    /// </summary>
    private void LaunchWave(WaveModel wave)
    {
        for (int i = 0; i < wave.data.enemyList.Count; i++)
        {
            var enemy = new EnemyModel(_level, _enemyNumber);
            Debug.AssertFormat(!_level.enemyDic.ContainsKey(enemy.Id), "CreateWave double number {0}", enemy.Id);
            _level.enemyDic.Add(enemy.Id, enemy);
            wave.enemyList.Add(enemy.Id);
            _enemyNumber++;
        }

        if (wave.enemyList.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, wave.enemyList.Count - 1);
            string key = wave.enemyList[index];
        }
        else
        {
            Debug.LogErrorFormat("wave enemy count {0} == 0", wave.enemyList.Count);
        }

        OnAddEnemy();
    }

    /// <summary>
    /// Adds time to every wave's spawnTime, turning the relative times into absolute ones, then
    /// marks the earliest wave as skipped and launches it at once. The level must have at least one
    /// wave.
    /// </summary>
    public void StartFirstWave(float time)
    {
        if (!BeforeFirstWave)
        {
            return;
        }
        
        WaveModel first = null;

        foreach (var wave in _level.waveList)
        {
            if (first == null || wave.spawnTime < first.spawnTime)
            {
                first = wave;
            }
            wave.spawnTime += time;
        }

        first.isSkipped = true;
        LaunchWave(first);
    }

    /// <summary>
    /// Finds the earliest wave at or after time and shifts every wave from that point on earlier by
    /// the gap, so it becomes due now. With time 30 and waves at 40 and 70, the skip is 10, and
    /// they move to 30 and 60. The launch itself happens in the next UpdateSpawnWave. The method
    /// returns null when no wave is left or that wave was already skipped.
    /// </summary>
    public WaveModel StartNextWave(float time)
    {
        WaveModel next = null;
        foreach(var wave in _level.waveList)
        {
            if(wave.spawnTime < time)
            {
                continue;
            }

            if (next == null || wave.spawnTime < next.spawnTime)
            {
                next= wave;
            }
        }

        if (next == null)
        {
            return null;
        }

        if (next.isSkipped)
        {
            return null;
        }

        var skipTime = next.spawnTime - time;
        next.isSkipped = true;
        foreach (var wave in _level.waveList)
        {
            if (wave.spawnTime >= time)
            {
                wave.spawnTime -= skipTime;
            }
        }

        return next;
    }

    /// <summary>
    /// Priority order is healing, then spawning, then one archer shot; true means the level state
    /// changed.
    /// </summary>
    public bool Update()
    {
        if (BeforeFirstWave)
        {//compatibility fix!
            return false;
        }

        if (_nextHealingTime <= _level.localTime)
        {
            _nextHealingTime = EnemyHealing();
            return true;
        }

        if (_level.nextEnemySpawn <= _level.localTime)
        {
            _level.nextEnemySpawn = EnemySpawn();
            return true;
        }

        if (_nextFireTime <= _level.localTime)
        {
            var enemy =  GetReadyArcher();
            if (enemy == null)
            {
                // No archer can fire, so the check is retried 10 time units later.
                _nextFireTime = _level.localTime + 10;
                return false;
            }

            if(enemy.NextMove > _level.localTime)
            {
                _nextFireTime = enemy.NextMove;
                return false;
            }

            var target = FindArcherTarget(enemy);
            if (target == null)
            {
                // Without a target only this archer waits 10 units; returning true lets the next
                // call pick another archer.
                enemy.NextMove = _level.localTime + 10;
                return true;
            }

            var fireTime = enemy.NextMove;
            // The ability is held at the archer's scheduled move time, and the shot's hit time
            // from MessileAttack sets how long the archer stays and fights.
            enemy.HoldAbility(enemy.NextMove);
            var hitTime = enemy.MessileAttack(target, enemy.NextArcherIndex);
            enemy.StayAndFight(fireTime, fireTime, hitTime, target);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Heals with every living enemy whose NextHeal has come and returns the earliest upcoming
    /// NextHeal. Disabled or not-yet-ready enemies still count while their DeathTime is in the
    /// future.
    /// </summary>
    private float EnemyHealing()
    {
        float value = float.MaxValue;

        float lastHealingTime = _level.localTime;

        foreach (var enemy in _level.enemyDic.Values)
        {
            if(!enemy.IsNowEnabled || enemy.NextHeal > _level.localTime)
            {
                if(enemy.DeathTime > _level.localTime && enemy.NextHeal < value)
                {
                    value = enemy.NextHeal;
                }
                continue;
            }

            // Turns the enemy toward the direction its path had 10 time units earlier.
            enemy.Rotate(lastHealingTime - 10f, enemy.PositionHistory.GetDirection(lastHealingTime - 10f));

            if(enemy.HealAlly(lastHealingTime, false))
            {
                enemy.CastingStop();
            }

            if (enemy.NextHeal < value)
            {
                value = enemy.NextHeal;
            }
        }

        // With no heal pending, each unlaunched wave can set a wake-up 20 units after its spawn.
        // Waves are checked in list order against the value so far, so with waves at 50 and then
        // 60, the result goes 70 and then 80.
        if(value >= float.MaxValue)
        {
            foreach(var wave in _level.waveList)
            {
                if(wave.enemyList.Count <= 0 && wave.spawnTime <= value)
                {//fix compatibility
                    value = wave.spawnTime + 20f;
                }
            }
        }

        return value;
    }

    /// <summary>
    /// Spawns death-triggered enemies first, then enemies whose spawn ability is due, and returns
    /// the earliest future spawn time; above 500 enemies it stops by returning float.MaxValue.
    /// </summary>
    public float EnemySpawn()
    {
        if (_level.enemyDic.Count >= 500)
        {
            Debug.LogErrorFormat("Enemy spawn limit exceeded {0} >= {1}", _level.enemyDic.Count, 500);
            return float.MaxValue;
        }

        var lastEventTime = _level.localTime;

        float nextEventTime = float.MaxValue;

        bool enemiesSpawned = false;
        _spawnList.Clear();
        foreach (var enemy in _level.enemyDic.Values)
        {
            if (enemy.NeedDeathSpawn)
            {
                _spawnList.Add(enemy);
            }
        }

        foreach (var enemy in _spawnList)
        {
            enemy.SpawnEnemyByDeath();
            enemiesSpawned = true;
        }

        _spawnList.Clear();
        foreach (var enemy in _level.enemyDic.Values)
        {
            // An enemy that dies before its next spawn time is skipped.
            if (enemy.DeathTime < enemy.NextSpawn)
            {
                continue;
            }

            if (enemy.AbilitySpawn == null)
            {
                continue;
            }

            if (!enemy.AbilitySpawn.CanSpawn)
            {
                continue;
            }

            if (enemy.NextSpawn <= lastEventTime)
            {
                _spawnList.Add(enemy);
            }
            else if (enemy.NextSpawn < nextEventTime)
            {
                nextEventTime = enemy.NextSpawn;
            }
        }

        foreach (var enemy in _spawnList)
        {
            enemy.SpawnEnemy(lastEventTime);
            enemiesSpawned = true;
            // SpawnEnemy moves the spawner's NextSpawn forward, so the new time also competes for
            // the earliest result.
            if (enemy.NextSpawn < nextEventTime)
            {
                nextEventTime = enemy.NextSpawn;
            }
        }

        if (enemiesSpawned)
        {
            OnAddEnemy();
        }

        return nextEventTime;
    }

    /// <summary>
    /// Returns float.MaxValue until the first wave starts, otherwise the earliest of the fire,
    /// spawn and healing times.
    /// </summary>
    public float NextTime
    {
        get
        {
            if(BeforeFirstWave)
            {
                return float.MaxValue;
            }

            var value = _nextFireTime;

            if(_level.nextEnemySpawn < value)
            {
                value = _level.nextEnemySpawn;
            }

            if(_nextHealingTime < value)
            {
                value = _nextHealingTime;
            }

            return value;
        }
    }

    /// <summary>
    /// Pulls the spawn and healing checks to no later than 20 units from now; at localTime 100 with
    /// nextEnemySpawn at float.MaxValue, it becomes 120.
    /// </summary>
    private void OnAddEnemy()
    {
        var nextEnemy = _level.localTime + 20f;
        if (nextEnemy < _level.nextEnemySpawn)
        {
            _level.nextEnemySpawn = nextEnemy;
        }

        if (nextEnemy < _nextHealingTime)
        {
            _nextHealingTime = nextEnemy;
        }
    }

    /// <summary>
    /// Picks the enabled, attacking archer with the earliest NextMove among those with no current
    /// attacker.
    /// </summary>
    private EnemyModel GetReadyArcher()
    {
        EnemyModel archer = null;
        foreach (var enemy in _level.enemyDic.Values)
        {
            if(!enemy.IsNowEnabled)
            {
                continue;
            }

            if(enemy.NoAttack)
            {
                continue;
            }

            if(!enemy.IsArcher)
            {
                continue;
            }

            if(!string.IsNullOrEmpty(enemy.CurrentAttackerId))
            {
                continue;
            }

            if (archer == null || enemy.NextMove < archer.NextMove)
            {
                archer = enemy;
            }
        }

        return archer;
    }

    /// <summary>
    /// Among enabled, tag-matching targets in range, picks the one hit soonest, where hit time is
    /// localTime plus the fire delay. When two hit times are equal, the later one in the list wins,
    /// because only a strictly earlier best time skips a candidate.
    /// </summary>
    private UnitModel FindArcherTarget(EnemyModel enemy)
    {
        UnitModel bestTarget = null;
        float bestTime = float.MaxValue;

        var abilityIndex = enemy.NextArcherIndex;
        if(abilityIndex < 0)
        {
            return null;
        }

        var ability = enemy.AbilityList[abilityIndex];

        foreach (var target in enemy.TargetEnemyList)
        {
            if(!target.IsNowEnabled)
            {
                continue;
            }

            if (!ability.CompareTag(target.TagList))
            {
                continue;
            }

            if(!ability.InRange(enemy.CurrentPosition, target, 0))
            {
                continue;
            }

            var hitTime = _level.localTime + FireTraceModel.GetDelayFire(enemy, target, ability);
            if(bestTime < hitTime)
            {
                continue;
            }

            bestTime = hitTime;
            bestTarget = target;
        }

        return bestTarget;
    }
}
