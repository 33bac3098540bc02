/*
 * A drop entry that shows one chest with ResourceType.ChestView, reading the drop data's chestId
 * field where ChestDropData reads the data field. Quantity is always 1, it never reports empty,
 * and Append never merges. BankActionData.HasChest checks drops for this kind of entry.
 */
using GameServer;
using UnityEngine;

public class ChestViewDropData:IResourceItem 
{
    public readonly int chestId;     // идентификатор открытого сундука
    public readonly int probability; // вероятность выпадения при случайном выпадении    
    
    public ChestViewDropData(DropLibItem dropLib)
    {
        chestId = dropLib.data.chestId;
        probability = dropLib.data.probability; // вероятность выпадения
    }

    #region IResourceItem implementation

    public ResourceType ResourceType { get { return ResourceType.ChestView; } }

    public bool IsEmpty { get { return false; } }

    public int TypeId { get { return chestId; } }
    public int Quantity { get { return 1; } }

    /// <summary>
    /// Chest id 7 shares the icon name of id 1.
    /// </summary>
    public Sprite Sprite { get { return Main.Instance.Sprites.GetChestIconSprite("dally_bonus_" + (TypeId == 7 ? 1 : TypeId));  } }

    public string Title { get { return ChestTypeData.chestDic[chestId].title; } }

    public int Probability { get {return probability; } }

    public string PrefabPath { get { return "Chest/chest" + TypeId; } }

    public bool Append(IResourceItem addItem){
        return false;
    }
    #endregion
}
