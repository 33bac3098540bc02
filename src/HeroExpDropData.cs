/// <summary>
/// Represents hero experience as a resource item. Built from a drop, the amount is the value of the
/// first option, so an empty options collection throws. TypeId is not stored: each read returns the
/// current Main.Instance.HeroId, so the id can change after creation. Append's id check therefore
/// compares two reads of that same current id. Sprite is null while no hero is set, meaning an id
/// of zero or below. Probability is fixed at 100.
/// </summary>
public class HeroExpDropData : IResourceItem
{
    public int quantity;

    public HeroExpDropData(GameServer.DropLibItem options)
    {
	    quantity = options.data.options[0].options.value;
    }

    public HeroExpDropData(int quantity)
    {
        this.quantity = quantity;
    }

    #region IResourceItem impl
    public ResourceType ResourceType
    {
        get { return ResourceType.HeroExp; }
    }

    public bool IsEmpty
    {
        get { return quantity <= 0; }
    }

    public int TypeId
    {
        get { return Main.Instance.HeroId; }
    }

    public int Quantity
    {
        get { return quantity; }
    }

    public string Title
    {
        get { return LocaleData.instance.HeroExp; }
    }

    public string PrefabPath
    {
        get { return string.Empty; }
    }

    public int Probability
    {
        get { return 100; }
    }
    
    public UnityEngine.Sprite Sprite
    {
        get
        {
            if (TypeId <= 0)
                return null;

            return HeroIconLoader.GetSprite(TypeId, HeroIconLoader.Type.small);
        }
    }
    #endregion

    public bool Append(IResourceItem addItem)
    {
        var addData = addItem as HeroExpDropData;
        if (addData == null)
            return false;

        if (addData.TypeId != TypeId)
            return false;

        quantity += addData.quantity;
        return true;
    }
}
