using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Measures how long the scenes and the start-up take: a tracking starts under a key, each step
/// logs the seconds since that start, and the finish logs the total. Lines made before Load (the
/// start-up runs before the player id is known) wait and are written by Load.
/// </summary>
public class DebugLogger : MonoBehaviour
{
    private static readonly Dictionary<string, float> startTimes = new Dictionary<string, float>();
    private static readonly List<string> waitingLines = new List<string>();
    private static bool isLoaded;

    public static void StartTracking(string key)
    {
        startTimes[key] = Time.realtimeSinceStartup;
    }

    public static void StepTracking(string key, string step)
    {
        float start;
        if (startTimes.TryGetValue(key, out start))
            Write(string.Format("Tracking {0}/{1}: {2:0.000} s", key, step, Time.realtimeSinceStartup - start));
    }

    public static void FinishTracking(string key)
    {
        float start;
        if (startTimes.TryGetValue(key, out start))
        {
            Write(string.Format("Tracking {0} finished: {1:0.000} s", key, Time.realtimeSinceStartup - start));
            startTimes.Remove(key);
        }
    }

    public void Load()
    {
        isLoaded = true;
        foreach (var line in waitingLines)
            Debug.Log(line);
        waitingLines.Clear();
    }

    private static void Write(string line)
    {
        if (isLoaded)
            Debug.Log(line);
        else
            waitingLines.Add(line);
    }
}
