/*
 * A need of type Level that carries a level id taken from the need library data.
 */
using GameServer;

public class LevelNeedItem : INeedItem
{
    public readonly int Id;

    private readonly NeedType _type;

    public LevelNeedItem(NeedLibItem libItem)
    {
        _type = NeedType.Level;
        Id = libItem.data.id;
    }

    public NeedType NeedType { get { return _type; } }
}
