/*
 * Defines serializable shapes for bank-targeting entries as they arrive from the server, and
 * converts each entry into a BankTargetingData kept in a static dictionary keyed by id. Load
 * clears the dictionary and then rebuilds it from lib.response.targeting, so it replaces any
 * earlier contents and must run before lookups. The private constructor copies the scalar fields
 * and maps the type string to an enum. It copies each nested block into a new instance of
 * BankTargetingData's own nested types, renaming lt/gt to less/great, so the result keeps no
 * reference to the source's nested objects.
 */
using System.Collections.Generic;
using Facebook.Unity;

namespace GameServer
{
	/// <summary>
	/// Serializable applies to this class only; each nested class below carries its own attribute
	/// so that it is serialized as a field too.
	/// </summary>
	[System.Serializable]
    public class BankTargetingLibItem
	{
        public int id;
        public string title;
        public string type;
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
        public BoughtBank[] boughtBankTypes;

        [System.Serializable]
        public class Range
        {
            public int min;
            public int max;
        }
    
        [System.Serializable]
        public class Inequality
        {
            /// <summary>
            /// Each lt/gt pair here is copied unchanged into less/great on the runtime side.
            /// </summary>
            public int lt;
            public int gt;
        }
    
        [System.Serializable]
        public class InequalityEnable
        {
            /// <summary>
            /// Only lastSeen carries an active flag; the other inequality blocks have none.
            /// </summary>
            public bool active;
            public int lt;
            public int gt;
        }
    
        [System.Serializable]
        public class SocialPlatform
        {
            public string sex;
            /// <summary>
            /// ids is copied into a new list by the BankTargetingData constructor, and a null array
            /// throws there.
            /// </summary>
            public string[] ids;
        }

        [System.Serializable]
        public class BoughtBank
        {
            public bool present;
            public int bankType;
        }
	}
}

/// <summary>
/// Runtime form of a targeting entry, built only through Load and looked up by id in itemDic.
/// </summary>
public class BankTargetingData
{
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

    public enum TargetingType
    {
        User,
        Admin,
        None,
    }

    public class Range
    {
        public int min;
        public int max;
    }
    
    public class Inequality
    {
        public int less;
        public int great;
    }
    
    public class InequalityEnable
    {
        public bool active;
        public int less;
        public int great;
    }
    
    public class SocialPlatform
    {
        public string sex;
        public List<string> idList;
    }

    public class BoughtBank
    {
        public bool present;
        public int bankType;
    }

    /// <summary>
    /// Shared static table, cleared and refilled by every Load call.
    /// </summary>
    public static readonly Dictionary<int, BankTargetingData> itemDic = new Dictionary<int, BankTargetingData>();
    
    public static void Load(GameServer.JSONContainer lib)
    {
        // Clearing first makes a reload replace entries rather than merge them; without it every
        // id from the previous load would collide in Add.
        itemDic.Clear();
        
        foreach (var item in lib.response.targeting)
        {
            // Dictionary.Add throws on a repeated id, which stops the loop and leaves the entries
            // added so far in itemDic.
            itemDic.Add(item.id, new BankTargetingData(item));
        }
    }

    /// <summary>
    /// Every nested block in the source (level, creation, age, paid, paidCount, lastPaid, balance,
    /// lastSeen, platform, boughtBankTypes) is dereferenced without a check, so a missing one throws. type
    /// must also be non-null.
    /// </summary>
    private BankTargetingData(GameServer.TargetingLibItem libItem)
    {
        id = libItem.id;
        title = libItem.title;

        online = libItem.online;

        city = libItem.city;
        country = libItem.country;

        // string.Equals is ordinal and case-sensitive, so "User" or "user " do not match and fall
        // through to None.
        if (libItem.type.Equals("user"))
        {
            type = TargetingType.User;
        }
        else if(libItem.type.Equals("admin"))
        {
            type = TargetingType.Admin;
        }
        else
        {
            // Any unrecognised type string becomes None rather than throwing.
            type = TargetingType.None;
        }

        level = new Range
        {
            min = libItem.level.min,
            max = libItem.level.max
        };
        
        creation = new Range
        {
            min = libItem.creation.min,
            max = libItem.creation.max
        };

        age = new Range
        {
            min = libItem.age.min,
            max = libItem.age.max
        };

        // The same lt-to-less and gt-to-great copy is repeated for paid, paidCount, lastPaid and
        // balance.
        paid = new Inequality
        {
            less = libItem.paid.lt,
            great = libItem.paid.gt
        };
        
        paidCount = new Inequality
        {
            less = libItem.paidCount.lt,
            great = libItem.paidCount.gt
        };
        
        lastPaid = new Inequality
        {
            less = libItem.lastPaid.lt,
            great = libItem.lastPaid.gt
        };

        balance = new Inequality
        {
            less = libItem.balance.lt,
            great = libItem.balance.gt
        };

        lastSeen = new InequalityEnable 
        {
            active = libItem.lastSeen.active,
            less = libItem.lastSeen.lt,
            great = libItem.lastSeen.gt
        };

        // idList is a fresh List built from the ids array, so later changes to that array do not
        // reach it.
        platform = new SocialPlatform
        {
            sex = libItem.platform.sex,
            idList = new List<string>(libItem.platform.ids)
        };
        
        // Capacity is preset to the source length; the loop adds one BoughtBank per source
        // element, in source order.
        boughtBankTypes = new List<BoughtBank>(libItem.boughtBankTypes.Length);
        foreach (var boughtItem in libItem.boughtBankTypes)
        {
            boughtBankTypes.Add(
                new BoughtBank
                {
                    bankType = boughtItem.bankType,
                    present = boughtItem.present
                });
        }
    }
}
