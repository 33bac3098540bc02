/*
 * Holds player-targeting rules from the server library in the static itemDic, keyed by rule id.
 * Load clears the dictionary and then builds one instance per library entry through the private
 * constructor. That constructor copies the scalar fields and rewraps each library range,
 * inequality, platform and bank entry into the nested classes here. Lookups find an empty
 * dictionary until Load has run.
 */
using System.Collections.Generic;

/// <summary>
/// @data Таргетинг игроков
/// </summary>
public class TargetingData
{
    /// <summary>Тип игрока</summary>
    public enum TargetingType
    {
        User,
        Admin,
        None
    }

    /// <summary>Диапазон значений</summary>
    public class Range
    {
        public int min;
        public int max;
    }

    /// <summary>Значения неравенства</summary>
    public class Inequality
    {
        public int less;
        public int great;
    }

    /// <summary>Значения неравенства и включения-выключения параметра</summary>
    public class InequalityEnable
    {
        public bool active;
        public int less;
        public int great;
    }

    /// <summary>Платформы и пол</summary>
    public class SocialPlatform
    {
        public string sex;
        public List<string> idList;
    }
    
    /// <summary>Тип банковских средств и наличие или отсутствие его покупки</summary>
    public class BoughtBank
    {
        public bool present;
        public int bankType;
    }

    /// <summary>
    /// Private, so instances come only from Load. Every nested library field (type, level,
    /// creation, age, paid, balance, platform, boughtBankTypes, defeat) must be non-null, or this throws.
    /// </summary>
    private TargetingData(GameServer.TargetingLibItem libItem)
    {
        this.id = libItem.id;
        this.title = libItem.title;
        this.online = libItem.online;
        this.city = libItem.city;
        this.country = libItem.country;

        // The comparison is exact and case-sensitive, so "User", null-free but unknown strings and
        // anything else map to None.
        if (libItem.type.Equals("user"))
            this.type = TargetingType.User;
        else if (libItem.type.Equals("admin"))
            this.type = TargetingType.Admin;
        else
            this.type = TargetingType.None;

        this.level = new Range { min = libItem.level.min, max = libItem.level.max };
        this.creation = new Range { min = libItem.creation.min, max = libItem.creation.max };
        this.age = new Range { min = libItem.age.min, max = libItem.age.max };

        // Library lt maps to less and gt maps to great.
        this.paid = new Inequality { less = libItem.paid.lt, great = libItem.paid.gt };
        this.paidCount = new Inequality { less = libItem.paidCount.lt, great = libItem.paidCount.gt };

        this.lastPaid = new Inequality { less = libItem.lastPaid.lt, great = libItem.lastPaid.gt };
        this.lastSeen = new InequalityEnable { active = libItem.lastSeen.active, less = libItem.lastSeen.lt, great = libItem.lastSeen.gt };
        this.balance = new Inequality { less = libItem.balance.lt, great = libItem.balance.gt };

        // The id array is copied into a new list, so this instance does not share it with the
        // library item.
        this.platform = new SocialPlatform { sex = libItem.platform.sex, idList = new List<string>(libItem.platform.ids) };

        // The capacity is preset to the array length, and each entry keeps its present flag and
        // bankType.
        this.boughtBankTypes = new List<BoughtBank>(libItem.boughtBankTypes.Length);
        foreach (var bought in libItem.boughtBankTypes)
            this.boughtBankTypes.Add(new BoughtBank { bankType = bought.bankType, present = bought.present });

        // Only the first defeat value is kept, and an empty array gives 0.
        this.levelLoseCount = libItem.defeat.Length > 0 ? libItem.defeat[0] : 0;
    }

    public static readonly Dictionary<int, TargetingData> itemDic = new Dictionary<int, TargetingData>();

    public int id;
    public string title;
    public TargetingType type;
    public bool online;
    public Range level;
    public Inequality paid;
    public Inequality paidCount;
    public Range age;
    public Inequality lastPaid;
    public InequalityEnable lastSeen;
    public Inequality balance;
    public SocialPlatform platform;
    public string city;
    public string country;
    public Range creation;
    public List<BoughtBank> boughtBankTypes;
    public int levelLoseCount;

    public static void Load(GameServer.JSONContainer lib)
    {
        // Clearing first lets Load run again to replace every rule. Dictionary.Add throws
        // ArgumentException on a repeated id, which stops the loop and keeps only the entries
        // added before it.
        itemDic.Clear();
        foreach (var item in lib.response.targeting)
        {
            itemDic.Add(item.id, new TargetingData(item));
        }
    }
}
