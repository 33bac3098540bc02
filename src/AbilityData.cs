/*
 * Holds one ability's index, title, description and modificator list, and answers gameplay
 * questions about it. Every stat property and capability check reads only the first modificator,
 * so the list must hold at least one entry before any of them is used. The library constructor
 * asserts that there are modificators and logs any id missing from
 * ModificatorTypeData.ModificatorTypeDic, while the replay constructor indexes that dictionary
 * directly. Range and area checks compare squared distances, and GetTargetInArea filters a level's
 * enemies by enabled state, tags and the ring between the first modificator's minimum and maximum
 * radius.
 */
using System.Collections.Generic;
using GameServer;
using UnityEngine;

public class AbilityData
{

    public readonly int index;
    public readonly string title;
    public readonly string description;
    /// <summary>
    /// Capacity 2 is only the starting size; any number of modificators may be added, but only
    /// index 0 feeds the properties below.
    /// </summary>
    public readonly List<ModificatorTypeData> modificatorList = new List<ModificatorTypeData>(2);


    /// <summary>
    /// Ids not found in the dictionary are logged and skipped, so the list can end up shorter than
    /// libItem.modificatorList, or even empty.
    /// </summary>
    public AbilityData(int num, AbilityLibItem libItem)
    {
        index = num;
        title = libItem.title;
        description = libItem.description;
        // This only asserts; construction goes on even when the library item has no modificators.
        Debug.AssertFormat(libItem.modificatorList.Length > 0, "Ability N {0} has {1} modificators", num, libItem.modificatorList.Length);

        foreach (var id in libItem.modificatorList)
        {
            ModificatorTypeData modificator;
            if (ModificatorTypeData.ModificatorTypeDic.TryGetValue(id, out modificator))
            {
                modificatorList.Add(modificator);
            }
            else
            {
                Debug.LogErrorFormat("Ability N {0} can't find modificator {1}", num, id);
            }
        }
    }

    /// <summary>
    /// Wraps a single modificator; title and description stay null.
    /// </summary>
    public AbilityData(int num, ModificatorTypeData modificator)
    {
        index = num;
        modificatorList.Add(modificator);
    }

    /// <summary>
    /// Rebuilds data from replay fields; the dictionary indexer throws KeyNotFoundException for an
    /// unknown id instead of skipping it.
    /// </summary>
    public AbilityData(int index, string title, string description, int[] modificatorList)
    {
        this.index = index;
        this.title = title;
        this.description = description;

        foreach (var modId in modificatorList)
        {
            this.modificatorList.Add(ModificatorTypeData.ModificatorTypeDic[modId]);
        }
    }

    public int Range { get { return modificatorList[0].range; } }
    /// <summary>
    /// The stored bullet speed is scaled by 0.1, e.g. a stored 25 gives 2.5.
    /// </summary>
    public float BulletSpeed { get { return modificatorList[0].bulletSpeed * 0.1f; } }
    public int TargetCount { get { return modificatorList[0].targetCount; } }
    public int Radius { get { return modificatorList[0].radiusMax; } }


    public int Damage { get { return modificatorList[0].damage; } }
    public int SlowPercent { get { return modificatorList[0].slowPercent; } }

    public int HealPercent { get { return modificatorList[0].healPercent; } }
    public int HealValue { get { return modificatorList[0].healValue; } }
    public int HealDuration { get { return modificatorList[0].duration; } }

    /// <summary>
    /// SpawnCount and DeathSpawnCount both reuse targetCount, and HealDuration and DirationSpawn
    /// both reuse duration, so each pair always returns the same value.
    /// </summary>
    public int SpawnCount { get { return modificatorList[0].targetCount; } }
    public int Cooldown { get { return modificatorList[0].cooldown; } }

    public int DeathSpawnCount { get { return modificatorList[0].targetCount; } }
    public int DirationSpawn { get { return modificatorList[0].duration; } }

    public int SpawnId { get { return modificatorList[0].spawnId; } }
    /// <summary>
    /// Returns the same cooldown value as Cooldown, only as a float.
    /// </summary>
    public float SpawnInterval { get { return modificatorList[0].cooldown; } }

    public bool IsBaseAttack { get { return modificatorList[0].isBaseAttack; } }

    /// <summary>
    /// True when the first modificator has no positive damage and neither HasSlow nor HasPoison
    /// holds.
    /// </summary>
    public bool NoFire
    {
        get
        {
            if (Damage > 0)
                return false;
            if (HasSlow)
                return false;
            if (HasPoison)
                return false;

            return true;
        }
    }

    public bool IsDrop { get { return modificatorList[0].type == ModificatorTypeData.ModificatorType.Drop; } }

    /// <summary>
    /// True when none of CanHeal, CanShield or CanBoost holds.
    /// </summary>
    public bool NoCast
    {
        get
        {
            if (CanHeal)
                return false;
            if (CanShield)
                return false;
            if (CanBoost)
                return false;

            return true;
        }
    }

    public bool CanHeal
    {
        get
        {
            // A Heal modificator qualifies if either healPercent or healValue is positive, e.g.
            // healPercent 0 with healValue 5 gives true.
            if (modificatorList[0].type != ModificatorTypeData.ModificatorType.Heal)
                return false;

            if (modificatorList[0].healPercent > 0)
                return true;
            if (modificatorList[0].healValue > 0)
                return true;

            return false;
        }

    }
    public bool CanShield
    {
        get
        {
            if (modificatorList[0].type != ModificatorTypeData.ModificatorType.Shield)
                return false;
            // A shield needs a duration of at least 1 and a positive shieldAbsorb.
            if (modificatorList[0].duration < 1)
                return false;
            if (modificatorList[0].shieldAbsorb > 0)
                return true;
            return false;
        }
    }


    public bool CanBaseHeal
    {
        get
        {
            // Same rule as CanHeal, applied to the BaseHeal type.
            if (modificatorList[0].type != ModificatorTypeData.ModificatorType.BaseHeal)
                return false;

            if (modificatorList[0].healPercent > 0)
                return true;
            if (modificatorList[0].healValue > 0)
                return true;

            return false;
        }

    }

    /// <summary>
    /// Decided by radiusMax alone, whatever the modificator type.
    /// </summary>
    public bool HasAoe { get { return modificatorList[0].radiusMax > 0; } }


    public bool HasPoison
    {
        get
        {
            // Poison needs a duration and damage of at least 1 each.
            if (modificatorList[0].type != ModificatorTypeData.ModificatorType.Poison)
                return false;
            if (modificatorList[0].duration < 1)
                return false;
            if (modificatorList[0].damage < 1)
                return false;
            return true;
        }
    }

    public bool HasSlow
    {
        get
        {
            // Slowdown needs a duration and slowPercent of at least 1 each.
            if (modificatorList[0].type != ModificatorTypeData.ModificatorType.Slowdown)
                return false;
            if (modificatorList[0].duration < 1)
                return false;
            if (modificatorList[0].slowPercent < 1)
                return false;
            return true;
        }
    }

    public bool CanSpawn
    {
        get
        {
            if (modificatorList[0].type != ModificatorTypeData.ModificatorType.Spawn)
                return false;
            if (modificatorList[0].targetCount <= 0)
                return false;
            // A cooldown below 1 disables periodic spawning even when targetCount and spawnId are
            // valid.
            if (modificatorList[0].cooldown < 1f)
                return false;
            if (modificatorList[0].spawnId <= 0)
                return false;
            return true;
        }
    }

    public bool CanDeathSpawn
    {
        get
        {
            // Unlike CanSpawn, a death spawn needs no cooldown.
            if (modificatorList[0].type != ModificatorTypeData.ModificatorType.DeathSpawn)
                return false;
            if (modificatorList[0].targetCount <= 0)
                return false;
            if (modificatorList[0].spawnId <= 0)
                return false;
            return true;
        }
    }

    public bool CanBoost
    {
        get
        {
            if (modificatorList[0].type != ModificatorTypeData.ModificatorType.Boost)
                return false;
            if (modificatorList[0].duration <= 0)
                return false;
            // Passes if damageBoost is nonzero, negative included, or attackSpeedBoost is
            // positive; e.g. damageBoost -5 with attackSpeedBoost 0 passes here.
            if (modificatorList[0].damageBoost == 0 && modificatorList[0].attackSpeedBoost <= 0)
                return false;
            return true;
        }
    }

    public bool CanBoostAlly
    {
        get
        {
            if (!CanBoost)
                return false;

            // Rejects boosts with a negative damageBoost, so the -5 example above counts as a
            // boost but not as an ally boost.
            if (modificatorList[0].damageBoost < 0)
                return false;

            return true;
        }
    }



    public override string ToString()
    {
        return string.Format("{0}: {1}", index, title);
    }

    public bool CompareTag(List<TagTypeData> tagList)
    {
        return modificatorList[0].CompareTag(tagList);
    }

    /// <summary>
    /// Uses the precomputed range2 unless addRange is positive, in which case it squares range plus
    /// addRange; e.g. range 3 with addRange 2 gives 25. A non-positive range2 always means out of
    /// range, even with a positive addRange. The comparison is strict, so a target exactly on the
    /// edge is out.
    /// </summary>
    public bool InRange(Vector3 pos, UnitModel target, int addRange = 0)
    {
        var range2 = modificatorList[0].range2;
        if (range2 <= 0)
            return false;

        if (addRange > 0)
        {
            range2 = (modificatorList[0].range + addRange) * (modificatorList[0].range + addRange);
        }

        var dist2 = (pos - target.Position).sqrMagnitude;
        return dist2 < range2;
    }


    public bool InRadius2(float dist2)
    {
        // Inclusive at both ends; with radiusMin2 of 0 a target at the exact centre counts.
        return modificatorList[0].radiusMin2 <= dist2 && dist2 <= modificatorList[0].radiusMax2;
    }

    /// <summary>
    /// Lazily yields enemies that are enabled at time, match the tags, and whose position at that
    /// same time falls inside the radius ring around pos. The order follows enemyDic.Values.
    /// </summary>
    public IEnumerable<EnemyModel> GetTargetInArea(LevelModel level, float time, Vector3 pos)
    {
        var cnt = 0;
        foreach (var enemy in level.enemyDic.Values)
        {
            if (!enemy.IsEnabled(time))
                continue;

            if (!CompareTag(enemy.TagList))
                continue;

            var dist2 = (pos - enemy.GetPosition(time)).sqrMagnitude;
            if (!InRadius2(dist2))
                continue;

            yield return enemy;
            cnt++;
        }
    }
}
