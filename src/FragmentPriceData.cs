/// <summary>
/// Represents an amount of one fragment type used as a price, the fragment counterpart of
/// CurrencyPriceData. Items come from GetFragmentList, which lazily resolves each price option id
/// against FragmentTypeData.FragmentTypeDic and logs and skips unknown ids. The typed constructor
/// is private, so outside code gets either those items or the parameterless form, which leaves
/// typeData null. Probability is always 0. Append adds quantities only for another
/// FragmentPriceData of the same type. ToString prints typeData in its own id:title form, then the
/// quantity; for example, id 4, title X and quantity 3 give "4:X:3 ".
/// </summary>
public class FragmentPriceData : IResourceItem
{
    public readonly FragmentTypeData typeData;
    
	public int quantity;
    
    public FragmentPriceData() {}
    
    private FragmentPriceData(FragmentTypeData currencyType, int value)
    {
        typeData = currencyType;
        quantity = value;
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
        get { return 0; }
    }
    #endregion
    
    public bool Append(IResourceItem addItem)
    {
        var addData = addItem as FragmentPriceData;
        if (addData == null)
            return false;
        
        if (addData.TypeId != TypeId)
            return false;

        quantity += addData.quantity;
        return true;
    }

    public static System.Collections.Generic.IEnumerable<IResourceItem> GetFragmentList(GameServer.PriceLibItem priceLib)
    {
        foreach (var option in priceLib.data.options) {
			FragmentTypeData fragmentType;
            if (FragmentTypeData.FragmentTypeDic.TryGetValue(option.options.id, out fragmentType)) {
                yield return new FragmentPriceData(fragmentType, option.options.count);
            } else {
                Debug.LogErrorFormat("не надена FragmentType id {0}", option.options.id);
            }
        }
    }

    public override string ToString()
    {
        return string.Format("{0}:{1} ", typeData, quantity);
    }
}
