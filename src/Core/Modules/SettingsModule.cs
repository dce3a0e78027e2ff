/*
 * Each property reads and writes Xamarin.Essentials Preferences under a key equal to its own name,
 * so renaming a property loses the value already stored under the old name. Each getter supplies
 * the default returned until a value is first set.
 */
using Xamarin.Essentials;

namespace JalviFen.Core.Modules
{
    /// <summary>
    /// The app's own settings, kept in Preferences. The JSON settings read as null while nothing
    /// was saved, so their readers fall back to their empty defaults.
    /// </summary>
    public static class SettingsModule
    {
        public static string LastConnectedDevice
        {
            get => Preferences.Get(nameof(LastConnectedDevice), (string)null);
            set => Preferences.Set(nameof(LastConnectedDevice), value);
        }

        public static string CoupledDevices
        {
            get => Preferences.Get(nameof(CoupledDevices), (string)null);
            set => Preferences.Set(nameof(CoupledDevices), value);
        }

        public static string CalibrationData
        {
            get => Preferences.Get(nameof(CalibrationData), (string)null);
            set => Preferences.Set(nameof(CalibrationData), value);
        }

        public static int ConnectionCount
        {
            // Starts at 0 until a count is first stored.
            get => Preferences.Get(nameof(ConnectionCount), 0);
            set => Preferences.Set(nameof(ConnectionCount), value);
        }

        public static bool PromptforAppReview
        {
            // Reads true until something stores false, so the review prompt stays enabled by
            // default.
            get => Preferences.Get(nameof(PromptforAppReview), true);
            set => Preferences.Set(nameof(PromptforAppReview), value);
        }

        public static bool TemperatureCelcius
        {
            // Reads false until set, so Celsius is off by default.
            get => Preferences.Get(nameof(TemperatureCelcius), false);
            set => Preferences.Set(nameof(TemperatureCelcius), value);
        }
    }
}
