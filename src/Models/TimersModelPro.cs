/*
 * Defines a bindable model for one schedule slot, raising property change through SetProperty on
 * each setter. It holds the editor-facing fields (name, times, enabled flags, fan, temperature and
 * volume settings) beside the per-day lists of active days, start and stop masks, and start and
 * stop frames.
 */
using System;
using System.Collections.Generic;
using JalviFen.Extensions;

namespace JalviFen
{
    /// <summary>
    /// One Pro/Breez schedule slot (TimerNumber 0..6): its week-minute frames and masks as sent to
    /// the device, the days, times and on/off settings shown in the editor. The per-day lists
    /// always hold seven entries, Sunday first.
    /// </summary>
    public class TimersModelPro : NotifyPropertyChangedExtended
    {
        private const int DAYS_A_WEEK = 7;

        private int _timerNumber;
        private string _timerName;
        private string _displayTime;
        private bool _timerEnabled;
        private bool _timerSet;
        private bool _startEnabled;
        private bool _stopEnabled;
        /// <summary>
        /// New slots start from TimerModel's default start and stop times, so both timer models
        /// begin alike.
        /// </summary>
        private TimeSpan _startTime = TimerModel.DefaultStartTime;
        private TimeSpan _stopTime = TimerModel.DefaultStopTime;
        private int _volume;
        private int _onFanSpeed;
        private int _onTempThreshold;
        private int _wakeupMinutes;
        private int _offFanSpeed;
        private int _offTempThreshold;
        /// <summary>
        /// Each list starts with seven entries, all false or 0. Changing an element in place does
        /// not pass through a setter, so no change is raised for it. Raising a change requires
        /// assigning a list.
        /// </summary>
        private List<bool> _activeDays = new List<bool>(new bool[DAYS_A_WEEK]);
        private List<bool> _startMask = new List<bool>(new bool[DAYS_A_WEEK]);
        private List<bool> _stopMask = new List<bool>(new bool[DAYS_A_WEEK]);
        private List<ushort> _startTimerFrame = new List<ushort>(new ushort[DAYS_A_WEEK]);
        private List<ushort> _stopTimerFrame = new List<ushort>(new ushort[DAYS_A_WEEK]);

        public int TimerNumber
        {
            get => _timerNumber;
            set => SetProperty(ref _timerNumber, value);
        }

        public string TimerName
        {
            get => _timerName;
            set => SetProperty(ref _timerName, value);
        }

        public string DisplayTime
        {
            get => _displayTime;
            set => SetProperty(ref _displayTime, value);
        }

        public bool TimerEnabled
        {
            get => _timerEnabled;
            set => SetProperty(ref _timerEnabled, value);
        }

        public bool TimerSet
        {
            get => _timerSet;
            set => SetProperty(ref _timerSet, value);
        }

        public bool StartEnabled
        {
            get => _startEnabled;
            set => SetProperty(ref _startEnabled, value);
        }

        public bool StopEnabled
        {
            get => _stopEnabled;
            set => SetProperty(ref _stopEnabled, value);
        }

        public TimeSpan StartTime
        {
            get => _startTime;
            set => SetProperty(ref _startTime, value);
        }

        public TimeSpan StopTime
        {
            get => _stopTime;
            set => SetProperty(ref _stopTime, value);
        }

        public int Volume
        {
            get => _volume;
            set => SetProperty(ref _volume, value);
        }

        public int OnFanSpeed
        {
            get => _onFanSpeed;
            set => SetProperty(ref _onFanSpeed, value);
        }

        public int OnTempThreshold
        {
            get => _onTempThreshold;
            set => SetProperty(ref _onTempThreshold, value);
        }

        public int WakeupMinutes
        {
            get => _wakeupMinutes;
            set => SetProperty(ref _wakeupMinutes, value);
        }

        public int OffFanSpeed
        {
            get => _offFanSpeed;
            set => SetProperty(ref _offFanSpeed, value);
        }

        public int OffTempThreshold
        {
            get => _offTempThreshold;
            set => SetProperty(ref _offTempThreshold, value);
        }

        /// <summary>
        /// The setter stores whatever list it is given, so keeping exactly seven entries, Sunday
        /// first, is up to the caller.
        /// </summary>
        public List<bool> ActiveDays
        {
            get => _activeDays;
            set => SetProperty(ref _activeDays, value);
        }

        public List<bool> StartMask
        {
            get => _startMask;
            set => SetProperty(ref _startMask, value);
        }

        public List<bool> StopMask
        {
            get => _stopMask;
            set => SetProperty(ref _stopMask, value);
        }

        /// <summary>
        /// A minute of the week fits a ushort. Monday 07:30 is 1 * 1440 + 7 * 60 + 30 = 1890, and
        /// the largest value, Saturday 23:59, is 10079.
        /// </summary>
        public List<ushort> StartTimerFrame
        {
            get => _startTimerFrame;
            set => SetProperty(ref _startTimerFrame, value);
        }

        public List<ushort> StopTimerFrame
        {
            get => _stopTimerFrame;
            set => SetProperty(ref _stopTimerFrame, value);
        }
    }
}
