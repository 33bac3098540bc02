/*
 * Holds achievement definitions loaded from the server library in a static dictionary keyed by id.
 * Each entry carries its target value, its group, its level within that group and a reward built
 * as ResourceData. Load must run before any lookup, because Next and GetAchievementIDByGroup both
 * scan the dictionary that Load fills. Achievements that share a group form a chain ordered by
 * level, and Next moves one step along that chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class AchievementData
{
    /// <summary>
    /// Group ids are compared with the group field read from the library, as
    /// GetAchievementIDByGroup does, so they must match the server data.
    /// </summary>
    public const int SKIP_WAVE_GROUP_ID = 3;
    public const int COMPLETE_TIMER_GROUP_ID = 12;
    public const int UPGRADE_TOWER_SECOND_GRADE_ID = 13;
    public const int UPGRADE_TOWER_THIRD_GRADE_ID = 14;
    public const int UPGRADE_ALL_TOWER_THIRD_GRADE_ID = 15;
    public const int UPGRADE_ABILITY_SECOND_GRADE_ID = 16;
    public const int UPGRADE_ABILITY_THIRD_GRADE_ID = 17;
    public const int UPGRADE_ABILITY_FOURTH_GRADE_ID = 18;
    public const int USE_PRAYER_GROUP_ID = 7;
    public const int OPEN_CHEST_GROUP_ID = 23;
    public const int TREAT_SOLDIER_GROUP_ID = 10;
    public const int CALL_SOLDIER_GROUP_ID = 13;
    public const int USE_HOLY_LIQUOR_GROUP_ID = 14;
    public const int BUILD_TOWER_GROUP_ID = 4;
    public const int SELL_TOWER_GROUP_ID = 24;
    public const int KILL_ENEMY_GROUP_ID = 2;
    public const int KILL_FLYING_ENEMY_GROUP_ID = 25;
    public const int KILL_BY_SALT_CATAPULT_GROUP_ID = 15;
    public const int KILL_BY_HOLY_POST_GROUP_ID = 16;
    public const int KILL_BY_ORGAN_GROUP_ID = 17;
    public const int KILL_BY_HOLY_PUMP_GROUP_ID = 18;
    public const int KILL_BY_BALLISTA_GROUP_ID = 19;
    public const int KILL_BY_HAMMER_GROUP_ID = 20;
    public const int KILL_BY_LANTERN_GROUP_ID = 21;
    public const int KILL_BY_BURP_GROUP_ID = 22;
    public const int KILL_BY_HOLY_BOOM_GROUP_ID = 36;
    public const int COMPLETE_CHAPTER_1_GROUP_ID = 26;
    public const int COMPLETE_CHAPTER_2_GROUP_ID = 27;
    public const int COMPLETE_CHAPTER_3_GROUP_ID = 28;
    public const int COMPLETE_CHAPTER_4_GROUP_ID = 29;
    public const int COMPLETE_CHAPTER_5_GROUP_ID = 30;
    public const int COLLECT_SILVER_GROUP_ID = 33;
    public const int COLLECT_RUBY_GROUP_ID = 34;
    public const int COLLECT_GOLD_GROUP_ID = 35;

    /// <summary>
    /// Shared registry filled by Load and keyed by achievement id; a repeated id in the library
    /// makes Dictionary.Add throw.
    /// </summary>
    public static readonly Dictionary<int, AchievementData> itemDic = new Dictionary<int, AchievementData>();

    public int id; //Индификатор достижения
    public string title; //Название достижения
    public string description; //Описание достижения
    public int value; //Цель достижения
    public int group; //Группа достижения
    public int level; //Уровень достижения
    public ResourceData drop; //Награда за достижение

    public AchievementData(GameServer.AchievementLibItem libItem)
	{
        id = libItem.id;
        title = libItem.title;
        description = libItem.description;
        value = libItem.value;
        group = libItem.group;
        level = libItem.level;
        // The debug string tags drop parsing messages with this achievement's id.
        drop = new ResourceData(libItem.drop, String.Format("AchievementData {0}", id));
    }

    /// <summary>
    /// Finds the entry in the same group whose level is exactly one higher, e.g. group 2 level 3
    /// yields the group 2 level 4 entry. It returns null at the last level or when the next level
    /// number is absent, and it scans every entry on each call.
    /// </summary>
    public AchievementData Next {
        get {
            var levels = itemDic.Values.Where(f => f.group == group).ToList();
            return levels.FirstOrDefault(f => f.level == level + 1);
        }
    }

    public static void Load(GameServer.JSONContainer lib) {
        // Clearing first lets a reload replace the old data instead of colliding with existing
        // keys.
        itemDic.Clear();

        foreach (var item in lib.response.achievement) {
            itemDic.Add(item.id, new AchievementData(item));
        }
    }

    /// <summary>
    /// Returns the ids of every loaded achievement in the group, in dictionary enumeration order,
    /// or an empty list for an unknown group.
    /// </summary>
    public static List<int> GetAchievementIDByGroup(int groupId) {
        return itemDic.Values.Where(item => item.group == groupId).Select(item => item.id).ToList();
    }
}
