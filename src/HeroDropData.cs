/// <summary>
/// Represents a single hero granted by a drop. GetHeroList reads one hero id from dropLib.data.data
/// and resolves it in HeroTypeData.HeroTypeDic. It yields exactly one item for a known id, or logs
/// an error and yields nothing. Quantity is always 1 and Append always returns false, so hero drops
/// never merge and each stays a separate item. IsEmpty is true when the type id is zero or below.
/// Sprite is the small hero icon from HeroIconLoader.
/// </summary>
public class HeroDropData : IResourceItem
{
    public readonly HeroTypeData typeData;
    
    private HeroDropData(HeroTypeData buffType, int item, string debugInfo)
    {
        typeData = buffType;
    }

    #region IResourceItem impl
    public ResourceType ResourceType
    {
        get { return ResourceType.Hero; }
    }

    public bool IsEmpty
    {
			get { return TypeId <= 0; }
    }

    public int TypeId
    {
			get { return typeData.id; }
    }

    public int Quantity
    {
			get { return 1; }
    }

    public UnityEngine.Sprite Sprite
    {
        get { return HeroIconLoader.GetSprite(TypeId, HeroIconLoader.Type.small); }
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
        return false;
    }

    public static System.Collections.Generic.IEnumerable<IResourceItem> GetHeroList(GameServer.DropLibItem dropLib, string debugInfo)
    {
        HeroTypeData heroType;
        if (HeroTypeData.HeroTypeDic.TryGetValue(dropLib.data.data, out heroType))
        {
            yield return new HeroDropData(heroType, dropLib.data.data, debugInfo);
        }
        else
        {
			Debug.LogErrorFormat("не надена HeroType id {0} - {1}", dropLib.data.data, debugInfo);
        }
    }

    public override string ToString()
    {
			return string.Format("{0}", typeData.title);
    }
}
