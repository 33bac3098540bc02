/*
 * Plain record pairing a build setting key and value with its type.
 */
using UnityEngine;

namespace Garmerel.PostBuild.iOS
{
    public class BuildSettings
    {
        public string key;
        public string value;
        public BuildSettingsType type;
    }
}
