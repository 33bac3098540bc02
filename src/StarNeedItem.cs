/*
 * A need of type Star that carries the star count read from the need library data's value.
 */
using GameServer;

public class StarNeedItem : INeedItem
{
    public readonly int Count;

    private readonly NeedType _type;

    public StarNeedItem(NeedLibItem libItem)
    {
        _type = NeedType.Star;
        Count = libItem.data.value;
    }

    public NeedType NeedType { get { return _type; } }
}
