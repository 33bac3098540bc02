// Stand-in-only settings (no Unity counterpart): the folder the stand-ins keep their files in, and the server every web request goes to.
using System;
using System.IO;

namespace UnityEngine
{
    // Stand-in-only settings: where the stand-ins keep their files, and where every web request goes.
    public static class StandInSettings
    {
        private static string dataPath;
        private static bool serverUrlSet;
        private static string serverUrl;

        // Default: env var STANDIN_DATA_DIR, else a folder "standin-data" in the current directory.
        public static string DataPath
        {
            get
            {
                if (dataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("STANDIN_DATA_DIR");
                    dataPath = Path.GetFullPath(string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "standin-data") : env);
                }
                return dataPath;
            }
            set { dataPath = value == null ? null : Path.GetFullPath(value); }
        }

        // Default: env var STANDIN_SERVER_URL, else null (requests go where the code says).
        public static string ServerUrl
        {
            get
            {
                if (!serverUrlSet)
                {
                    string env = Environment.GetEnvironmentVariable("STANDIN_SERVER_URL");
                    serverUrl = string.IsNullOrEmpty(env) ? null : env;
                    serverUrlSet = true;
                }
                return serverUrl;
            }
            set
            {
                serverUrl = string.IsNullOrEmpty(value) ? null : value;
                serverUrlSet = true;
            }
        }
    }
}
