using PFExtensions;

namespace DorbeVans
{
    /// <summary>
    /// The older name of the timestamp helper; it gives the same time as PFExtension.
    /// </summary>
    public static class DorbeVan
    {
        public static int GetTimestamp()
        {
            return PFExtension.GetTimestamp();
        }
    }
}
