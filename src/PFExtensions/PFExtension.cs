using System;
using System.Collections.Generic;

namespace PFExtensions
{
    /// <summary>
    /// Time helpers on unix timestamps (whole seconds, UTC) and small list helpers.
    /// </summary>
    public static class PFExtension
    {
        public const int SECONDS_IN_DAY = 86400;

        /// <summary>
        /// Local hours between which a notification may be shown; a time outside them moves to
        /// NOTIFICATION_FIRST_HOUR of the next morning.
        /// </summary>
        public const int NOTIFICATION_FIRST_HOUR = 9;
        public const int NOTIFICATION_LAST_HOUR = 22;

        public static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static int GetTimestamp()
        {
            return (int)(DateTime.UtcNow - UNIX_EPOCH).TotalSeconds;
        }

        /// <summary>
        /// The number of the current UTC day since the epoch.
        /// </summary>
        public static int GetDay()
        {
            return GetTimestamp() / SECONDS_IN_DAY;
        }

        /// <summary>
        /// The timestamp of the start (00:00 UTC) of the current day.
        /// </summary>
        public static int GetDatestamp()
        {
            return GetDay() * SECONDS_IN_DAY;
        }

        public static DateTime GetUtcDateTime(int timestamp)
        {
            return UNIX_EPOCH.AddSeconds(timestamp);
        }

        /// <summary>
        /// Keeps a notification time out of the night: a time before NOTIFICATION_FIRST_HOUR or
        /// from NOTIFICATION_LAST_HOUR on (local time) is moved to NOTIFICATION_FIRST_HOUR of the
        /// following morning.
        /// </summary>
        public static int ShiftToNextDay(int timestamp)
        {
            DateTime local = GetUtcDateTime(timestamp).ToLocalTime();
            if (local.Hour >= NOTIFICATION_FIRST_HOUR && local.Hour < NOTIFICATION_LAST_HOUR)
                return timestamp;

            DateTime morning = local.Date.AddHours(NOTIFICATION_FIRST_HOUR);
            if (local.Hour >= NOTIFICATION_LAST_HOUR)
                morning = morning.AddDays(1);
            return (int)(morning.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
        }

        /// <summary>
        /// Moves item to the front of the list when the list holds it.
        /// </summary>
        public static void SetToFirst<T>(List<T> list, T item)
        {
            if (list.Remove(item))
                list.Insert(0, item);
        }

        /// <summary>
        /// Moves whichever ids of a tower line the list holds to the front.
        /// </summary>
        public static void SetToFirst(List<int> list, int[] items)
        {
            foreach (int item in items)
                SetToFirst(list, item);
        }
    }
}
