/*
 * These tests check two helpers from JalviFen.Core.Helpers directly. ToNights expands weekly
 * TimerModel entries into seven per-night start and stop times. ToPosixTimeZone.Convert writes a
 * TimeZoneInfo as a POSIX TZ string. Both are given inputs built in the test, with no phone or
 * device.
 */
using System;
using System.Linq;
using JalviFen.Core.Helpers;
using Xunit;

namespace JalviFen.Tests
{
    /// <summary>The rules the scheduler and the auto-time job rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void ToNightsGivesSevenNightsFromAWeekOfTimers()
        {
            // This timer is on for days 1 and 6, from 22:00 until 06:30, so its stop time falls on
            // the following day.
            var timer = new TimerModel { Enabled = true, StartEnabled = true, StopEnabled = true, StartTime = new TimeSpan(22, 0, 0), StopTime = new TimeSpan(6, 30, 0) };
            timer.WeekDays[1].IsOn = true;
            timer.WeekDays[6].IsOn = true;
            var disabled = new TimerModel { Enabled = false, StartEnabled = true, StartTime = new TimeSpan(20, 0, 0) };
            disabled.WeekDays[3].IsOn = true;

            // The disabled timer claims day 3, so night 3 shows whether a disabled timer's start
            // still counts.
            var nights = new[] { timer, disabled }.ToNights(true).ToList();

            Assert.Equal(7, nights.Count);
            // Night 1's times are counted from the start of the first night. Its start is 1 day +
            // 22 h = 46 h, and its stop is moved to the next day, 2 days + 6.5 h = 54.5 h.
            Assert.Equal(TimeSpan.FromDays(1) + new TimeSpan(22, 0, 0), nights[1].Start.Time);
            Assert.Equal(TimeSpan.FromDays(2) + new TimeSpan(6, 30, 0), nights[1].Stop.Time);
            Assert.True(nights[1].Start.Enabled && nights[1].Stop.Enabled);
            Assert.False(nights[3].Start.Enabled);
            // Night 0 has no timer, so both its start and its stop must come back disabled.
            Assert.False(nights[0].Start.Enabled || nights[0].Stop.Enabled);
        }

        [Fact]
        public void PosixTimeZoneWithAndWithoutDaylightSaving()
        {
            // The rule adds one hour of daylight saving. It starts at 02:00 on the second Sunday
            // of March and ends at 02:00 on the first Sunday of November, for all dates.
            var rule = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue.Date, DateTime.MaxValue.Date, TimeSpan.FromHours(1),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 2, DayOfWeek.Sunday),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 11, 1, DayOfWeek.Sunday));
            var eastern = TimeZoneInfo.CreateCustomTimeZone("Test Eastern", TimeSpan.FromHours(-5), "Eastern", "EST", "EDT", new[] { rule });
            var tokyo = TimeZoneInfo.CreateCustomTimeZone("Test Tokyo", TimeSpan.FromHours(9), "Tokyo", "JST");

            // POSIX TZ strings flip the sign of the UTC offset, so UTC-5 becomes "5" and UTC+9
            // becomes "-9". Mm.w.0 means week w of month m, on Sunday. Transitions at 02:00 are
            // the POSIX default, so no time follows the rules. Tokyo has no adjustment rule, so
            // its string has no daylight part.
            Assert.Equal("EST5EDT,M3.2.0,M11.1.0", ToPosixTimeZone.Convert(eastern));
            Assert.Equal("JST-9", ToPosixTimeZone.Convert(tokyo));
        }
    }
}
