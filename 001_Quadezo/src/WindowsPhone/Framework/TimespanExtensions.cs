/*
 * Formats time values as clock strings separated by colons or dots.
 */
using System;
using System.Runtime.Serialization.Json;

namespace Quadezo.WindowsPhone.Framework
{
    public static class TimespanExtensions
    {
        /// <summary>
        /// Formats timespan to display hours, minutes and seconds
        /// Such as 04:34:12
        /// </summary>
        /// <param name="time"></param>
        /// <param name="is_24"></param>
        /// <returns></returns>
        public static string ToFormatedString(this TimeSpan time, bool is_24 = true)
        {
            if (is_24)
            {
                return string.Format("{0}:{1}:{2}",
                    time.Hours >= 10 ? time.Hours.ToString() : "0" + time.Hours,
                    time.Minutes >= 10 ? time.Minutes.ToString() : "0" + time.Minutes,
                    time.Seconds >= 10 ? time.Seconds.ToString() : "0" + time.Seconds,
                    time.Milliseconds >= 10 ? time.Milliseconds.ToString() : "0" + time.Milliseconds);
            }
            else
                return string.Format("{0}:{1}:{2}",
                    time.Hours % 12 == 0 ? "12" : (time.Hours % 12).ToString("00"),
                    time.Minutes >= 10 ? time.Minutes.ToString() : "0" + time.Minutes,
                    time.Seconds >= 10 ? time.Seconds.ToString() : "0" + time.Seconds,
                    time.Milliseconds >= 10 ? time.Milliseconds.ToString() : "0" + time.Milliseconds);
        }

        /// <summary>
        /// ToShortTimeString follows the current culture, so the part before the first dot depends
        /// on it. A value with 7 ms ends in '.07', and one with 123 ms ends in '.123'.
        /// </summary>
        public static string ToFormatedString(this DateTime date)
        {
            // Seconds and milliseconds are padded to two digits at least, so 5 seconds shows as ".05".
            return date.ToShortTimeString() + "." + date.TimeOfDay.Seconds.ToString("00") + "." + date.TimeOfDay.Milliseconds.ToString("00");
        }
    }
}
