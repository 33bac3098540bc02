/*
 * Runs tower actions for a level. Each Update does either a healing pass or one shot by the tower
 * with the earliest MinFireTime, and NextTime gives the earlier of the next fire and healing
 * times. SpawnTower builds a tower on a cell or replaces one there: it carries over the old
 * tower's attack timer, removes its soldiers and sets the cell's rally point the first time a
 * spawning tower is placed. Targeting prefers enemies without a current slow or poison debuff,
 * then the earliest DeathTime.
 */
using UnityEngine;

public class TowerController
{
    private readonly LevelModel _level;
    private float _nextFireTime;
    private float _nextHealingTime;

    public TowerController(LevelModel model)
    {
        _level = model;
    }

    /// <summary>
    /// Returns false when no tower can fire. _nextFireTime then becomes float.MaxValue, or the
    /// chosen tower's MinFireTime when it has no ability ready.
    /// </summary>
    public bool Update()
    {
        if (_nextHealingTime <= _level.localTime)
        {
            _nextHealingTime = SoldierHealing();
            return true;
        }

        var tower = GetReadyTower();
        if (tower == null)
        {
            _nextFireTime = float.MaxValue;
            return false;
        }
        var archIndex = tower.NextArcherIndex;
        if (archIndex < 0)
        {
            _nextFireTime = tower.MinFireTime;
            return false;
        }

        // target is null when no enemy qualifies and is still passed to MessileAttack.
        var target = FindTarget(tower, archIndex);
        tower.MessileAttack(target, archIndex);

        return true;
    }

    public TowerModel SpawnTower(float time, CellModel buildPlace, int typeId, int stageNum)
    {
        TowerTypeData data;
        if (!TowerTypeData.itemDic.TryGetValue(typeId, out data))
        {
            Debug.LogErrorFormat("Can't find  model.levelData.towerTypeDic[{0}]", typeId);
            return null;
        }

        if (_level.towerList.Count == 0)
            time = 0; // для первой башни - исключить любые задержки

        var oldTower = buildPlace[time];
        var nextFireTime = time;
        // On replacement the new tower takes the old NextAttack, but never earlier than now; a
        // value more than 100 units ahead is reset to now. E.g. at time 20 a NextAttack of 25
        // stays 25, while 500 becomes 20.
        if (oldTower != null)
        {
            nextFireTime = oldTower.NextAttack;
            if (nextFireTime > time + 100)
                nextFireTime = time;
            else
                nextFireTime = Mathf.Max(nextFireTime, time);
            RemoveSoldiers(time, oldTower);

            // The old tower stays in towerList and in the cell's list; only its removeTime is set.
            oldTower.removeTime = time;
        }

        var tower = new TowerModel(time, buildPlace, data, _level, stageNum);
        buildPlace.Add(tower);
        _level.towerList.Add(tower);

        // Firing is held until one unit after the carried-over fire time.
        tower.HoldAbility(nextFireTime + 1f);

        var towerAbilitySpawn = tower.AbilitySpawn;
        if (towerAbilitySpawn != null && towerAbilitySpawn.CanSpawn)
        {
            // Only a fresh build sets the rally point; an upgrade keeps the cell's existing
            // soldierPoint.
            if (oldTower == null)
                buildPlace.soldierPoint = GetRallyPoint(tower);
            tower.UpdateSoldierTime(time);
        }


        return tower;
    }

    public float NextTime
    {
        get
        {
            var time = _nextFireTime;
            if (_nextHealingTime < time)
                time = _nextHealingTime;
            return time;
        }
    }

    public void StartNextWave(float time)
    {
        _nextFireTime = time;

        foreach (var tower in _level.towerList)
        {
            tower.StartNextWave(time);
        }
    }

    public float SoldierHealing()
    {
        var nextTime = float.MaxValue;
        var time = _level.localTime;

        foreach (var tower in _level.towerList)
        {
            // Towers that are waiting only add their NextHeal if they are removed later than now.
            if (!tower.isEnabled || tower.NextHeal > time)
            {
                if (tower.removeTime > _level.localTime && tower.NextHeal < nextTime)
                    nextTime = tower.NextHeal;
                continue;
            }

            tower.HealAlly(time, true);
            if (tower.NextHeal < nextTime)
                nextTime = tower.NextHeal;
        }
        return nextTime;
    }

    private TowerModel GetReadyTower()
    {
        TowerModel result = null;

        foreach (var tower in _level.towerList)
        {
            if (!tower.isEnabled)
                continue;

            // Towers that cannot attack are skipped, so a level with only such towers gets no
            // shots.
            if (tower.NoAttack)
                continue;

            if (result == null || tower.MinFireTime < result.MinFireTime)
                result = tower;
        }

        return result;
    }

    private EnemyModel FindTarget(TowerModel tower, int abilityIndex)
    {
        EnemyModel result = null;
        var resultTime = float.MaxValue;
        var resultHasDebaf = true;

        var ability = tower.data.abilityList[abilityIndex];

        foreach (var enemy in _level.enemyDic.Values)
        {
            if (!enemy.IsNowEnabled)
                continue;
            if (enemy.WillBeKilled)
                continue;
            if (!ability.CompareTag(enemy.TagList))
                continue;
            // The ability's range grows with the tower's stage through GetRangeAdd.
            if (!ability.InRange(tower.CurrentPosition, enemy, tower.data.stageData.GetRangeAdd(tower.stageNum)))
                continue;

            // attackTime adds the shot delay, and enemies that die before it are skipped.
            var attackTime = _level.localTime + FireTraceModel.GetDelayFire(tower, enemy, ability);
            if (attackTime > enemy.DeathTime)
                continue;

            // An enemy counts as debuffed when the ability applies slow or poison and that buff is
            // already active on it at attackTime. Enemies without a debuff win, and then the
            // earlier DeathTime wins.
            var hasDebaf = (ability.HasSlow && enemy.SlowBuff(attackTime))
                        || (ability.HasPoison && enemy.PoisonBuff(attackTime));
            if (!hasDebaf)
            {
                if (!resultHasDebaf && resultTime < enemy.DeathTime)
                    continue;
            }
            else
            {
                if (!resultHasDebaf)
                    continue;
                if (resultTime < enemy.DeathTime)
                    continue;
            }

            resultTime = enemy.DeathTime;
            resultHasDebaf = hasDebaf;
            result = enemy;
        }

        return result;
    }

    /// <summary>
    /// Takes the nearest point on any path. If it lies within radiusRally it is used as is;
    /// otherwise it is pulled back along the same direction to exactly radiusRally. E.g.
    /// radiusRally 2 with the nearest point 4 away: minDist 16 exceeds 4, so the result is the
    /// tower position plus half the offset.
    /// </summary>
    private Vector3 GetRallyPoint(TowerModel tower)
    {
        if (tower.data.radiusRally <= 0)
            return tower.CurrentPosition;

        var minDist = float.MaxValue;
        var maxDist = tower.data.radiusRally * tower.data.radiusRally;
        var result = tower.CurrentPosition;

        foreach (var path in _level.data.pathDict.Values)
        {
            var rallyPos = path.GetNearest(tower.CurrentPosition);
            var dist = (rallyPos - tower.CurrentPosition).sqrMagnitude;

            if (dist >= minDist)
                continue;


            minDist = dist;
            result = rallyPos;
        }

        if (minDist <= maxDist)
        {
            return result;
        }

        return tower.CurrentPosition + (result - tower.CurrentPosition) * (tower.data.radiusRally / Mathf.Sqrt(minDist));
    }

    /// <summary>
    /// Soldiers alive at time die at once; those born at or after time die one unit after their
    /// birth.
    /// </summary>
    public void RemoveSoldiers(float time, TowerModel tower)
    {
        if (tower.sordierList.Count <= 0)
            return;

        foreach (var soldier in tower.sordierList)
        {
            if (soldier.IsEnabled(time))
                soldier.KillByTime(time);
            else
            if (soldier.LastBirthTime >= time)//Не успел родится
                soldier.KillByTime(soldier.LastBirthTime + 1f);
        }
    }

    /// <summary>
    /// stageNum is 1-based with a maximum of 3, and price[stageNum-1] is that stage's cost. An
    /// unknown tower type or an unaffordable price returns false.
    /// </summary>
    public bool HasMoneyForBuild(float time, int towerTypeId, int stageNum)
    {
        if (stageNum > 3)
            return false;

        TowerTypeData towerTypeData;
        if (!TowerTypeData.itemDic.TryGetValue(towerTypeId, out towerTypeData))
        {
            return false;
        }

        if (!_level.inventory.HasPrice(time, towerTypeData.price[stageNum-1].ResourceList))
        {
            return false;
        }

        return true;
    }
}
