// Stand-in for UniSWF's pumpkin.swf (SWF player SDK): the root resource loader keeps the asset bundles it is given.
using System.Collections.Generic;
using UnityEngine;

namespace pumpkin.swf
{
    public class BuiltinResourceLoader
    {
        internal readonly List<AssetBundle> bundles = new List<AssetBundle>();

        public void addAssetBundle(AssetBundle bundle)
        {
            if (bundle != null)
            {
                bundles.Add(bundle);
            }
        }
    }

    public static class MovieClipPlayer
    {
        public static BuiltinResourceLoader rootResourceLoader = new BuiltinResourceLoader();

        // There is no parsed-SWF cache to clear.
        public static void clearContextCache(bool clearAll)
        {
        }
    }
}
