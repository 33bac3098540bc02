using System;
using System.Collections;
using PFExtensions;
using UnityEngine;

/// <summary>
/// Extension methods used across the game without a namespace import: delayed calls on a
/// MonoBehaviour and the time texts of a timestamp.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Calls action after the given number of frames, on the behaviour's coroutines.
    /// </summary>
    public static void InvokeAfterWaitFrame(this MonoBehaviour behaviour, Action action, int frames = 1)
    {
        behaviour.StartCoroutine(WaitFrames(action, frames));
    }

    /// <summary>
    /// Calls action after delay seconds of game time, on the behaviour's coroutines.
    /// </summary>
    public static void Invoke(this MonoBehaviour behaviour, float delay, Action action)
    {
        behaviour.StartCoroutine(WaitSeconds(action, delay));
    }

    public static DateTime GetUtcDateTime(this int timestamp)
    {
        return PFExtension.GetUtcDateTime(timestamp);
    }

    /// <summary>
    /// A duration in seconds as hours (all of them), minutes and seconds, in the locale's format.
    /// </summary>
    public static string GetHourMinSecStr(this int seconds)
    {
        TimeSpan time = TimeSpan.FromSeconds(seconds);
        return string.Format(LocaleData.instance.commonHourMinSecFormat, time.Days * 24 + time.Hours, time.Minutes, time.Seconds);
    }

    /// <summary>
    /// A duration in seconds as days and hours, in the locale's format.
    /// </summary>
    public static string GetDayStr(this int seconds)
    {
        TimeSpan time = TimeSpan.FromSeconds(seconds);
        return string.Format(LocaleData.instance.commonDayHourFormat, time.Days, time.Hours);
    }

    private static IEnumerator WaitFrames(Action action, int frames)
    {
        for (int i = 0; i < frames; i++)
            yield return null;
        action();
    }

    private static IEnumerator WaitSeconds(Action action, float delay)
    {
        yield return new WaitForSeconds(delay);
        action();
    }
}
