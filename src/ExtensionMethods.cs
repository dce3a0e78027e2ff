/*
 * Time elapsed since midnight of this week's Sunday, where the Sunday is counted from today and
 * not from the given date.
 */
using System;

namespace JalviFen
{
    public static class ExtensionMethods
    {
        public static uint SecondsSinceSunday(this DateTime dateTime)
        {
            // DayOfWeek counts Sunday as 0, so on a Wednesday at 01:00 the result is 3×86400+3600
            // = 262800. An earlier date gives a negative value, and the conversion throws.
            return Convert.ToUInt32((dateTime - DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek)).TotalSeconds);
        }

        public static UInt16 MinutesSinceSunday(this DateTime dateTime)
        {
            // A full week is 10080 minutes, which fits in UInt16.
            return Convert.ToUInt16((dateTime - DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek)).TotalMinutes);
        }

    }
}
