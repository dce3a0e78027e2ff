using System;
using System.Linq;
using System.Text;

namespace JalviFen.Core.Helpers
{
    /// <summary>
    /// Writes a time zone as a POSIX TZ string, e.g. "EST5EDT,M3.2.0,M11.1.0": the standard name
    /// and its offset (hours west of UTC, so east is negative), then, for a zone with daylight
    /// saving this year, the daylight name, its offset when not one hour ahead, and the day and
    /// local time (when not 02:00) it starts and ends.
    /// </summary>
    public static class ToPosixTimeZone
    {
        public static string Convert(TimeZoneInfo timeZone)
        {
            int year = DateTime.UtcNow.Year;
            DateTime? start = FindTransition(timeZone, year, true);
            DateTime? end = FindTransition(timeZone, year, false);

            var posix = new StringBuilder();
            if (start == null || end == null)
            {
                TimeSpan offset = timeZone.GetUtcOffset(DateTime.UtcNow);
                posix.Append(Abbreviation(timeZone.StandardName, "STD")).Append(Offset(offset));
                return posix.ToString();
            }

            TimeSpan standardOffset = timeZone.GetUtcOffset(start.Value.AddMinutes(-1));
            TimeSpan daylightOffset = timeZone.GetUtcOffset(start.Value);
            posix.Append(Abbreviation(timeZone.StandardName, "STD")).Append(Offset(standardOffset));
            posix.Append(Abbreviation(timeZone.DaylightName, "DST"));
            if (daylightOffset - standardOffset != TimeSpan.FromHours(1))
            {
                posix.Append(Offset(daylightOffset));
            }
            // POSIX gives the start in local standard time and the end in local daylight time.
            posix.Append(',').Append(Rule(start.Value + standardOffset));
            posix.Append(',').Append(Rule(end.Value + daylightOffset));
            return posix.ToString();
        }

        /// <summary>
        /// The UTC minute of this year at which daylight saving starts (or ends), if it does.
        /// </summary>
        private static DateTime? FindTransition(TimeZoneInfo timeZone, int year, bool toDaylight)
        {
            var day = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            while (day.Year == year)
            {
                DateTime next = day.AddDays(1);
                if (timeZone.IsDaylightSavingTime(day) != toDaylight && timeZone.IsDaylightSavingTime(next) == toDaylight)
                {
                    // Halve the day down to the first minute on the new side.
                    DateTime before = day, after = next;
                    while ((after - before).TotalMinutes > 1)
                    {
                        DateTime middle = before.AddMinutes(Math.Floor((after - before).TotalMinutes / 2));
                        if (timeZone.IsDaylightSavingTime(middle) == toDaylight)
                        {
                            after = middle;
                        }
                        else
                        {
                            before = middle;
                        }
                    }
                    return after;
                }
                day = next;
            }
            return null;
        }

        /// <summary>
        /// "Mm.w.d[/time]": month, week of the month (5 = the last), day of week (0 = Sunday).
        /// </summary>
        private static string Rule(DateTime local)
        {
            int week = local.Day + 7 > DateTime.DaysInMonth(local.Year, local.Month) ? 5 : (local.Day - 1) / 7 + 1;
            string rule = $"M{local.Month}.{week}.{(int)local.DayOfWeek}";
            return local.TimeOfDay == TimeSpan.FromHours(2) ? rule : rule + "/" + Time(local.TimeOfDay);
        }

        private static string Offset(TimeSpan utcOffset)
        {
            return (utcOffset > TimeSpan.Zero ? "-" : "") + Time(utcOffset.Duration());
        }

        private static string Time(TimeSpan time)
        {
            string text = ((int)time.TotalHours).ToString();
            if (time.Minutes != 0 || time.Seconds != 0)
            {
                text += ":" + time.Minutes.ToString("00");
            }
            if (time.Seconds != 0)
            {
                text += ":" + time.Seconds.ToString("00");
            }
            return text;
        }

        /// <summary>
        /// A one-word name such as "EST" as it is, else the initials of its words ("Eastern
        /// Daylight Time" gives "EDT"); fallback when that leaves fewer than three letters.
        /// </summary>
        private static string Abbreviation(string name, string fallback)
        {
            var words = (name ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string abbreviation = words.Length == 1 ? words[0] : new string(words.Select(w => w[0]).ToArray());
            abbreviation = abbreviation.ToUpperInvariant();
            return abbreviation.Length >= 3 && abbreviation.All(c => c >= 'A' && c <= 'Z') ? abbreviation : fallback;
        }
    }
}
