/*
 * Represents currency rewards inside a drop and implements IResourceItem. GetCurrencyList lazily
 * turns each options entry of a drop into an item, resolving the currency through CurrencyTypeData
 * and logging unknown types. The public constructor builds a fixed amount directly, with
 * probability 100 and zero delta. Items of the same currency can be merged with Append.
 */
#region Using Directives

using System.Collections.Generic;
using GameServer;
using UnityEngine;

#endregion

public class CurrencyDropData : IResourceItem {
    public readonly CurrencyTypeData typeData;
    public int        quantity;        // количество универсальных элементов для проекта.
    public readonly int        probability; // вероятность выпадения
    /// <summary>
    /// Spread value read from the library; nothing in this class applies it.
    /// </summary>
    public readonly int        delta;       // ±100%

    /// <summary>
    /// The debug info passed in already includes the currency title appended by GetCurrencyList.
    /// </summary>
    CurrencyDropData(CurrencyTypeData currencyType, DropLibItem.Data.Options options, string debugInfo) {
        typeData    = currencyType;
        quantity    = options.options.value; // полученное количество
        Debug.AssertFormat(quantity > 0, "{0} количество {1} < 1 - {2}", typeData.name, quantity, debugInfo);
        probability = options.options.probability; // вероятность выпадения
        delta       = options.options.delta; // ±100%
    }

    public CurrencyDropData(CurrencyTypeData currencyType, int quantity) {
        typeData = currencyType;
        this.quantity = quantity;
        probability = 100;
        delta = 0;
    }

    /// <summary>
    /// Yields nothing for a null drop, null data or null options; otherwise the emptiness assertion
    /// runs only once enumeration starts.
    /// </summary>
    public static IEnumerable<IResourceItem> GetCurrencyList(DropLibItem dropLib, string debugInfo) {
        if(dropLib == null || dropLib.data == null || dropLib.data.options == null) {
            yield break;
        }
        Debug.AssertFormat(dropLib.data.options.Length > 0, "Currency dropLib options {0} is Empty - {1}", dropLib.data.options.Length, debugInfo);
        foreach(var item in dropLib.data.options) {
            CurrencyTypeData currencyType;
            if(CurrencyTypeData.itemDic.TryGetValue(item.options.type, out currencyType)) {
                yield return new CurrencyDropData(currencyType, item, string.Format("{0} {1}", debugInfo, currencyType.title));
            } else {
                Debug.LogErrorFormat("не надена CurrencyType id {0} - {1}", item.options.type, debugInfo);
            }
        }
    }

    #region IResourceItem implementation

    public ResourceType ResourceType {
        get {
            return ResourceType.Currency;
        }
    }
    
    public bool IsEmpty {
        get {
            return quantity <= 0;
        }
    }

    public int TypeId {
        get {
            return typeData.id;
        }
    }

    public int Quantity {
        get {
            return quantity;
        }
    }

    public string Title {
        get {
            return typeData.title;
        }
    }

    public string PrefabPath {
        get {
            return string.Empty;
        }
    }

    public int Probability {
        get {
            return probability;
        }
    }

    #endregion

    public Sprite Sprite {
        get {
            // Only currency ids 5, 2 and 7 get an icon here; any other id returns null, so callers
            // must handle a null sprite.
            if (TypeId != 5 && TypeId != 2 && TypeId != 7) return null;
            return Main.Instance.Sprites.GetCurrencyIconSprite(TypeId.ToString());
        }
    }

    /// <summary>
    /// Adds the other item's quantity only when it is a CurrencyDropData of the same currency, e.g.
    /// 100 plus 50 of type 2 gives 150 and returns true. Otherwise it returns false and changes
    /// nothing.
    /// </summary>
    public bool Append(IResourceItem addItem)
    {
        var currDrop = addItem as CurrencyDropData;
        if (currDrop == null)
        {
            return false;
        }
        if (currDrop.TypeId != TypeId)
        {
            return false;
        }
        quantity += currDrop.quantity;
        return true;
    }

    public override string ToString() {
        // Title, colon, quantity and a trailing space.
        return string.Format("{0}:{1} ", typeData.title, quantity);
    }
}
