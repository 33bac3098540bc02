/*
 * Shared combat model for units that act on a time line. Each ability in AbilityList has a
 * matching entry in NextFireList that holds the earliest time it may act, and attacks, heals and
 * buffs read and advance those times. Effects on the gunner are kept as time-indexed HitPointModel
 * histories (damage, attack speed, cooldown slow, treat buff, facing angle), and the rate helpers
 * turn these into multipliers. Attacks go through per-ability fire traces registered with the
 * LevelModel, add SpellTime entries for animation and rotate the facing. ClearCooldownAbility must
 * fill NextFireList before the cooldown members are read, because they index it by ability
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class GunnerModel
{
    public string Id;

    /// <summary>
    /// Rotate ignores turns smaller than this many degrees.
    /// </summary>
    private const float MinAngle = 1;
    /// <summary>
    /// Turn speed in degrees per time unit. Rotate starts each turn earlier by angle / SpeedAngle,
    /// so a 60 degree turn begins 2 units before its target time.
    /// </summary>
    private const float SpeedAngle = 30;

    public HitPointModel DamageBoostHistory = new HitPointModel(100, 0); //adittive 
    public HitPointModel AttackBoostHistory = new HitPointModel(100, 0); //adittive
    public HitPointModel CooldownSlowHistory = new HitPointModel(100, 0); //adittive
    /// <summary>
    /// TreatBuff compares its value at a time with zero, and HealAlly appends to it after a
    /// successful cast.
    /// </summary>
    protected HitPointModel TreatBuffHistory = new HitPointModel(100, 0);
    /// <summary>
    /// Facing angle over time, from 0 to maxValue (360 for a newly built gunner). Rotate splits
    /// turns that cross the wrap point into pieces.
    /// </summary>
    public readonly HitPointModel AngleHistory = new HitPointModel(360, 0);

    /// <summary>
    /// Ability uses kept in insertion order, which need not be sorted by time. SerializeGunner
    /// saves them as attackTimeList.
    /// </summary>
    protected readonly List<SpellTime> AnimationList = new List<SpellTime>();
    /// <summary>
    /// Can hold more than one trace per ability index. GetFireTrace reuses a trace whose last hit
    /// comes before the new fire time and otherwise adds a new one.
    /// </summary>
    public readonly List<FireTraceModel> FireTraceList = new List<FireTraceModel>(1);

    /// <summary>
    /// Parallel to AbilityList: entry i is the earliest time ability i may act. A value of
    /// float.MaxValue parks an ability.
    /// </summary>
    public readonly List<float> NextFireList = new List<float>(1);

    public LevelModel LevelModel;

    protected GunnerModel()
    {
    }

    /// <summary>
    /// Restores the histories and the animation list from a replay. NextFireList stays empty until
    /// ClearCooldownAbility is called.
    /// </summary>
    protected GunnerModel(GunnerModelReplay replay)
    {
        Id = replay.id;
        DamageBoostHistory = new HitPointModel(replay.damageBoostHistory);
        AttackBoostHistory = new HitPointModel(replay.attackBoostHistory);
        CooldownSlowHistory = new HitPointModel(replay.cooldownSlowHistory);
        TreatBuffHistory = new HitPointModel(replay.treatBuffHistory);
        AngleHistory = new HitPointModel(replay.angleHistory);
        AnimationList.AddRange(replay.attackTimeList);
    }

    /// <summary>
    /// Earliest ready time among abilities that are not NoFire, or float.MaxValue if there are
    /// none. It loops over AbilityList, so NextFireList must be at least as long.
    /// </summary>
    public float NextAttack
    {
        get
        {
            float next = float.MaxValue;
            for (int i = 0; i < AbilityList.Count; i++)
            {
                if (NextFireList[i] < next && !AbilityList[i].NoFire)
                {
                    next = NextFireList[i];
                }
            }
            return next;
        }
    }

    /// <summary>
    /// True when no ability's first modificator is Damage, Poison or Slowdown, which includes an
    /// empty ability list. Only modificatorList[0] is read, so each ability needs at least one
    /// modificator.
    /// </summary>
    public bool NoAttack
    {
        get
        {
            foreach (AbilityData ability in AbilityList)
            {
                if (ability.modificatorList[0].type == ModificatorTypeData.ModificatorType.Damage
                                            || ability.modificatorList[0].type == ModificatorTypeData.ModificatorType.Poison
                                            || ability.modificatorList[0].type == ModificatorTypeData.ModificatorType.Slowdown)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Same test as NoAttack plus Range &gt; 0. NextArcherIndex uses the stricter Range &gt; 1.
    /// </summary>
    public bool IsArcher
    {
        get
        {
            foreach (AbilityData ability in AbilityList)
            {
                if (ability.Range > 0
                    && (ability.modificatorList[0].type == ModificatorTypeData.ModificatorType.Damage
                        || ability.modificatorList[0].type == ModificatorTypeData.ModificatorType.Poison
                        || ability.modificatorList[0].type == ModificatorTypeData.ModificatorType.Slowdown))
                {
                    return true;
                }
            }
            return false;
        }
    }


    /// <summary>
    /// Like NextAttack, but it filters out NoCast abilities, giving the earliest time a heal or
    /// buff cast can happen.
    /// </summary>
    public float NextHeal
    {
        get
        {
            float next = float.MaxValue;
            for (int i = 0; i < AbilityList.Count; i++)
            {
                if (NextFireList[i] < next && !AbilityList[i].NoCast)
                {
                    next = NextFireList[i];
                }
            }
            return next;
        }
    }

    /// <summary>
    /// First ability in list order that spawns periodically or on death, or null when there is
    /// none.
    /// </summary>
    public AbilityData AbilitySpawn
    {
        get
        {
            foreach (AbilityData ability in AbilityList)
            {
                if (ability.CanSpawn || ability.CanDeathSpawn)
                {
                    return ability;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Earliest entry in NextFireList over all abilities, without the NoFire or NoCast filters.
    /// </summary>
    public float MinFireTime
    {
        get
        {
            float next = float.MaxValue;
            for (int i = 0; i < NextFireList.Count; i++)
            {
                if (NextFireList[i] < next)
                {
                    next = NextFireList[i];
                }
            }
            return next;
        }
    }

    public bool Boost(float time)
    {
        // Attack speed boost counts only when positive, while damage boost counts with either
        // sign.
        return AttackBoostHistory.GetRate(time) > 0 || Math.Abs(DamageBoostHistory.GetRate(time)) > 0;
    }

    public bool SlowBuff(float time)
    {
        return !CooldownSlowHistory.IsStable(time);
    }

    /// <summary>
    /// A slow of 100 or more stops attacks entirely, and GetCooldownBoost returns float.MaxValue in
    /// the same case.
    /// </summary>
    public bool Stun(float time)
    {
        return CooldownSlowHistory.GetRate(time) >= 100;
    }

    public bool TreatBuff(float time)
    {
        return TreatBuffHistory[time] > 0;
    }

    /// <summary>
    /// Returns the first entry in list order whose time is later than the given time by less than
    /// 10 units, or null. Because the list is not sorted, this may not be the nearest entry.
    /// </summary>
    public SpellTime GetNextAnimation(float time)
    {
        for (int i = 0; i < AnimationList.Count; i++)
        {
            if (AnimationList[i].Time > time && AnimationList[i].Time - time < 10)
            {
                return AnimationList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Damage multiplier: a rate of 25 gives (100 + 25) / 100 = 1.25, and a rate of -20 gives 0.8.
    /// It is 1 when the history is stable at that time.
    /// </summary>
    public virtual float GetDamageBoost(float time)
    {
        if (DamageBoostHistory.IsStable(time))
        {
            return 1;
        }
        float boost = DamageBoostHistory.GetRate(time);
        return (100 + boost) / 100;
    }

    /// <summary>
    /// Cooldown length multiplier: boost 50 with no slow gives 100 / 150 ≈ 0.67, and slow 50 with
    /// no boost gives 2. At a slow of 100 or more the cooldown becomes endless.
    /// </summary>
    public virtual float GetCooldownBoost(float time)
    {
        float slow = CooldownSlowHistory.GetRate(time);
        if (slow >= 100)
        {
            return float.MaxValue;
        }
        float boost = AttackBoostHistory.GetRate(time);
        return 100 / (100 + boost - slow);
    }

    /// <summary>
    /// Target of the trace with the latest LastShoot. Earlier traces win ties, and the result is
    /// null when the list is empty.
    /// </summary>
    public UnitModel LastTarget
    {
        get
        {
            UnitModel target = null;
            float lastShoot = float.MinValue;
            foreach (FireTraceModel fireTrace in FireTraceList)
            {
                float shoot = fireTrace.LastShoot;
                if (shoot > lastShoot)
                {
                    lastShoot = shoot;
                    target = fireTrace.LastTarget;
                }
            }
            return target;
        }
    }

    public abstract List<AbilityData> AbilityList { get; }

    /// <summary>
    /// Rebuilds NextFireList with one entry per ability. Death-spawn abilities are parked at
    /// float.MaxValue so timed checks never choose them, and the rest are ready at birth.
    /// </summary>
    public void ClearCooldownAbility(float birthTime)
    {
        NextFireList.Clear();
        for (int i = 0; i < AbilityList.Count; i++)
        {
            NextFireList.Add(AbilityList[i].CanDeathSpawn ? float.MaxValue : birthTime);
        }
    }

    /// <summary>
    /// Raises every ready time that is below minTime up to minTime. Later times are kept, so this
    /// can only delay.
    /// </summary>
    public void HoldAbility(float minTime)
    {
        for (int i = 0; i < NextFireList.Count; i++)
        {
            if (NextFireList[i] < minTime)
            {
                NextFireList[i] = minTime;
            }
        }
    }

    /// <summary>
    /// Postpones an ability by 10 units from the later of its ready time and the level's local
    /// time. For example, ready at 3 with local time 5 gives 15. A negative index returns
    /// float.MaxValue and changes nothing.
    /// </summary>
    public float WaitAbility(int index)
    {
        if (index < 0)
        {
            return float.MaxValue;
        }
        if (NextFireList[index] < LevelModel.localTime)
        {
            NextFireList[index] = LevelModel.localTime;
        }
        NextFireList[index] += 10;
        return NextFireList[index];
    }

    /// <summary>
    /// The cooldown counts from the later of the ready time and the fire time, scaled by
    /// GetCooldownBoost. For example, cooldown 20 at boost 0.5 fired at 100 gives 110. HoldAbility
    /// then keeps every ability, this one included, idle until at least fireTime + 10.
    /// </summary>
    private void RechargeAbility(int index, float fireTime)
    {
        if (index < 0)
        {
            return;
        }
        if (NextFireList[index] < fireTime)
        {
            NextFireList[index] = fireTime;
        }
        NextFireList[index] += AbilityList[index].Cooldown * GetCooldownBoost(fireTime);
        HoldAbility(fireTime + 10);
    }

    /// <summary>
    /// A gunner that cannot attack takes no boost. Damage boosts of either sign are recorded, but
    /// attack speed only when positive, and both share the same finish time. Returns whether any
    /// history changed.
    /// </summary>
    public bool AppendBoost(float time, ModificatorTypeData modificator)
    {
        if (NoAttack)
        {
            return false;
        }
        bool result = false;
        float finish = time + modificator.duration;
        if (modificator.damageBoost != 0)
        {
            DamageBoostHistory.AppendBoost(time, finish, modificator.damageBoost);
            result = true;
        }
        if (modificator.attackSpeedBoost > 0)
        {
            AttackBoostHistory.AppendBoost(time, finish, modificator.attackSpeedBoost);
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Выбираем стрелка с минимальным временем перезарядки
    /// </summary>
    public int NextArcherIndex
    {
        // Among abilities that are ready by the level's local time, can fire and have Range above
        // 1, picks the one with the smallest ready time. The <= lets a later index win a tie.
        // Returns -1 when none qualifies, which MessileAttack and WaitAbility treat as no ability.
        get
        {
            int next = -1;
            float bestTime = LevelModel.localTime;
            for (int i = 0; i < NextFireList.Count; i++)
            {
                if (NextFireList[i] <= bestTime
                    && !AbilityList[i].NoFire
                    && AbilityList[i].Range > 1)
                {
                    next = i;
                    bestTime = NextFireList[next];
                }
            }
            return next;
        }
    }

    /// <summary>
    /// Each ready ability that is not NoCast may affect up to TargetCount targets in total. It
    /// fills towers first (when isTowerAlly is set and the ability boosts), then allies, then units
    /// from TargetEnemyList. Returns true if any ability found a target.
    /// </summary>
    public bool HealAlly(float time, bool isTowerAlly)
    {
        bool result = false;
        for (int i = 0; i < AbilityList.Count; i++)
        {
            if (NextFireList[i] > time)
            {
                continue;
            }
            AbilityData ability = AbilityList[i];
            if (ability.NoCast)
            {
                continue;
            }

            int count = 0;

            //баффим башни
            if (isTowerAlly &&
                ability.CanBoost)
            {
                // Towers come from each cell's state at this time. A tower is skipped if it cannot
                // attack, lacks a matching tag or is outside the radius, and only boosts the tower
                // accepts count toward TargetCount.
                foreach (CellModel cell in LevelModel.cellList)
                {
                    TowerModel tower = cell[time];
                    if (tower == null)
                    {
                        continue;
                    }
                    if (tower.NoAttack)
                    {
                        continue;
                    }
                    if (!ability.CompareTag(tower.TagList))
                    {
                        continue;
                    }
                    // The squared distance goes to InRadius2, which avoids a square root.
                    float tempDistance = (CurrentPosition - cell.position).sqrMagnitude;
                    if (!ability.InRadius2(tempDistance))
                    {
                        continue;
                    }
                    if (tower.AppendBoost(time, ability.modificatorList[0]))
                    {
                        count++;
                        if (count >= ability.TargetCount)
                        {
                            break;
                        }
                    }
                }
            }
            //лечим союзников
            foreach (UnitModel enemy in TargetAllyList)
            {
                // The count carries over from the tower loop, so towers already boosted use up
                // part of TargetCount.
                if (count >= ability.TargetCount) break;
                if (!enemy.IsNowEnabled)
                {
                    continue;
                }
                // Units at full health are skipped unless the ability shields or boosts, since a
                // plain heal would have nothing to restore.
                if (!(ability.CanShield || ability.CanBoost)
                    && enemy.Health >= enemy.HealthHistory.maxValue)
                {
                    continue;
                }
                float tempDistance = (CurrentPosition - enemy.Position).sqrMagnitude;
                if (!ability.InRadius2(tempDistance))
                {
                    continue;
                }
                if (!ability.CompareTag(enemy.TagList))
                {
                    continue;
                }
                if (enemy.AppendHeal(time, ability.modificatorList[0]))
                {
                    count++;
                    if (count >= ability.TargetCount)
                    {
                        break;
                    }
                }
            }
            //баффим врагов
            foreach (UnitModel enemy in TargetEnemyList)
            {
                // Applies the same filters as the ally loop to TargetEnemyList, with the count
                // still shared.
                if (count >= ability.TargetCount) break;
                if (!enemy.IsNowEnabled)
                {
                    continue;
                }
                if (!(ability.CanShield || ability.CanBoost)
                    && enemy.Health >= enemy.HealthHistory.maxValue)
                {
                    continue;
                }
                float tempDistance = (CurrentPosition - enemy.Position).sqrMagnitude;
                if (!ability.InRadius2(tempDistance))
                {
                    continue;
                }
                if (!ability.CompareTag(enemy.TagList))
                {
                    continue;
                }
                if (enemy.AppendHeal(time, ability.modificatorList[0]))
                {
                    count++;
                    if (count >= ability.TargetCount)
                    {
                        break;
                    }
                }
            }
            // A successful cast sets the plain Cooldown, not scaled by GetCooldownBoost, and
            // records a treat buff of at least 10 units and an animation entry. A cast that found
            // no target retries in 10 units.
            if (count > 0)
            {
                NextFireList[i] = time + ability.Cooldown;
                TreatBuffHistory.AppendBuff(time, ability.HealDuration < 10 ? 10 : ability.HealDuration);
                AnimationList.Add(new SpellTime(time, i));
            }
            else
            {
                NextFireList[i] = time + 10;
            }
            if (count > 0)
            {
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Fires ability index at that ability's own ready time, not at the local time. A negative
    /// index returns local time + 20, and a null target only postpones the ability by 10. Returns
    /// the ability's next ready time.
    /// </summary>
    public float MessileAttack(UnitModel target, int index)
    {
        if (index < 0)
        {
            return LevelModel.localTime + 20;
        }
        AbilityData ability = AbilityList[index];
        if (target == null)
        {
            WaitAbility(index);
        }
        else
        {
            float time = NextFireList[index];
            // The value from the trace, named damage, is passed as the first argument of
            // GetPosition, AppendSlowBuff and AppendDamage, in the place where MeleeAttack passes
            // fireTime.
            float damage = GetFireTrace(time, target, index);
            Vector3 look = target.GetPosition(damage);
            AnimationList.Add(new SpellTime(time, index));
            // In procession mode the gunner keeps its facing.
            if (!IsProcessionMode)
            {
                Rotate(time, look - CurrentPosition);
            }
            
            // Area abilities apply their first modificator as a slow buff instead of direct
            // damage.
            if (ability.HasAoe)
            {
                target.AppendSlowBuff(damage, ability.modificatorList[0]);
            }
            else
            {
                target.AppendDamage(damage, ability, Id, GetDamageBoost(time));
            }
            RechargeAbility(index, time);
        }
        return NextFireList[index];
    }

    /// <summary>
    /// Uses whichever non-NoFire ability is ready first. Ready times within 0.001 count as equal,
    /// and then the longer cooldown wins: A at 5.0 with cooldown 1 loses to B at 5.0005 with
    /// cooldown 3. With no usable ability it returns float.MaxValue and does nothing. Otherwise it
    /// returns NextAttack after recharging.
    /// </summary>
    public float MeleeAttack(float fireTime, UnitModel target)
    {
        int minIndex = -1;
        float minTime = float.MaxValue;
        for (int i = 0; i < AbilityList.Count; i++)
        {
            if (AbilityList[i].NoFire)
            {
                continue;
            }
            float time = NextFireList[i];
            if (minIndex >= 0 && Mathf.Abs(time - minTime) <= 0.001f && AbilityList[i].Cooldown > AbilityList[minIndex].Cooldown)
            {
                minTime = time;
                minIndex = i;
            }
            else if (time < minTime)
            {
                minTime = time;
                minIndex = i;
            }
        }
        if (minIndex < 0)
        {
            return minTime;
        }
        // An attack cannot happen before the chosen ability is ready, so the fire time is pushed
        // forward to that point.
        if (minTime > fireTime)
        {
            fireTime = minTime;
        }
        AbilityData ability = AbilityList[minIndex];
        // Both branches record a fire trace, but only the non-area branch deals direct damage
        // here.
        if (ability.HasAoe)
        {
            GetFireTrace(fireTime, target, minIndex);
        }
        else
        {
            GetFireTrace(fireTime, target, minIndex);
            target.AppendDamage(fireTime, ability, Id, GetDamageBoost(fireTime));
        }
        // Heal modificators on the ability heal the attacker itself when it is a UnitModel.
        foreach (ModificatorTypeData subAbility in ability.modificatorList)
        {
            if (subAbility.type == ModificatorTypeData.ModificatorType.Heal)
            {
                UnitModel unit = this as UnitModel;
                if (unit != null)
                {
                    unit.AppendHeal(fireTime, subAbility);
                }
            }
        }
        RechargeAbility(minIndex, fireTime);
        AnimationList.Add(new SpellTime(fireTime, minIndex));
        return NextAttack;
    }

    /// <summary>
    /// The moment an ability was used and its index in AbilityList. The replay stores these.
    /// </summary>
    public class SpellTime
    {
        public readonly float Time;
        public readonly int Index;

        public SpellTime(float localTime, int abilityIndex)
        {
            Time = localTime;
            Index = abilityIndex;
        }
    }
    /// <summary>
    /// Finds a trace for this ability whose last hit is strictly before fireTime, or else creates
    /// one and registers it in LevelModel.fireTraceDic by id. Dictionary.Add throws on a duplicate
    /// id, which the assert reports first. Returns what the trace's Fire returns.
    /// </summary>
    private float GetFireTrace(float fireTime, UnitModel target, int index)
    {
        FireTraceModel fireTrace = null;
        foreach (FireTraceModel trace in FireTraceList)
        {
            if (trace.abilityIndex == index && trace.LastHit < fireTime)
            {
                fireTrace = trace;
                break;
            }
        }
        if (fireTrace == null)
        {
            fireTrace = new FireTraceModel(this, index);
            FireTraceList.Add(fireTrace);
            Debug.AssertFormat(!LevelModel.fireTraceDic.ContainsKey(fireTrace.id), "add exist firetrace (double!): fire {0} gunner {1} index {2}", fireTrace.id, FireTraceList.Count, index);
            LevelModel.fireTraceDic.Add(fireTrace.id, fireTrace);
        }
        return fireTrace.Fire(LevelModel, fireTime, target);
    }

    /// <summary>
    /// Trace whose shoot time for the given time is closest to it. The first trace wins ties, and
    /// the result is null when there are no traces.
    /// </summary>
    public FireTraceModel GetFireTrace(float time)
    {
        FireTraceModel result = null;
        float bestTime = float.MaxValue;
        foreach (FireTraceModel fireTrace in FireTraceList)
        {
            float fireTime = fireTrace.GetShootTime(time);
            if (Mathf.Abs(fireTime - time) < Mathf.Abs(bestTime - time))
            {
                bestTime = fireTime;
                result = fireTrace;
            }
        }
        return result;
    }

    /// <summary>
    /// Builds turn impulses that end at time and run at SpeedAngle degrees per unit, ignoring turns
    /// under MinAngle. A time of float.MaxValue, as from a parked ability, is ignored.
    /// </summary>
    public void Rotate(float time, Vector3 look)
    {
        if (time >= float.MaxValue)
        {
            return;
        }
        float toAngle = Utils2d.CalculateAngleByDirection(look);
        float fromAngle = AngleHistory[time];
        float rate = toAngle - fromAngle;
        if (Mathf.Abs(rate) < MinAngle)
        {
            return;
        }
        // A turn of up to 180 degrees goes directly: 10 to 70 degrees adds +60 over the 2 units
        // before time.
        if (Mathf.Abs(rate) <= 180)
        {
            AngleHistory.AppendImpulse(time - Mathf.Abs(rate / SpeedAngle), time, rate);
        }
        else if (fromAngle > toAngle)
        {
            // Here the short way crosses 360 going up. For example, 350 to 20 gives +10 from
            // startFull to middle (1/3 unit), a -360 jump at middle, then +20 over the last 2/3
            // unit. Segments shorter than 0.1 units are dropped.
            float middle = time - Mathf.Abs(toAngle / SpeedAngle);
            float startFull = middle - Mathf.Abs((AngleHistory.maxValue - fromAngle) / SpeedAngle);
            if (fromAngle < AngleHistory.maxValue && startFull + 0.1f < middle)
            {
                AngleHistory.AppendImpulse(startFull, middle, AngleHistory.maxValue - fromAngle);
            }
            AngleHistory.AppendShortImpulse(middle, -AngleHistory.maxValue);
            if (toAngle > 0 && middle + 0.1f < time)
            {
                AngleHistory.AppendImpulse(middle, time, toAngle);
            }
        }
        else
        {
            // Here the short way crosses 0 going down. For example, 20 to 350 gives -20 over 2/3
            // unit, a +360 jump at middle, then -10 over the last 1/3 unit.
            float middle = time - Mathf.Abs((AngleHistory.maxValue - toAngle) / SpeedAngle);
            float startFull = middle - Mathf.Abs(fromAngle / SpeedAngle);
            if (fromAngle > 0 && startFull + 0.1f < middle)
            {
                AngleHistory.AppendImpulse(startFull, middle, -fromAngle);
            }
            AngleHistory.AppendShortImpulse(middle, AngleHistory.maxValue);
            if (toAngle < AngleHistory.maxValue && middle + 0.1f < time)
            {
                AngleHistory.AppendImpulse(middle, time, toAngle - AngleHistory.maxValue);
            }
        }
    }
    /// <summary>
    /// Makes every ability ready at the wave start, except that an ability whose trace last shot
    /// within its plain cooldown stays busy until LastShoot + Cooldown.
    /// </summary>
    public void StartNextWave(float time)
    {
        for (int i = 0; i < NextFireList.Count; i++)
        {
            NextFireList[i] = time;
        }
        foreach (FireTraceModel fire in FireTraceList)
        {
            float real = fire.LastShoot + AbilityList[fire.abilityIndex].Cooldown;
            if (NextFireList[fire.abilityIndex] < real)
            {
                NextFireList[fire.abilityIndex] = real;
            }
        }
    }

    /// <summary>
    /// When true, MessileAttack does not rotate the gunner.
    /// </summary>
    public virtual bool IsProcessionMode { get { return false; } }

    /// <summary>
    /// Writes the histories and the animation list into the given replay and returns it.
    /// NextFireList and the fire traces are not part of this record.
    /// </summary>
    public GunnerModelReplay SerializeGunner(GunnerModelReplay replay)
    {
        replay.id = Id;
        replay.damageBoostHistory = DamageBoostHistory.Serialize();
        replay.attackBoostHistory = AttackBoostHistory.Serialize();
        replay.cooldownSlowHistory = CooldownSlowHistory.Serialize();
        replay.treatBuffHistory = TreatBuffHistory.Serialize();
        replay.angleHistory = AngleHistory.Serialize();
        replay.attackTimeList = AnimationList.ToArray();
        return replay;
    }

    public abstract Vector3 CurrentPosition { get; }
    public abstract Vector3 GetPosition(float time);

    public abstract List<TagTypeData> TagList { get; }
    public abstract IEnumerable<UnitModel> TargetEnemyList { get; }
    public abstract IEnumerable<UnitModel> TargetAllyList { get; }
}
