using UnityEngine;

/// <summary>
/// One item of a drop or a price (currency, fragment, buff, hero, hero experience, chest or chest
/// view), as the drop and price lists of ResourceData hold them.
/// </summary>
public interface IResourceItem
{
    ResourceType ResourceType { get; }
    int TypeId { get; }
    int Quantity { get; }
    bool IsEmpty { get; }
    string Title { get; }
    string PrefabPath { get; }
    int Probability { get; }
    Sprite Sprite { get; }

    /// <summary>
    /// Merges an item of the same kind into this one; false when they can't be merged.
    /// </summary>
    bool Append(IResourceItem addItem);
}
