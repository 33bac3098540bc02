/*
 * Drives soldiers in an event-stepped loop. Each Update call performs at most one due action in a
 * fixed priority order: healing, tower training, soldier spawning, then a single fight step. It
 * then stores the next time that action is due. NextTime reports the earliest of those four times.
 * Spawn and fight times live on LevelModel, while the healing time is private here. The
 * target-search helpers share one rule: prefer enemies not already in a fight, and among those of
 * the same kind the one with the earliest DeathTime.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoldierController
{
    private readonly LevelModel _level;
    private float _nextHealingTime;
    private readonly List<SoldierModel> _spawnList = new List<SoldierModel>(3);

    public SoldierController(LevelModel model)
    {
        _level = model;
    }

    /// <summary>
    /// Returns true when an action ran. Each branch returns at once, so when healing and a fight
    /// are both due, the fight waits for a later call.
    /// </summary>
    public bool Update()
    {
        if (_nextHealingTime <= _level.localTime)
        {
            _nextHealingTime = SoldierHealing();
            return true;
        }

        if (_level.nextTowerSpawn <= _level.localTime)
        {
            _level.nextTowerSpawn = TowerTrain();
            return true;
        }

        if (_level.nextSoldierSpawn <= _level.localTime)
        {
            _level.nextSoldierSpawn = SoldierSpawn();
            return true;
        }

        if (_level.nextFightTime <= _level.localTime)
        {
            _level.nextFightTime = Fight();
            return true;
        }

        return false;
    }
    /// <summary>
    /// float.MaxValue means nothing is scheduled.
    /// </summary>
    public float NextTime
    {
        get
        {
            var time = _level.nextTowerSpawn;
            if (_level.nextSoldierSpawn < time)
                time = _level.nextSoldierSpawn;
            if (_nextHealingTime < time)
                time = _nextHealingTime;
            if (_level.nextFightTime < time)
                time = _level.nextFightTime;

            return time;
        }
    }

    public void SetTowerFlag(float time, TowerModel tower)
    {
        // Soldiers of the tower that are not fighting are sent back with MoveBack; those in a
        // fight keep fighting.
        foreach (var soldier in tower.sordierList)
        {
            if (soldier.InFight)
                continue;

            soldier.MoveBack(time);
        }

    }

    public void StartNextWave(float time)
    {
        // With no soldiers nothing changes, nextFightTime included.
        if (_level.soldierDic.Count <= 0)
            return;

        // Makes a fight step due at once. Procession soldiers restart on their own; other soldiers
        // get NextMove no earlier than the last time in their position history.
        _level.nextFightTime = time;
        foreach (var soldier in _level.soldierDic.Values)
        {
            if (soldier.IsProcessionMode)
            {
                Debug.Log("Иисус или папа был запущен в момент скипа волны");
                soldier.StartNextWave(time);
            }
            else
                soldier.NextMove = Mathf.Max(time, soldier.PositionHistory.LastTime);
        }
    }

    /// <summary>
    /// Spawns from every enabled tower whose spawn ability passes CanSpawn and whose soldierTime
    /// has come. Returns the earliest soldierTime among those towers, read after any spawn so
    /// updated times count, or float.MaxValue if none qualify.
    /// </summary>
    private float TowerTrain()
    {
        var nextTime = float.MaxValue;
        var time = _level.localTime;

        foreach (var tower in _level.towerList)
        {
            if (!tower.isEnabled)
                continue;

            if (tower.AbilitySpawn == null)
                continue;

            if (!tower.AbilitySpawn.CanSpawn)
                continue;

            if (tower.soldierTime <= time)
            {
                var wasSpawn = tower.SpawnSoldier(time);
                if (wasSpawn)
                    OnAddSoldier();
            }

            if (nextTime > tower.soldierTime)
                nextTime = tower.soldierTime;
        }
        return nextTime;
    }

    public float SoldierSpawn()
    {
        // At 100 or more soldiers nothing spawns and float.MaxValue is returned. Spawning is only
        // rescheduled when OnAddSoldier lowers nextSoldierSpawn.
        if (_level.soldierDic.Count >= 100)
        {
            Debug.LogErrorFormat("Soldier spawn limit exceeded {0} >= {1}", _level.soldierDic.Count, 100);
            return float.MaxValue;
        }

        var nextTime = float.MaxValue;
        var wasSpawn = false;
        var time = _level.localTime;

        //Spawn byt death

        _spawnList.Clear();
        // Candidates are gathered into _spawnList before any CreateSoldier call, so soldierDic is
        // not being enumerated while soldiers are created.
        foreach (var soldier in _level.soldierDic.Values)
        {
            if (!soldier.NeedDeathSpawn)
                continue;

            _spawnList.Add(soldier);
        }
        foreach (var soldier in _spawnList)
        {
            // Death spawns appear at the soldier's last death time and position, not at the
            // current time. The flag is then cleared so each death spawns only once.
            SoldierModel.CreateSoldier(_level, soldier.AbilitySpawn, soldier.LastDeathTime, soldier.Position);
            wasSpawn = true;
            soldier.NeedDeathSpawn = false;
        }


        //Spawn periodic
        _spawnList.Clear();
        foreach (var soldier in _level.soldierDic.Values)
        {
            // Skips soldiers whose LastDeathTime is before NextSpawn, because they die before
            // their next spawn would happen.
            if (soldier.LastDeathTime < soldier.NextSpawn)
                continue;

            //Check ability
            if (soldier.AbilitySpawn == null)
                continue;

            if (!soldier.AbilitySpawn.CanSpawn)
                continue;

            // Due soldiers are queued; soldiers due later only lower nextTime.
            if (soldier.NextSpawn <= time)
                _spawnList.Add(soldier);

            else if (soldier.NextSpawn < nextTime)
                nextTime = soldier.NextSpawn;
        }



        foreach (var soldier in _spawnList)
        {
            var ability = soldier.AbilitySpawn;
            // With a target in spawn range, NextSpawn advances by SpawnInterval from its old
            // value, so a soldier that is behind schedule can be due again at once.
            var target = FindSpawnTarget(soldier);
            if (target != null)
            {
                SoldierModel.CreateSoldier(_level, ability, time, target.Position);
                soldier.NextSpawn += ability.SpawnInterval;
                wasSpawn = true;
            }
            else
            {
                // With no target the spawn is retried 10 units later, e.g. at time 42 NextSpawn
                // becomes 52.
                soldier.NextSpawn = time + 10;
            }
            if (soldier.NextSpawn < nextTime)
                nextTime = soldier.NextSpawn;
        }

        if (wasSpawn)
            OnAddSoldier();

        return nextTime;
    }

    private void OnAddSoldier()
    {
        // After any spawn, spawning and healing are checked again within 10 time units; times that
        // are already earlier are kept.
        var time = _level.localTime + 10f;
        if (time < _level.nextSoldierSpawn)
            _level.nextSoldierSpawn = time;
        if (time < _nextHealingTime)
            _nextHealingTime = time;
    }

    /// <summary>
    /// Acts for the enabled soldier with the smallest NextMove. Returns the smallest NextMove among
    /// enabled soldiers as the next fight time, or float.MaxValue when none are enabled.
    /// </summary>
    private float Fight()
    {
        var time = _level.localTime;

        var soldier = GetReadySoldier();
        if (soldier == null)
            return float.MaxValue;

        if (soldier.IsProcessionMode)
        {
            return ProcessionFight(soldier);
        }

        // The soldier is not ready yet, so the fight step is rescheduled to its NextMove without
        // acting.
        if (soldier.NextMove > time)
        {
            return soldier.NextMove;
        }

        var isNearPoint = soldier.IsNearPoint;

        // Soldiers that cannot attack go back and wait. An archer that is not fighting and is away
        // from its point walks back first. Everyone else looks for a melee target, then a ranged
        // one, and otherwise waits.
        if (soldier.NoAttack)
        {
            soldier.MoveBackAndWait(time);
        }

        else if (!soldier.InFight && soldier.IsArcher && !isNearPoint)
        {
            soldier.MoveBack(time);
        }

        else
        {
            // A soldier already fighting may only switch to a free enemy; a soldier not in a fight
            // may take any enemy in radius.
            EnemyModel target = soldier.InFight ? FindFreeTarget(soldier) : FindTarget(soldier);
            if (target != null)
            {
                MoveToFight(soldier, target);
            }
            else
            {
                var archIndex = soldier.NextArcherIndex;
                target = FindArcherTarget(soldier, archIndex);
                if (target != null)
                {
                    // HoldAbility receives the current NextMove before MessileAttack replaces it.
                    soldier.HoldAbility(soldier.NextMove);
                    soldier.NextMove = soldier.MessileAttack(target, archIndex);
                }
                else
                {
                    soldier.WaitAbility(archIndex);
                    soldier.MoveBackAndWait(time);
                }
            }
        }

        return GetNextMove();
    }

    private SoldierModel GetReadySoldier()
    {
        if (_level.soldierDic.Count <= 0)
            return null;

        SoldierModel result = null;
        foreach (var soldier in _level.soldierDic.Values)
        {
            if (!soldier.IsNowEnabled)
                continue;

            if (result == null || soldier.NextMove < result.NextMove)
                result = soldier;
        }
        return result;
    }

    private float GetNextMove()
    {
        var minNextMove = float.MaxValue;
        foreach (var soldier in _level.soldierDic.Values)
        {
            if (!soldier.IsNowEnabled)
                continue;

            if (soldier.NextMove < minNextMove)
                minNextMove = soldier.NextMove;
        }

        return minNextMove;
    }



    /// <summary>
    /// Procession soldiers only shoot. With no ability ready they wait until MinFireTime.
    /// </summary>
    private float ProcessionFight(UnitModel soldier)
    {
        var archIndex = soldier.NextArcherIndex;
        if (archIndex < 0)
        {
            soldier.NextMove = soldier.MinFireTime;
            return GetNextMove();
        }

        var target = FindArcherTarget(soldier, archIndex);

        if (target != null)
        {
            soldier.NextMove = soldier.MessileAttack(target, archIndex);
        }
        else
        {
            soldier.NextMove = soldier.WaitAbility(archIndex);
        }
        return GetNextMove();
    }

    /// <summary>
    /// A free enemy replaces a fighting one whatever its death time, and among enemies of the same
    /// kind the earlier DeathTime wins. Starting with resultIsFight true and resultTime at MaxValue
    /// lets the first candidate always be taken. E.g. a fighting enemy dying at 5 is taken, then a
    /// free enemy dying at 9 replaces it, and a later fighting enemy dying at 3 is skipped. Ties go
    /// to the enemy found later.
    /// </summary>
    private EnemyModel FindTarget(SoldierModel soldier)
    {
        EnemyModel result = null;
        var resultTime = float.MaxValue;
        var resultIsFight = true;

        foreach (var enemy in GetEnemyNear(soldier))
        {
            if (!soldier.InRadiusRange(enemy))
                continue;

            var deathTime = enemy.DeathTime;


            if (!enemy.InFight)
            {
                if (!resultIsFight && resultTime < deathTime)
                    continue;
            }
            else
            {
                if (!resultIsFight)
                    continue;
                if (resultTime < deathTime)
                    continue;
            }

            resultTime = deathTime;
            resultIsFight = enemy.InFight;
            result = enemy;
        }

        return result;
    }

    private EnemyModel FindFreeTarget(SoldierModel soldier)
    {
        // The soldier keeps its current fight if it is that enemy's recorded attacker.
        if (soldier.CurrentFight.CurrentAttackerId == soldier.Id)
            return soldier.CurrentFight;

        EnemyModel result = null;
        var resultTime = float.MaxValue;

        foreach (var enemy in GetEnemyNear(soldier))
        {
            if (!soldier.InRadiusRange(enemy))
                continue;

            if (enemy.InFight)
                continue;

            var deathTime = enemy.DeathTime;

            // Among free enemies in radius the earliest DeathTime wins; with <= a tie keeps the
            // one found first. The current fight is the fallback.
            if (resultTime <= deathTime)
                continue;

            resultTime = deathTime;
            result = enemy;
        }

        if (result != null)
            return result;

        return soldier.CurrentFight;
    }


    /// <summary>
    /// Same preference as FindTarget, but it uses the ability's tag filter and its range from the
    /// soldier's position. A negative index or a non-positive range returns null.
    /// </summary>
    private EnemyModel FindArcherTarget(UnitModel soldier, int abilityIndex)
    {
        if (abilityIndex < 0)
            return null;

        var ability = soldier.AbilityList[abilityIndex];
        if (ability.Range <= 0)
            return null;

        EnemyModel result = null;
        var resultTime = float.MaxValue;
        var resultIsFight = true;

        foreach (var enemy in GetEnemyNear(ability))
        {
            if (!ability.InRange(soldier.Position, enemy))
                continue;

            var deathTime = enemy.DeathTime;


            if (!enemy.InFight)
            {
                if (!resultIsFight && resultTime < deathTime)
                    continue;
            }
            else
            {
                if (!resultIsFight)
                    continue;
                if (resultTime < deathTime)
                    continue;
            }

            resultTime = deathTime;
            resultIsFight = enemy.InFight;
            result = enemy;
        }

        return result;
    }

    /// <summary>
    /// Same rule for the spawn ability. A spawner without range never finds a target, so
    /// SoldierSpawn retries it every 10 units.
    /// </summary>
    private EnemyModel FindSpawnTarget(UnitModel soldier)
    {
        if (soldier.AbilitySpawn.Range <= 0)
            return null;

        EnemyModel result = null;
        var resultTime = float.MaxValue;
        var resultIsFight = true;

        foreach (var enemy in GetEnemyNear(soldier.AbilitySpawn))
        {
            if (!soldier.AbilitySpawn.InRange(soldier.Position, enemy))
                continue;

            var deathTime = enemy.DeathTime;


            if (!enemy.InFight)
            {
                if (!resultIsFight && resultTime < deathTime)
                    continue;
            }
            else
            {
                if (!resultIsFight)
                    continue;
                if (resultTime < deathTime)
                    continue;
            }

            resultTime = deathTime;
            resultIsFight = enemy.InFight;
            result = enemy;
        }

        return result;
    }

    private IEnumerable<EnemyModel> GetEnemyNear(AbilityData ability)
    {
        foreach (var enemy in _level.enemyDic.Values)
        {
            if (!enemy.IsNowEnabled)
                continue;
            if (enemy.WillBeKilled)
                continue;

            if (!ability.CompareTag(enemy.TagList))
                continue;

            yield return enemy;
        }
    }

    /// <summary>
    /// Yields an enemy once for each soldier ability whose tags match, so the same enemy can come
    /// more than once; a repeat only selects that enemy again in the callers.
    /// </summary>
    private IEnumerable<EnemyModel> GetEnemyNear(SoldierModel soldier)
    {
        foreach (var enemy in _level.enemyDic.Values)
        {
            if (!enemy.IsNowEnabled)
                continue;
            if (enemy.WillBeKilled)
                continue;

            foreach (var ability in soldier.AbilityList)
            {
                if (!ability.CompareTag(enemy.TagList))
                    continue;

                yield return enemy;
            }
        }
    }

    private void MoveToFight(SoldierModel soldier, EnemyModel enemy)
    {
        // Switching to a different enemy first ends the current fight.
        if (soldier.InFight && soldier.CurrentFight.Id != enemy.Id)
        {
            soldier.WinFight(_level.localTime);
        }

        var time = soldier.NextMove;

        // A soldier not yet fighting starts moving to melee no earlier than now. If the enemy is
        // already fighting and arrival is 10 or more units away, nothing else is done.
        if (!soldier.InFight)
        {
            if (_level.localTime > time)
                time = _level.localTime;
            soldier.MoveToMelee(time, enemy);

            if (enemy.InFight && soldier.NextMove - _level.localTime >= 10f)
                return; // не успеем добежать до кого либо (чаще всегос привратниками которые умирают мгновенно)
        }

        var startTime = soldier.NextMove;
        if (enemy.WillBeKilled)
        {
            soldier.WinFight(time);
        }
        else
        {
            var endTime = soldier.MeleeAttack(startTime, enemy);
            // When the enemy is free or already answers this soldier, it turns to face the soldier
            // and its counterattacks are stepped from startTime. Each MeleeAttack returns the next
            // attack time, and the loop runs while that is inside the window and both sides live
            // past endTime.
            if (!enemy.InFight || enemy.CurrentAttackerId == soldier.Id)
            {
                enemy.Rotate(time, soldier.CurrentPosition - enemy.CurrentPosition);
                for (var peekTime = startTime;
                    peekTime < endTime && enemy.DeathTime >= endTime && soldier.LastDeathTime > endTime;
                    peekTime = enemy.MeleeAttack(peekTime, soldier))
                { }

                // The enemy records this soldier as its attacker only if the soldier outlives
                // endTime; otherwise the attacker id is cleared.
                enemy.CurrentAttackerId = soldier.LastDeathTime > endTime ? soldier.Id : string.Empty;
            }

            enemy.StayAndFight(time, startTime, endTime, soldier);
            soldier.StayAndFight(time, startTime, endTime, enemy);


            // If the exchange kills the enemy, the soldier's fight ends at the enemy's death time.
            if (enemy.WillBeKilled)
            {
                soldier.WinFight(enemy.DeathTime);
            }
        }

    }

    /// <summary>
    /// Heals with every enabled soldier whose NextHeal has come and returns the earliest upcoming
    /// NextHeal. Soldiers that are waiting only count if they are still alive after now.
    /// </summary>
    public float SoldierHealing()
    {
        var nextTime = float.MaxValue;
        var time = _level.localTime;

        foreach (var soldier in _level.soldierDic.Values)
        {
            if (!soldier.IsNowEnabled || soldier.NextHeal > time)
            {
                if (soldier.LastDeathTime > _level.localTime && soldier.NextHeal < nextTime)
                    nextTime = soldier.NextHeal;
                continue;
            }

            soldier.HealAlly(time, true);
            if (soldier.NextHeal < nextTime)
                nextTime = soldier.NextHeal;
        }
        return nextTime;
    }
}
