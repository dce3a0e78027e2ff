using System;
using System.Collections.Generic;
using System.Linq;

namespace JalviFen
{
    /// <summary>
    /// One switching time of a night. Time counts from Sunday 00:00 of the week.
    /// </summary>
    public class NightEdge
    {
        public TimeSpan Time { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// What the machine does on one day of the week: switch on at Start, off at Stop.
    /// </summary>
    public class Night
    {
        public NightEdge Start { get; set; }
        public NightEdge Stop { get; set; }
    }

    public static class NightExtensions
    {
        private const int DAYS_A_WEEK = 7;

        /// <summary>
        /// The week as seven nights, Sunday first. Day d takes its times from the first timer
        /// that has day d on (with enabledOnly, the first enabled one); a day of no timer is a
        /// night with both edges off. A stop earlier than the start falls on the next day, and
        /// Saturday's wraps round to Sunday of the same week.
        /// </summary>
        public static IEnumerable<Night> ToNights(this IEnumerable<TimerModel> timers, bool enabledOnly)
        {
            var nights = new List<Night>();
            for (int day = 0; day < DAYS_A_WEEK; day++)
            {
                TimeSpan dayStart = TimeSpan.FromDays(day);
                TimerModel timer = timers.FirstOrDefault(t => (t.Enabled || !enabledOnly) && t.WeekDays[day].IsOn);
                if (timer == null)
                {
                    nights.Add(new Night
                    {
                        Start = new NightEdge { Time = dayStart, Enabled = false },
                        Stop = new NightEdge { Time = dayStart, Enabled = false }
                    });
                    continue;
                }

                TimeSpan stop = dayStart + timer.StopTime;
                if (timer.StartEnabled && timer.StopEnabled && timer.StopTime < timer.StartTime)
                {
                    stop = day == DAYS_A_WEEK - 1 ? timer.StopTime : stop + TimeSpan.FromDays(1);
                }
                nights.Add(new Night
                {
                    Start = new NightEdge { Time = dayStart + timer.StartTime, Enabled = timer.StartEnabled },
                    Stop = new NightEdge { Time = stop, Enabled = timer.StopEnabled }
                });
            }
            return nights;
        }
    }
}
