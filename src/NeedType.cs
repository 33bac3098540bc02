/// <summary>
/// Kind of an INeedItem: a level to complete or a number of stars.
/// </summary>
public enum NeedType
{
    Level,
    Star
}
