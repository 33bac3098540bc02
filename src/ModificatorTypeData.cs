/*
 * Turns the server's modifier library into ModificatorTypeData records. The constructor maps the
 * type string to ModificatorType, copies the stats, precomputes squared range and radii, and
 * asserts the requirements of each type. Load then links each record to its successor, the record
 * whose prev equals its id, and fills value and delta from the first stat that changes between
 * neighbouring levels. It also collects each multi-level chain into ModificatorGenDic under its
 * first id, with 1-based levels. TagTypeData.TagTypeDic must be loaded first, because target tags
 * are looked up there.
 */
using System;
using System.Collections.Generic;
using GameServer;
using UnityEngine;

public class ModificatorTypeData {
    /// <summary>
    /// All modifiers by id; Load clears it before refilling.
    /// </summary>
    public static readonly Dictionary<int, ModificatorTypeData> ModificatorTypeDic = new Dictionary<int, ModificatorTypeData>();
    /// <summary>
    /// Keyed by the id of a chain's first level, with each list holding that chain in level order.
    /// Single-level modifiers are not entered.
    /// </summary>
    public static readonly Dictionary<int, List<ModificatorTypeData>> ModificatorGenDic = new Dictionary<int, List<ModificatorTypeData>>();

    public enum ModificatorType {
        Damage,
        Slowdown,
        Poison,
        Heal,
        Shield,
        Boost,
        Spawn,
        DeathSpawn,
        BaseHeal,
        Drop
    }

    public readonly int id;
    public readonly string title;
    public string description;
    public string iconName;
    public readonly ModificatorType type;
    public readonly int range;
    public readonly int range2;
    public readonly int bulletSpeed;
    public readonly int targetCount;
    public readonly int radiusMin;
    public readonly int radiusMin2;
    public readonly int radiusMax;
    public readonly int radiusMax2;
    public readonly int duration;
    public int cooldown;
    public readonly int animationDelay;
    public readonly int animationDuration;
    public readonly int damage;
    public readonly int slowPercent;
    public readonly int healPercent;
    public readonly int healValue;
    public readonly int damageBoost;
    public readonly int attackSpeedBoost;
    public readonly int spawnId;
    public readonly int shieldAbsorb;
    public readonly List<TagTypeData> tagList = new List<TagTypeData>();
    /// <summary>
    /// Id of the previous level in the chain; 0 marks a first level.
    /// </summary>
    public int prev;
    public ModificatorTypeData next;
    public int cost;
    public int level;
    public int firstTypeId;
    public readonly ResourceData Drop;
    public string abilityuptxt;
    /// <summary>
    /// value and delta describe the first stat, in GetValue's fixed order, that differs between
    /// this level and its neighbour.
    /// </summary>
    public int value;
    public int delta;
    public bool isBaseAttack;
    public ModificatorTypeData(GameServer.ModificatorLibItem libItem, GameServer.ModificatorIconLibItem[] iconLibItem) {
        id = libItem.id;
        title = libItem.title;
        description = libItem.description;
        // SetSprite reads id, so this call must follow the assignment above.
        SetSprite(iconLibItem);
        if (libItem.typeName == "damage") {
            type = ModificatorType.Damage;
        }
        else if (libItem.typeName == "slowdown") {
            type = ModificatorType.Slowdown;
        }
        else if (libItem.typeName == "poison") {
            type = ModificatorType.Poison;
        }
        else if (libItem.typeName == "heal") {
            type = ModificatorType.Heal;
        }
        else if (libItem.typeName == "shield") {
            type = ModificatorType.Shield;
        }
        else if (libItem.typeName == "boost") {
            type = ModificatorType.Boost;
        }
        else if (libItem.typeName == "spawn") {
            type = ModificatorType.Spawn;
        }
        else if (libItem.typeName == "deathSpawn") {
            type = ModificatorType.DeathSpawn;
        }
        else if (libItem.typeName == "baseHeal") {
            type = ModificatorType.BaseHeal;
        }
        else if (libItem.typeName == "drop") {
            type = ModificatorType.Drop;
        }
        else {
            // An unknown type string is logged and type keeps its default, Damage, so the Damage
            // checks below run on it.
            Debug.LogErrorFormat("modificator id {0}: unknow type {1}", id, libItem.typeName);
        }

        targetCount = libItem.targetCount;
        Debug.AssertFormat(targetCount > 0, "Modificator {0} targetCount {1} <= 0", id, targetCount);
        foreach (var tag in libItem.target) {
            // TagTypeDic is indexed directly, so an unknown tag throws KeyNotFoundException.
            tagList.Add(TagTypeData.TagTypeDic[tag]);
        }
        Debug.AssertFormat(libItem.target.Length > 0, "modificator.target {0} has {1} tags", id, libItem.target.Length);
        range = libItem.range;
        // These are squared copies of range and radii; for example, range 100 gives range2 10000.
        range2 = range * range;
        bulletSpeed = libItem.bulletSpeed;
        radiusMin = libItem.radiusMin;
        radiusMin2 = libItem.radiusMin * libItem.radiusMin;
        radiusMax = libItem.radiusMax;
        radiusMax2 = libItem.radiusMax * libItem.radiusMax;
        Debug.AssertFormat(radiusMax >= radiusMin, "Modificator {0} min {1} > max {2}", id, radiusMin, radiusMax);
        // A radiusMax of 0 means no area. Otherwise the ring must be wider than 50: min 20 with
        // max 70 fails, and max 71 passes.
        Debug.AssertFormat(radiusMax == 0 || radiusMax - radiusMin > 50, "Modificator {0} min {1} +50 > max {2}", id, radiusMin, radiusMax);
        cooldown = libItem.cooldown;
        animationDelay = libItem.animationDelay;
        animationDuration = libItem.animationDuration;
        damage = libItem.damage;
        duration = libItem.duration;
        slowPercent = libItem.slowdown;
        healPercent = libItem.healPercent;
        healValue = libItem.heal;
        damageBoost = libItem.damageBoost;
        attackSpeedBoost = libItem.attackBoost;
        shieldAbsorb = libItem.absorb;
        prev = libItem.prev;
        cost = libItem.cost;
        abilityuptxt = libItem.abilityuptxt;
        isBaseAttack = libItem.baseatack;
        Drop = new ResourceData(libItem.drop, this.title);
        // If both soldierId and enemyId are positive, enemyId wins because it is assigned last.
        if (libItem.soldierId > 0) {
            spawnId = libItem.soldierId;
        }
        if (libItem.enemyId > 0) {
            spawnId = libItem.enemyId;
        }
        switch (type) {
            case ModificatorType.Damage:
                Debug.AssertFormat(bulletSpeed >= 10, "Modificator {0} bulletSpeed {1} < 10", id, bulletSpeed);
                Debug.AssertFormat(damage > 0, "Modificator {0} damage {1} <= 0", id, damage);
                break;
            case ModificatorType.Slowdown:
                Debug.AssertFormat(bulletSpeed >= 10, "Modificator {0} bulletSpeed {1} < 10", id, bulletSpeed);
                Debug.AssertFormat(slowPercent > 0, "Modificator {0} slow {1} <= 0", id, slowPercent);
                Debug.AssertFormat(duration > 0, "Modificator {0} duration {1} <= 0", id, duration);
                break;
            case ModificatorType.Poison:
                Debug.AssertFormat(bulletSpeed >= 10, "Modificator {0} bulletSpeed {1} < 10", id, bulletSpeed);
                Debug.AssertFormat(duration > 0, "Modificator {0} poison duration {1} <= 0", id, duration);
                break;
            case ModificatorType.Heal:
                Debug.AssertFormat(radiusMax >= 128, "Modificator {0} heal radius max {1} < 128", id, radiusMax);
                break;
            case ModificatorType.Shield:
                Debug.AssertFormat(radiusMax >= 128, "Modificator {0} shield radius max {1} < 128", id, radiusMax);
                break;
            case ModificatorType.Boost:
                Debug.AssertFormat(duration > 0, "Modificator {0} boost duration {1} <= 0", id, duration);
                break;
            case ModificatorType.Spawn:
                Debug.AssertFormat(spawnId > 0, "Modificator {0} spawn spawnId{1} == 0", id, spawnId);
                Debug.AssertFormat(range >= 33, "Modificator {0} spawn range {1} < 33", id, range);
                break;
            case ModificatorType.DeathSpawn:
                Debug.AssertFormat(spawnId > 0, "Modificator {0} deathspawn spawnId{1} == 0", id, spawnId);
                Debug.AssertFormat(range >= 33, "Modificator {0} deathspawn range {1} < 33", id, range);
                break;
            case ModificatorType.BaseHeal:
            case ModificatorType.Drop:
                break;
            default:
                // Every enum member has a case, so this is reached only by a value outside the
                // enum.
                throw new ArgumentOutOfRangeException();
        }
    }

    public bool HasAoe {
        get { return this.radiusMax > 0; }
    }

    /// <summary>
    /// Requires the Poison type plus a duration and damage of at least 1. HasSlow applies the same
    /// pattern to Slowdown with slowPercent.
    /// </summary>
    public bool HasPoison {
        get {
            if (this.type != ModificatorType.Poison) return false;
            if (this.duration < 1) return false;
            if (this.damage < 1) return false;
            return true;
        }
    }

    public bool HasSlow {
        get {
            if (this.type != ModificatorType.Slowdown) return false;
            if (this.duration < 1) return false;
            if (this.slowPercent < 1) return false;
            return true;
        }
    }
    
    /// <summary>
    /// The first icon group whose list contains this id supplies iconName; with no match, iconName
    /// stays null.
    /// </summary>
    public void SetSprite(ModificatorIconLibItem[] iconLibItem) {
        foreach (var iconItem in iconLibItem) {
            foreach (int item in iconItem.list) {
                if(id == item) {
                    iconName = iconItem.title;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Checks the stats in the order targetCount, cooldown, damage, slowPercent, healPercent,
    /// shieldAbsorb, damageBoost. It returns this level's own value of the first one that differs
    /// from the next level, or from the previous level when this is the last. With damage 10 here,
    /// 15 next and the earlier stats equal, it returns 10. It returns 0 if nothing differs, and the
    /// prev lookup throws unless prev is a key in ModificatorTypeDic.
    /// </summary>
    int GetValue() {
        if (next == null) {
            var prevItem = ModificatorTypeDic[prev];
            if (targetCount != prevItem.targetCount) return targetCount;
            if (cooldown != prevItem.cooldown) return cooldown;
            if (damage != prevItem.damage) return damage;
            if (slowPercent != prevItem.slowPercent) return slowPercent;
            if (healPercent != prevItem.healPercent) return healPercent;
            if (shieldAbsorb != prevItem.shieldAbsorb) return shieldAbsorb;
            if (damageBoost != prevItem.damageBoost) return damageBoost;
        }
        else {
            if (targetCount != next.targetCount) return targetCount;
            if (cooldown != next.cooldown) return cooldown;
            if (damage != next.damage) return damage;
            if (slowPercent != next.slowPercent) return slowPercent;
            if (healPercent != next.healPercent) return healPercent;
            if (shieldAbsorb != next.shieldAbsorb) return shieldAbsorb;
            if (damageBoost != next.damageBoost) return damageBoost;
        }
        return 0;
    }
    
    /// <summary>
    /// Next level's value minus this one's, for the same first differing stat that GetValue picks.
    /// Damage 10 to 15 gives 5, cooldown 30 to 25 gives -5, and a last level gives 0.
    /// </summary>
    int GetDelta() {
        if (next == null) return 0;
        if (targetCount != next.targetCount) return next.targetCount - targetCount;
        if (cooldown != next.cooldown) return next.cooldown - cooldown;
        if (damage != next.damage) return next.damage - damage;
        if (slowPercent != next.slowPercent) return next.slowPercent - slowPercent;
        if (healPercent != next.healPercent) return next.healPercent - healPercent;
        if (shieldAbsorb != next.shieldAbsorb) return next.shieldAbsorb - shieldAbsorb;
        if (damageBoost != next.damageBoost) return next.damageBoost - damageBoost;
        return 0;
    }

    public static void Load(GameServer.JSONContainer lib) {
        ModificatorTypeDic.Clear();
        foreach (var libItem in lib.response.modificator) {
            ModificatorTypeDic.Add(libItem.id, new ModificatorTypeData(libItem, lib.response.modificatorIcon));
        }
        // Quadratic search for each record's successor. The break keeps only the first match, so
        // if several records share a prev, which one becomes next depends on dictionary
        // enumeration order.
        foreach (var item in ModificatorTypeDic.Values) 
            foreach (var item2 in ModificatorTypeDic.Values)
                if (item2.prev == item.id) {
                    item.next = item2;
                    // Also evaluates the next level's own value. For a next that itself has a
                    // successor this is done again when it is visited, so it matters only for the
                    // last level of a chain.
                    item.value = item.GetValue();
                    item.next.value = item.next.GetValue();
                    item.delta = item.GetDelta();
                    break;
                }
        
        // A chain starts at a record with no predecessor (prev 0) that has a successor. Lone
        // records get no level or firstTypeId, so both stay 0.
        foreach (var item in ModificatorTypeDic.Values) {
            if (item.next != null && item.prev == 0)
                ModificatorGenDic.Add(item.id, new List<ModificatorTypeData>() { item });
        }

        // Walks each chain from its start. Ids 10, 11 and 12 get levels 1, 2 and 3, all with
        // firstTypeId 10, and the list becomes [10, 11, 12].
        foreach (var item in ModificatorGenDic) {
            var level = 1;
            item.Value[0].level = level;
            item.Value[0].firstTypeId = item.Key;
            var next = item.Value[0].next;
            if (next == null) continue;
            while (true) {
                level++;
                next.level = level;
                next.firstTypeId = item.Key;
                item.Value.Add(next);
                if (next.next == null)
                    break;
                next = next.next;
            }
        }
    }
    
    /// <summary>
    /// True if the two lists share any tag compared with ==; false if either list is empty.
    /// </summary>
    public bool CompareTag(List<TagTypeData> tag) {
        for (var i = 0; i < tag.Count; i++)
        for (var j = 0; j < tagList.Count; j++)
        if (tag[i] == tagList[j]) return true;
        return false;
    }

    public override string ToString() {
        // Formats the record as id, title and level separated by colons.
        return string.Format("{0}:{1}:{2}", id, title, level);
    }
}
