// Stand-in for UnityEngine.PlayerPrefs (Unity engine): kept in one JSON file under Application.persistentDataPath, written at every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static readonly object sync = new object();
        private static Dictionary<string, JValue> values = new Dictionary<string, JValue>();
        private static string loadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(StandInSettings.DataPath, FileName); }
        }

        // Re-reads the file when the data folder has changed.
        private static Dictionary<string, JValue> Values
        {
            get
            {
                string path = FilePath;
                if (loadedFrom != path)
                {
                    loadedFrom = path;
                    values = new Dictionary<string, JValue>();
                    if (File.Exists(path))
                    {
                        foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
                        {
                            if (p.Value is JValue v)
                            {
                                values[p.Name] = v;
                            }
                        }
                    }
                }
                return values;
            }
        }

        private static void Store(string key, JValue value)
        {
            lock (sync)
            {
                Values[key] = value;
                Write();
            }
        }

        private static void Write()
        {
            var obj = new JObject();
            foreach (var pair in values)
            {
                obj[pair.Key] = pair.Value;
            }
            Directory.CreateDirectory(StandInSettings.DataPath);
            string tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, obj.ToString(Formatting.Indented));
            File.Move(tmp, FilePath, true);
        }

        private static JValue Get(string key, JTokenType type)
        {
            lock (sync)
            {
                return Values.TryGetValue(key, out JValue v) && v.Type == type ? v : null;
            }
        }

        public static void SetInt(string key, int value)
        {
            Store(key, new JValue((long)value));
        }

        public static void SetFloat(string key, float value)
        {
            Store(key, new JValue((double)value));
        }

        public static void SetString(string key, string value)
        {
            Store(key, new JValue(value ?? ""));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            var v = Get(key, JTokenType.Integer);
            return v == null ? defaultValue : (int)(long)v;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            var v = Get(key, JTokenType.Float);
            return v == null ? defaultValue : (float)(double)v;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            var v = Get(key, JTokenType.String);
            return v == null ? defaultValue : (string)v;
        }

        public static bool HasKey(string key)
        {
            lock (sync)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (sync)
            {
                if (Values.Remove(key))
                {
                    Write();
                }
            }
        }

        public static void DeleteAll()
        {
            lock (sync)
            {
                Values.Clear();
                Write();
            }
        }

        // Every change is already on disk.
        public static void Save()
        {
        }
    }
}
