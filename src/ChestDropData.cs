/*
 * A drop entry that grants one chest, implementing IResourceItem. It is built either from drop
 * library data, taking the chest id and probability from it, or directly from a loaded
 * ChestTypeData with probability fixed at 100. Chest drops never merge: Append always returns
 * false and Quantity is always 1.
 */
using GameServer;
using UnityEngine;

public class ChestDropData:IResourceItem 
{
    public readonly int chestId;     // идентификатор открытого сундука
    public readonly int probability; // вероятность выпадения при случайном выпадении    

    public ChestDropData(DropLibItem dropLib)
    {
        chestId = dropLib.data.data;
        probability = dropLib.data.probability; // вероятность выпадения
    }

    public ChestDropData(ChestTypeData chest) {
        chestId = chest.id;
        probability = 100;
    }

    #region IResourceItem implementation

    public ResourceType ResourceType { get { return ResourceType.Chest; } }

    public bool IsEmpty { get { return false; } }

    public int TypeId { get { return chestId; } }

    public int Quantity { get { return 1; } }

    /// <summary>
    /// The icon name uses the chest id, except that id 7 uses the same icon name as id 1.
    /// </summary>
    public Sprite Sprite { get { return Main.Instance.Sprites.GetChestIconSprite("dally_bonus_" + (TypeId == 7 ? 1 : TypeId)); } }

    /// <summary>
    /// Throws when the chest id is not in ChestTypeData.chestDic.
    /// </summary>
    public string Title { get { return ChestTypeData.chestDic[chestId].title; } }

    public int Probability { get { return probability; } }

    public string PrefabPath { get { return "Chest/chest" + TypeId; } }

    public bool Append(IResourceItem addItem) 
    {
        return false;
    }
    #endregion
}
