namespace JalviFen.Enums
{
    /// <summary>
    /// First byte of every frame written to the command characteristic (BottomLed also prefixes
    /// OTA data frames, beside the 0x01, 0x02 and 0x03 OTA control writes).
    /// </summary>
    public enum BluegigaCommand : byte
    {
        MotorSpeed = 0x01,
        MotorEnabled = 0x02,
        ToneSelection = 0x03,
        BottomLed = 0x04,
        Timer = 0x05,
        Password = 0x06,
        SyncTime = 0x07,
        UpdateStatus = 0x08,
        SetOnTimers = 0x09,
        SetOffTimers = 0x0A,
        ScheduleRequest = 0x0B,
        SetFadeOnTime = 0x0C,
        SetFadeOffTime = 0x0D,
        FadeRequest = 0x0E,
        Nightlight = 0x0F,
        SetProFade = 0x10,
        SetRealTime = 0x11,
        SetTimeZone = 0x12,
        SetTimeZone2 = 0x13,
        SetSmartPlugMode = 0x14,
        RequestOtherSettings = 0x15,
        FanSpeed = 0x16,
        FanEnabled = 0x17,
        AutoTempEnabled = 0x18,
        AutoTempThreshold = 0x19,
        EnableLastPowerState = 0x1A,
    }

    /// <summary>
    /// First byte of every frame notified on the response characteristic.
    /// </summary>
    public enum BluegigaResponseCommand : byte
    {
        SendOnSchedule = 0x01,
        SendOffSchedule = 0x02,
        SendFadeSettings = 0x03,
        SendCapSettings = 0x04,
        SendOtherSettings = 0x05,
        SendTemperature = 0x06,
        SendOTAIndex = 0x07,
        SendOTAFailed = 0x08,
    }

    /// <summary>
    /// Stored as numbers in the coupled-device records; the names are shown and sent.
    /// </summary>
    public enum Products
    {
        Unknown,
        Original,
        Pro,
        Button,
        Breez,
        Moon,
    }

    /// <summary>
    /// V0 is "not known yet"; the advertised flags carry the version minus one.
    /// </summary>
    public enum FirmwareVersions
    {
        V0,
        V1,
        V2,
        V3,
        V4,
        V5,
        V6,
        V7,
    }

    public enum ConnectionState
    {
        Disconnected,
        Scanning,
        Connecting,
        Connected,
    }

    public enum ScanningState
    {
        NotScanning,
        Scanning,
    }

    public enum CalibrationState
    {
        Idle,
        Disabled,
        Starting,
        WaitingForOff,
        DelayAtOff,
        SampleAtOff,
        WaitingForOn,
        WaitingForSpeed1,
        DelayAtSpeed1,
        SampleAtSpeed1,
        WaitingForSpeed2,
        DelayAtSpeed2,
        SampleAtSpeed2,
        Finishing,
    }

    public enum LightState
    {
        Off,
        Low,
        Medium,
        High,
        NightMode,
    }

    /// <summary>
    /// Button status tone values beyond the six tones the app cycles through (0 to 5).
    /// </summary>
    public enum ButtonTones
    {
        Bluetooth = 6,
    }

    /// <summary>
    /// Week days as indexes of a timer's active days, Sunday first.
    /// </summary>
    public enum TimerIndex
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
    }
}
