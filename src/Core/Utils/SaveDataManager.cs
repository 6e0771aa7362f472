/*
 * Wraps PlayerPrefs for values kept across runs, storing longs as invariant-culture text because
 * PlayerPrefs has no long type, and gives the current time in Unix seconds for the stored
 * timestamps.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// Values kept across runs, over PlayerPrefs.
    /// </summary>
    public static class SaveDataManager
    {
        public static string GetString(string key, string defaultValue)
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public static long GetLong(string key, long defaultValue)
        {
            // A null default tells a missing key apart from a stored value; stored text that is
            // not a number makes long.Parse throw.
            string value = PlayerPrefs.GetString(key, null);
            return value != null ? long.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetLong(string key, long value)
        {
            // The invariant culture matches the parsing in GetLong.
            PlayerPrefs.SetString(key, value.ToString(CultureInfo.InvariantCulture));
        }
    }

    public static class Date
    {
        /// <summary>
        /// Seconds since 1970 (UTC).
        /// </summary>
        public static long GetEpochTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
