using System;
using System.Collections.Generic;
using System.Linq;
using JalviFen.Extensions;

namespace JalviFen
{
    /// <summary>
    /// One weekly on/off timer of the scheduler: a start and a stop time of day, each switched
    /// on on its own, for the week days that are on. A new timer holds seven days, Sunday first,
    /// so JSON read into it appends the saved days after them (see TimerJsonConverter).
    /// </summary>
    public class TimerModel : NotifyPropertyChangedExtended
    {
        public const int DAYS_A_WEEK = 7;
        public static readonly TimeSpan DefaultStartTime = new TimeSpan(22, 0, 0);
        public static readonly TimeSpan DefaultStopTime = new TimeSpan(6, 0, 0);

        private string _name;
        private bool _enabled;
        private bool _everEnabled;
        private bool _startEnabled;
        private bool _stopEnabled;
        private bool _showStartTime;
        private bool _showStopTime;
        private TimeSpan _startTime = DefaultStartTime;
        private TimeSpan _stopTime = DefaultStopTime;
        private Action<TimerModel> _verifyFadeDelta;

        public string Id { get; set; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        public bool EverEnabled
        {
            get => _everEnabled;
            set => SetProperty(ref _everEnabled, value);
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

        public bool ShowStartTime
        {
            get => _showStartTime;
            set => SetProperty(ref _showStartTime, value);
        }

        public bool ShowStopTime
        {
            get => _showStopTime;
            set => SetProperty(ref _showStopTime, value);
        }

        /// <summary>
        /// Changing either time runs the action given to SetVerifyFadeDelta.
        /// </summary>
        public TimeSpan StartTime
        {
            get => _startTime;
            set
            {
                if (SetProperty(ref _startTime, value))
                {
                    _verifyFadeDelta?.Invoke(this);
                }
            }
        }

        public TimeSpan StopTime
        {
            get => _stopTime;
            set
            {
                if (SetProperty(ref _stopTime, value))
                {
                    _verifyFadeDelta?.Invoke(this);
                }
            }
        }

        public List<WeekDayModel> WeekDays { get; }

        public TimerModel()
        {
            Id = Guid.NewGuid().ToString();
            WeekDays = Enumerable.Range(0, DAYS_A_WEEK).Select(i => new WeekDayModel(i)).ToList();
        }

        /// <summary>
        /// Copies the timer with seven fresh days that take the first seven days' states.
        /// </summary>
        public TimerModel(TimerModel timer) : this()
        {
            Id = timer.Id;
            Name = timer.Name;
            Enabled = timer.Enabled;
            EverEnabled = timer.EverEnabled;
            StartEnabled = timer.StartEnabled;
            StopEnabled = timer.StopEnabled;
            ShowStartTime = timer.ShowStartTime;
            ShowStopTime = timer.ShowStopTime;
            StartTime = timer.StartTime;
            StopTime = timer.StopTime;
            for (int i = 0; i < DAYS_A_WEEK; i++)
            {
                WeekDays[i].IsOn = timer.WeekDays[i].IsOn;
                WeekDays[i].IsSelected = timer.WeekDays[i].IsSelected;
            }
        }

        public void SetVerifyFadeDelta(Action<TimerModel> verifyFadeDelta)
        {
            _verifyFadeDelta = verifyFadeDelta;
        }
    }

    /// <summary>
    /// One day of a timer; WeekDayIndex 0 is Sunday. The Id is unique across all timers.
    /// </summary>
    public class WeekDayModel : NotifyPropertyChangedExtended
    {
        private bool _isOn;
        private bool _isSelected;

        public string Id { get; set; } = Guid.NewGuid().ToString();

        public int WeekDayIndex { get; set; }

        public bool IsOn
        {
            get => _isOn;
            set => SetProperty(ref _isOn, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public WeekDayModel()
        {
        }

        public WeekDayModel(int weekDayIndex)
        {
            WeekDayIndex = weekDayIndex;
        }
    }
}
