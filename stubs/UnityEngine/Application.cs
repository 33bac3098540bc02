// Stand-in for UnityEngine.Application, Screen, SystemInfo, Input and Resources (Unity engine): plain device values, no input device, blank assets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Belarusian = 3,
        English = 10,
        Russian = 30,
        Ukrainian = 38
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum ScreenOrientation
    {
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public enum OperatingSystemFamily
    {
        Other,
        MacOSX,
        Windows,
        Linux
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        public static string identifier
        {
            // A fixed identifier; Unity returns the bundle identifier from the player settings.
            get { return "com.standin.game"; }
        }

        public static NetworkReachability internetReachability
        {
            // Always reports a local network; Unity reports the device's current reachability,
            // including NotReachable.
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(StandInSettings.DataPath);
                return StandInSettings.DataPath;
            }
        }

        public static string dataPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Data"); }
        }

        // From the current culture: ru, be and uk map to their languages, everything else to English.
        public static SystemLanguage systemLanguage
        {
            get
            {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "ru":
                        return SystemLanguage.Russian;
                    case "be":
                        return SystemLanguage.Belarusian;
                    case "uk":
                        return SystemLanguage.Ukrainian;
                    default:
                        return SystemLanguage.English;
                }
            }
        }

        public static void OpenURL(string url)
        {
            // Only logs the address; Unity opens it in the system browser or a matching app.
            Debug.Log("Application.OpenURL: " + url);
        }

        // Only asks the host to stop (EngineLoop.QuitRequested).
        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
        }
    }

    public static class Screen
    {
        public static int width
        {
            // Width and height are fixed at 1280x720; Unity gives the current screen or window
            // size in pixels.
            get { return 1280; }
        }

        public static int height
        {
            get { return 720; }
        }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            // A fixed model name; Unity reports the device's model.
            get { return "Stand-in device"; }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return OperatingSystemFamily.Windows;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    return OperatingSystemFamily.Linux;
                }
                return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OperatingSystemFamily.MacOSX : OperatingSystemFamily.Other;
            }
        }

        // In megabytes.
        public static int systemMemorySize
        {
            // A fixed number; Unity reads the memory size from the device.
            get { return 4096; }
        }

        public static int graphicsMemorySize
        {
            get { return 1024; }
        }
    }

    // No input device: nothing is ever pressed.
    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }
    }

    // Every path gives a blank placeholder of the asked type, the same one for the same path.
    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // Stand-in only: the host's Resources folder. The prefab made here is an asset (in no
        // scene, no lifecycle) that Load returns for its path; everything else is a placeholder.
        public static GameObject CreatePrefab(string path)
        {
            var prefab = new GameObject(Path.GetFileName(path), true);
            prefabs[path] = prefab;
            return prefab;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(GameObject));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (prefabs.TryGetValue(path, out GameObject prefab))
            {
                return systemTypeInstance.IsAssignableFrom(typeof(GameObject)) ? prefab : prefab.GetComponent(systemTypeInstance);
            }
            string key = systemTypeInstance.FullName + ":" + path;
            // A missing path still gets a placeholder here, where Unity's Resources.Load returns
            // null.
            if (!cache.TryGetValue(key, out Object asset) || asset == null)
            {
                asset = Placeholder.Create(systemTypeInstance, Path.GetFileName(path));
                cache[key] = asset;
            }
            return asset;
        }

        internal static void ClearCache()
        {
            cache.Clear();
            prefabs.Clear();
        }
    }

    internal static class Placeholder
    {
        // A blank asset: a GameObject (or a component on one) outside every scene, a blank Sprite, or a new empty object.
        internal static Object Create(Type type, string name)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return new GameObject(name, true);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return new GameObject(name, true).AddComponent(type);
            }
            if (type == typeof(Sprite))
            {
                var sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f), 100f);
                sprite.name = name;
                return sprite;
            }
            var obj = (Object)Activator.CreateInstance(type, true);
            obj.name = name;
            return obj;
        }
    }
}
