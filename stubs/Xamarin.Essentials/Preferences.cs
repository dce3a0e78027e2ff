// Stand-in for Xamarin.Essentials' Preferences: the app's settings, kept in DataFolder/preferences.json so
// they outlive a restart.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Every type is stored as invariant-culture text, and typed reads convert it back; when the
    /// text does not convert, the read gives defaultValue, so "abc" read as an int gives
    /// defaultValue.
    /// </summary>
    public static class Preferences
    {
        static readonly KeptValues kept = new KeptValues("preferences.json");

        public static string Get(string key, string defaultValue) => kept.TryGet(key, out var value) ? value : defaultValue;

        public static bool Get(string key, bool defaultValue) => GetValue(key, defaultValue);

        public static int Get(string key, int defaultValue) => GetValue(key, defaultValue);

        /// <summary>
        /// A null value removes the key, as on the phone.
        /// </summary>
        public static void Set(string key, string value)
        {
            if (value == null)
            {
                kept.Remove(key);
            }
            else
            {
                kept.Set(key, value);
            }
        }

        public static void Set(string key, bool value) => SetValue(key, value);

        public static void Set(string key, int value) => SetValue(key, value);

        static T GetValue<T>(string key, T defaultValue)
        {
            if (!kept.TryGet(key, out var text))
            {
                return defaultValue;
            }
            try
            {
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                return defaultValue;
            }
        }

        static void SetValue<T>(string key, T value) where T : IConvertible
        {
            kept.Set(key, value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
