/*
 * Represents buff rewards inside a drop and implements IResourceItem. GetBuffList turns each entry
 * of a drop's item list into a BuffDropData lazily. It resolves the buff type through BuffTypeData
 * and logs entries with unknown ids instead of yielding them. Quantities of buffs of the same type
 * can be merged with Append.
 */
#region Using Directives

using System.Collections.Generic;
using GameServer;
using UnityEngine;

#endregion

public class BuffDropData:IResourceItem
{
    public readonly BuffTypeData typeData;
    /// <summary>
    /// Left mutable so that Append can add to it.
    /// </summary>
    public int quantity;             // количество универсальных элементов для проекта.
    public readonly int probability; // вероятность выпадения

    private BuffDropData(BuffTypeData buffType, DropLibItem.Data.Items item, string debugInfo)
    {
        typeData = buffType;
        quantity = item.items.count; // полученное количество
        Debug.AssertFormat(quantity > 0, "{0} количество {1} < 1 - {2}", typeData.title, quantity, debugInfo);
        probability = item.items.probability; // вероятность выпадения
    }

    /// <summary>
    /// An iterator: nothing runs, including the emptiness assertion, until the caller enumerates
    /// the result.
    /// </summary>
    public static IEnumerable<IResourceItem> GetBuffList(DropLibItem dropLib, string debugInfo)
    {
        Debug.AssertFormat(dropLib.data.items.Length > 0, "FragmentDropData items {0} is Empty - {1}", dropLib.data.items.Length, debugInfo);
        foreach (var item in dropLib.data.items)
        {
            BuffTypeData buffType;
            if (BuffTypeData.itemDic.TryGetValue(item.items.id, out buffType))
            {
                yield return new BuffDropData(buffType, item, debugInfo);
            } 
            else
            {
                Debug.LogErrorFormat("не надена BuffType id {0} - {1}", item.items.id, debugInfo);           
            }
        }
    }

    #region IResourceItem implementation

    public ResourceType ResourceType { get { return ResourceType.Buff; } }

    /// <summary>
    /// True for zero or negative counts; the constructor only asserts on the count, so a
    /// non-positive count from the data still produces an item.
    /// </summary>
    public bool IsEmpty { get { return quantity <= 0; } }

    public int TypeId { get { return typeData.id; } }

    public int Quantity { get { return quantity; } }

    /// <summary>
    /// The icon comes from the loader by type id, always at the big size.
    /// </summary>
    public Sprite Sprite { get { return BuffIconLoader.GetSprite(TypeId, BuffIconLoader.Type.big); } }

    public string Title { get { return typeData.title; } }

    public string PrefabPath { get { return string.Empty; } }

    public int Probability { get { return probability; } }

    /// <summary>
    /// Merges only when the other item is a BuffDropData of the same type, e.g. 2 of type 4 plus 3
    /// of type 4 gives 5 and returns true. Otherwise it leaves the quantity unchanged and returns
    /// false; probability is never combined.
    /// </summary>
    public bool Append(IResourceItem addItem) 
    {
        var buffDrop = addItem as BuffDropData;
        if (buffDrop == null) 
        {
            return false;
        }
        if (buffDrop.TypeId != TypeId) 
        {
            return false;
        }
        quantity += buffDrop.quantity;
        return true;
    }

    #endregion

    public override string ToString()
    {
        // Title followed directly by x, the quantity and a trailing space.
        return string.Format("{0}x{1} ", typeData.title, quantity);
    }
}
