/// <summary>
/// One requirement that opens a chapter or a location.
/// </summary>
public interface INeedItem
{
    NeedType NeedType { get; }
}
