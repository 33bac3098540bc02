/// <summary>
/// Kind of an IResourceItem.
/// </summary>
public enum ResourceType
{
    None,
    Currency,
    Currency_Soft,
    Fragment,
    Buff,
    ChestView,
    Chest,
    HeroExp,
    Hero,
    Resource,
    Hard
}
