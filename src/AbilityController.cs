/*
 * Runs the scheduled player abilities and area-of-effect hits against a shared LevelModel,
 * stepping in simulation time. ApplyBuff queues an AbilityModel in the level's ability list and
 * pulls the next-ability time back to the current local time. Each Update call handles at most one
 * kind of event: due abilities first, otherwise due AoE hits. Each pass returns the earliest
 * future time, which is stored so NextTime can report when work is next due. Abilities hit
 * enemies, boost towers, heal the hero and soldiers, or spawn soldiers, and each ability is
 * disabled after it fires.
 */
using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// Ability controller.
/// </summary>
public class AbilityController
{
    private readonly LevelModel _level;
    /// <summary>
    /// Earliest fire time among pending enabled abilities, or float.MaxValue when none are left; it
    /// starts at 0, so the first Update always scans the list.
    /// </summary>
    private float _nextAbilityTime;

    public AbilityController(LevelModel model)
    {
        _level = model;
    }

    /// <summary>
    /// Returns true only when abilities were processed; AoE hits due in the same call wait for a
    /// later call in which no ability is due.
    /// </summary>
    public bool Update()
    {
        if (_nextAbilityTime <= _level.localTime)
        {
            _nextAbilityTime = PlayAbility();
            return true;
        }
        if (_level.nextAoeHit <= _level.localTime)
        {
            // The old nextAoeHit is passed as the lower bound, so hit times before it count as
            // already handled.
            _level.nextAoeHit = PlayAoe(_level.nextAoeHit);
        }
        return false;
    }

    public void ApplyBuff(float time, BuffTypeData buffData, Vector3 hitPos)
    {
        var ability = new AbilityModel(time, hitPos, buffData, _level);
        _level.abilityList.Add(ability);

        // The two checks below leave _nextAbilityTime no later than localTime, so the next Update
        // rescans the whole list and picks up the new ability.
        if (_nextAbilityTime > time)
        {
            _nextAbilityTime = time;
        }

        if (buffData.ability.CanBaseHeal)
        {
            // HealValue is an absolute amount, while HealPercent is a share of the base's maximum;
            // with maxValue 200 and HealPercent 25 the impulse is 200 * 25 / 100 = 50.
            if (buffData.ability.HealValue > 0)
            {
                _level.baseHealthHistory.AppendShortImpulse(time, buffData.ability.HealValue);
            }

            if (buffData.ability.HealPercent > 0)
            {
                _level.baseHealthHistory.AppendShortImpulse(time, _level.baseHealthHistory.maxValue * buffData.ability.HealPercent / 100f);
            }
        }

        if (_nextAbilityTime > _level.localTime)
        {
            _nextAbilityTime = _level.localTime;
        }
    }

    /// <summary>
    /// Earliest time at which either abilities or AoE hits next need an Update.
    /// </summary>
    public float NextTime
    {
        get
        {
            var value = _nextAbilityTime;
            if(_level.nextAoeHit < value)
            {
                value = _level.nextAoeHit;
            }
            return value;
        }
    }

    /// <summary>
    /// Fires every enabled ability whose fireTime has been reached and returns the earliest
    /// fireTime still in the future; with localTime 10 and abilities at 8, 12 and 15, the one at 8
    /// fires and 12 is returned.
    /// </summary>
    private float PlayAbility()
    {
        if (_level.abilityList.Count <= 0)
        {
            return float.MaxValue;
        }

        var value = float.MaxValue;
        foreach (var ability in _level.abilityList)
        {
            if(!ability.isEnabled)
            {
                continue;
            }

            if (ability.fireTime <= _level.localTime)
            {
                // ApplyAbility disables the ability, so it is skipped on later scans.
                ApplyAbility(ability);
            }
            else if (ability.fireTime < value)
            {
                value = ability.fireTime;
            }
        }

        return value;
    }

    /// <summary>
    /// Applies every AoE hit time in the range from lastAoeHit to localTime and returns the
    /// earliest later hit, or float.MaxValue. With lastAoeHit 5, localTime 7 and hits at 3, 5, 6
    /// and 9, the 3 is skipped, 5 and 6 are applied, and 9 is returned.
    /// </summary>
    float PlayAoe(float lastAoeHit)
    {
        var value = float.MaxValue;
        foreach (var fireTrace in _level.fireTraceDic.Values)
        {
            // Only traces whose gunner ability at abilityIndex has HasAoe are considered.
            if(!fireTrace.gunner.AbilityList[fireTrace.abilityIndex].HasAoe)
            {
                continue;
            }

            foreach (var hitTime in fireTrace.hitTimeList)
            {
                if (hitTime < lastAoeHit)
                {
                    continue;
                }

                if (hitTime <= _level.localTime)
                {
                    AppendAoE(fireTrace, hitTime);
                }
                else if (hitTime < value)
                {
                    value = hitTime;
                }
            }
        }

        return value;
    }

    /// <summary>
    /// An ability can deal damage, boost or heal, and spawn in the same firing; they run in that
    /// order.
    /// </summary>
    private void ApplyAbility(AbilityModel ability)
    {
        if(!ability.data.NoFire)
        {
            ApplyOneTimeDamage(ability);
        }

        if (ability.data.CanShield || ability.data.CanHeal || ability.data.CanBoost)
        {
            ApplyShield(ability);
        }

        if (ability.data.CanSpawn)
        {
            SoldierModel.CreateSoldier(_level, ability.data, ability.fireTime, ability.position);
            // Only soldiers of the spawned type born at or after this ability's fireTime are sent
            // along the procession path, so earlier soldiers of that type keep their route.
            if (ability.processionPath != null)
            {
                foreach (var soldier in _level.soldierDic.Values)
                {
                    if (soldier.Data.id != ability.data.SpawnId)
                    {
                        continue;
                    }

                    if (soldier.LastBirthTime < ability.fireTime)
                    {
                        continue;
                    }

                    soldier.MoveProcession(ability.processionPath);
                }
            }   
        }

        ability.isEnabled = false;
    }

    /// <summary>
    /// Damages enabled enemies whose tags match and whose squared distance passes InRadius2, with
    /// an empty source id and a boost of 1. The count check comes after the damage, so the first
    /// qualifying enemy is always hit.
    /// </summary>
    private void ApplyOneTimeDamage(AbilityModel ability)
    {
        var enemyCount = 0;
        foreach (var enemy in _level.enemyDic.Values)
        {
            if (!enemy.IsNowEnabled)
            {
                continue;
            }

            if (!ability.data.CompareTag(enemy.TagList))
            {
                continue;
            }

            // Squared distances are compared, which avoids a square root.
            var radius2 = (ability.position - enemy.Position).sqrMagnitude;
            if (!ability.data.InRadius2(radius2))
            {
                continue;
            }

            enemy.AppendDamage(ability.fireTime, ability.data, String.Empty, 1f);
            enemyCount++;
            if (enemyCount >= ability.data.TargetCount)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Uses one counter across towers, the hero and soldiers, so targets reached in the earlier
    /// loops use up slots before the soldier loop. Each target receives modificatorList[0], so the
    /// list must hold at least one entry.
    /// </summary>
    private void ApplyShield(AbilityModel ability)
    {
        //apply boost to tower
        int targetCount = 0;
        foreach (var cell in _level.cellList)
        {
            // The cell indexer returns the tower standing in that cell at the ability's fire time,
            // or null.
            var tower = cell[ability.fireTime];
            if (tower == null)
            {
                continue;
            }

            if (tower.NoAttack)
            {
                continue;
            }

            if (!ability.data.CompareTag(tower.TagList))
            {
                continue;
            }

            var radius2 = (ability.position - cell.position).sqrMagnitude;
            if (!ability.data.InRadius2(radius2))
            {
                continue;
            }

            // Only a boost that AppendBoost accepts counts toward TargetCount.
            if (tower.AppendBoost(ability.fireTime, ability.data.modificatorList[0]))
            {
                targetCount++;
                if (targetCount >= ability.data.TargetCount)
                {
                    break;
                }

                continue;
            }
        }

        //apply heal to hero
        var hero = _level.GetHero(ability.fireTime);
        // The hero step adds to the counter but has no limit check of its own.
        if (hero != null && ability.data.CompareTag(hero.TagList))
        {
            var radius2 = (ability.position - hero.Position).sqrMagnitude;
            if (ability.data.InRadius2(radius2) && hero.AppendHeal(ability.fireTime, ability.data.modificatorList[0]))
            {
                targetCount++;
            }
        }

        foreach (var soldier in _level.soldierDic.Values)
        {
            if (!soldier.IsNowEnabled)
            {
                continue;
            }

            if (!ability.data.CompareTag(soldier.TagList))
            {
                continue;
            }

            var radius2 = (ability.position - soldier.Position).sqrMagnitude;
            if (!ability.data.InRadius2(radius2))
            {
                continue;
            }

            // A soldier counts only when AppendHeal returns true; the method returns once the
            // shared counter reaches TargetCount.
            if (soldier.AppendHeal(ability.fireTime, ability.data.modificatorList[0]))
            {
                targetCount++;
                if (targetCount >= ability.data.TargetCount)
                {
                    return;
                }

            }
        }
    }

    /// <summary>
    /// Damages units in the target's ally list around one hit point. Each unit in radius is marked
    /// under fire for the ability's cooldown and takes damage from the first modificator whose
    /// squared ring contains it. For example, at radius2 4 with rings 0 to 1 and 1 to 9, the second
    /// ring applies. A unit that matches no ring is marked but not counted.
    /// </summary>
    private void AppendAoE(FireTraceModel fireTrace, float hitTime)
    {
        var ability = fireTrace.gunner.AbilityList[fireTrace.abilityIndex];
        var hitPos = fireTrace.GetHitPos(hitTime);
        var targetList = fireTrace.GetTarget(hitTime).TargetAllyList;
        // The damage boost is read once at hitTime and applied to every unit hit.
        var boost = fireTrace.GetDamageBoost(hitTime);
        var enemyCount = 0;
        foreach (UnitModel enemy in targetList)
        {
            if(!enemy.IsNowEnabled)
            {
                continue;
            }

            if (!ability.CompareTag(enemy.TagList))
            {
                continue;
            }

            var radius2 = (enemy.GetPosition(hitTime) - hitPos).sqrMagnitude;
            if (!ability.InRadius2(radius2))
            {
                continue;
            }

            enemy.UnderFire(hitTime, hitTime + ability.Cooldown);
            foreach (ModificatorTypeData mod in ability.modificatorList)
            {
                if (radius2 < mod.radiusMin2)
                {
                    continue;
                }

                if (radius2 > mod.radiusMax2)
                {
                    continue;
                }

                enemy.AppendDamage(hitTime, mod, fireTrace.gunner.Id, boost);
                enemyCount++;
                if (enemyCount >= ability.TargetCount)
                {
                    return;
                }

                // At most one modificator applies per unit.
                break;
            }
        }
    }   
}
