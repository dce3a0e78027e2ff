using System;
using System.Collections.ObjectModel;
using System.Linq;
using JalviFen.Enums;
using Newtonsoft.Json;
using static JalviFen.Modules.BluetoothModule;

namespace JalviFen
{
    /// <summary>
    /// Rebuilds the weekly timers from the device's schedule frames. The on and off frames arrive
    /// one at a time and each builds a new manager, so the latest frame of each kind is kept here
    /// and every build uses both: the days with the same on/off times make one timer, in day
    /// order, Sunday first.
    /// </summary>
    public class TimersManager
    {
        private const int DAYS_A_WEEK = 7;
        private const int MINUTES_A_DAY = 1440;

        private static readonly object framesLock = new object();
        private static ScheduleResponseFrameObject onFrame;
        private static ScheduleResponseFrameObject offFrame;

        public ObservableCollection<TimerModel> Timers { get; } = new ObservableCollection<TimerModel>();

        public TimersManager(ScheduleResponseFrameObject scheduleResponseFrame)
        {
            ScheduleResponseFrameObject on, off;
            lock (framesLock)
            {
                if (scheduleResponseFrame.Command == BluegigaResponseCommand.SendOffSchedule)
                {
                    offFrame = scheduleResponseFrame;
                }
                else
                {
                    onFrame = scheduleResponseFrame;
                }
                on = onFrame;
                off = offFrame;
            }

            for (int day = 0; day < DAYS_A_WEEK; day++)
            {
                bool startEnabled = IsDayOn(on, day);
                bool stopEnabled = IsDayOn(off, day);
                if (!startEnabled && !stopEnabled)
                {
                    continue;
                }
                // Offsets count minutes from Sunday 00:00; a stop may lie in the next day (or, on
                // Saturday, wrap to Sunday), so only the minute of the day is kept.
                TimeSpan startTime = startEnabled ? TimeSpan.FromMinutes(on.Timers[day] % MINUTES_A_DAY) : TimerModel.DefaultStartTime;
                TimeSpan stopTime = stopEnabled ? TimeSpan.FromMinutes(off.Timers[day] % MINUTES_A_DAY) : TimerModel.DefaultStopTime;

                TimerModel timer = Timers.FirstOrDefault(t => t.StartEnabled == startEnabled && t.StopEnabled == stopEnabled
                                                              && t.StartTime == startTime && t.StopTime == stopTime);
                if (timer == null)
                {
                    timer = new TimerModel
                    {
                        Name = $"Timer {Timers.Count + 1}",
                        Enabled = true,
                        EverEnabled = true,
                        StartEnabled = startEnabled,
                        ShowStartTime = startEnabled,
                        StopEnabled = stopEnabled,
                        ShowStopTime = stopEnabled,
                        StartTime = startTime,
                        StopTime = stopTime
                    };
                    Timers.Add(timer);
                }
                timer.WeekDays[day].IsOn = true;
                timer.WeekDays[day].IsSelected = true;
            }
        }

        private static bool IsDayOn(ScheduleResponseFrameObject frame, int day)
        {
            return frame?.Timers != null && frame.Timers.Length > day && ((frame.TimerEnableMask >> day) & 1) == 1;
        }

        /// <summary>
        /// The timers as JSON, in the form TimerJsonConverter reads back.
        /// </summary>
        public string ReturnBackupJsonTimers()
        {
            return JsonConvert.SerializeObject(Timers);
        }
    }
}
