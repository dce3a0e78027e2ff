// Stand-in for Xamarin.Essentials' device APIs as the app uses them: the platform (Android, like the phone
// stand-in), the network as the phone's switch sets it, the screen, haptics and the main thread.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => PhoneBridge.NetworkOn ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }

    public enum HapticFeedbackType
    {
        Click,
        LongPress
    }

    /// <summary>
    /// The phone stand-in has nothing to vibrate.
    /// </summary>
    public static class HapticFeedback
    {
        public static void Perform(HapticFeedbackType type = HapticFeedbackType.Click)
        {
        }
    }

    /// <summary>
    /// Runs the action at once, on the caller's thread.
    /// </summary>
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => action();
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
