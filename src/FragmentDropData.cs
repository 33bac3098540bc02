/// <summary>
/// Represents a quantity of one fragment type inside a drop, with a drop probability.
/// GetFragmentList asserts the drop has items, then resolves each item id lazily against
/// FragmentTypeData.FragmentTypeDic; unknown ids are logged and skipped. For known ids it builds
/// items through the private constructor, which asserts a positive count and copies the library
/// probability. The public constructor uses the dictionary indexer, so an unknown fragment id
/// throws KeyNotFoundException; its probability is fixed at 100. Append merges only another
/// FragmentDropData of the same type and keeps the receiving item's probability. Sprite delegates
/// to FragmentTypeData.GetSprite.
/// </summary>
public class FragmentDropData : IResourceItem
{
    public readonly FragmentTypeData typeData;
    
    public readonly int probability;
	public int quantity;
    
    private FragmentDropData(FragmentTypeData fragmentType, GameServer.DropLibItem.Data.Items item, string debugInfo)
    {
        typeData = fragmentType;
        quantity = item.items.count;
        Debug.AssertFormat(quantity > 0, "{0} количество {1} < 1 - {2}", typeData.title, quantity, debugInfo);
        probability = item.items.probability;
    }
    
    public FragmentDropData(int fragmentId, int count)
    {
        typeData = FragmentTypeData.FragmentTypeDic[fragmentId];
        quantity = count;
        probability = 100;
    }
    
    #region IResourceItem impl
    public ResourceType ResourceType
    {
        get { return ResourceType.Fragment; }
    }

    public bool IsEmpty
    {
        get { return quantity <= 0; }
    }

    public int TypeId
    {
        get { return typeData.id; }
    }

    public int Quantity
    {
        get { return quantity; }
    }

    public UnityEngine.Sprite Sprite
    {
        get { return FragmentTypeData.GetSprite(TypeId); }
    }

    public string Title
    {
        get { return typeData.title; }
    }

    public string PrefabPath
    {
        get { return string.Empty; }
    }

    public int Probability
    {
        get { return probability; }
    }
    #endregion

    public bool Append(IResourceItem addItem)
    {
        var addData = addItem as FragmentDropData;
        if (addData == null)
            return false;
        
        if (addData.TypeId != TypeId)
            return false;

        quantity += addData.quantity;
        return true;
    }

    public static System.Collections.Generic.IEnumerable<IResourceItem> GetFragmentList(GameServer.DropLibItem dropLib, string debugInfo)
    {
        Debug.AssertFormat(dropLib.data.items.Length > 0, "FragmentDropData items {0} is Empty - {1}", dropLib.data.items.Length, debugInfo);
        
        foreach (var item in dropLib.data.items) {
		    FragmentTypeData fragmentType;
            if (FragmentTypeData.FragmentTypeDic.TryGetValue(item.items.id, out fragmentType)) {
                yield return new FragmentDropData(fragmentType, item, debugInfo);
            } else {
                Debug.LogErrorFormat("не надена FragmentType id {0} - {1}", item.items.id, debugInfo);
            }
        }
    }

    public override string ToString()
    {
        return string.Format("{0}:{1} ", typeData.title, quantity);
    }
}
