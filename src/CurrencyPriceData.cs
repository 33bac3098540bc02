/// <summary>
/// Represents an amount of one currency type as an IResourceItem used in prices. GetCurrencyList
/// turns the options of a server price entry into these items by resolving each option id against
/// CurrencyTypeData.itemDic, so CurrencyTypeData.Load must run first. The list is produced lazily,
/// so lookups happen during enumeration; an unknown id is logged and skipped. Append adds the
/// quantity of another item only when it is also a CurrencyPriceData with the same type id. IsEmpty
/// is true at zero or below. The parameterless constructor leaves typeData null, so TypeId, Title
/// and Sprite need the two-argument constructor.
/// </summary>
public class CurrencyPriceData : IResourceItem
{
    public readonly CurrencyTypeData typeData;
    public int quantity;
    
    public CurrencyPriceData() {}

    public CurrencyPriceData(CurrencyTypeData currencyType, int value)
    {
        typeData = currencyType;

        quantity = value;
    }

    #region IResourceItem impl
    public ResourceType ResourceType
    {
        get { return ResourceType.Currency; }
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
        get { return Main.Instance.Sprites.GetCurrencyIconSprite(TypeId.ToString()); }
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
        var addData = addItem as CurrencyPriceData;
        if (addData == null)
            return false;

        if (addData.TypeId != TypeId)
            return false;

        quantity += addData.quantity;
        return true;
    }

    public static System.Collections.Generic.IEnumerable<IResourceItem> GetCurrencyList(GameServer.PriceLibItem priceLib)
    {
        foreach (var option in priceLib.data.options) {
			CurrencyTypeData currencyType;
            if (CurrencyTypeData.itemDic.TryGetValue(option.options.id, out currencyType)) {
                yield return new CurrencyPriceData(currencyType, option.options.count);
            } else {
                Debug.LogErrorFormat("не надена CurrencyType id {0}", option.options.id);
            }
        }
    }

    public override string ToString()
    {
        return string.Format("{0}:{1} ", typeData, quantity);
    }
}
