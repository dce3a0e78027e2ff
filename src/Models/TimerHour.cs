namespace JalviFen
{
    /// <summary>
    /// One row of the stop timer's hour picker; padding rows are drawn in "Transparent".
    /// </summary>
    public class TimerHour
    {
        public string HourText { get; set; }
        public string HourTextColor { get; set; }
    }

    /// <summary>
    /// One row of the stop timer's minute picker.
    /// </summary>
    public class TimerMinute
    {
        public string MinuteText { get; set; }
        public string MinuteTextColor { get; set; }
    }
}
