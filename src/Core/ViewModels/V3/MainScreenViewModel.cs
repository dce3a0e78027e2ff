/*
 * Backs the main control screen for a device reached through BluetoothModule, exposing bindable
 * state for the sound, light, fade, schedule, stop-timer, temperature and device-list panels.
 * OnNavigatedTo rebuilds the device lists, attaches BluetoothModule event handlers chosen by the
 * connected product and firmware, then writes request commands; the handlers turn the reply frames
 * into property values. UnsubscribeFromEvents detaches the handlers when the page is left or
 * destroyed. Most user commands only write a command to the device and leave the bound state
 * alone, so the screen changes when the next status or settings frame arrives. Simple schedules
 * live in Timers and are saved to the device and to local storage, guarded by the shared
 * App.IsSaving flag, while per-slot schedules live in ProTimers and are written one slot at a time
 * with WriteProSchedule.
 */
using System;


using System.Collections.ObjectModel;
using Xamarin.Forms;

using JalviFen.Modules;
using Prism.Services;
using Prism.Navigation;
using JalviFen.Enums;
using System.Linq;
using static JalviFen.Modules.BluetoothModule;
using Plugin.BLE.Abstractions.EventArgs;
using System.Threading.Tasks;
using System.Collections.Generic;
using JalviFen.Core.Modules;
using AppCenterAnalytics = Microsoft.AppCenter.Analytics.Analytics;
using Plugin.StoreReview;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using JalviFen.Core.Pages.PopUps;
using JalviFen.ViewModels;

namespace JalviFen.Core.ViewModels.V3
{
    public class MainScreenViewModel : BaseViewModel
    {
        /// <summary>
        /// Nightlight brightness bands. ReadNightLight_Old sorts a reported brightness into them:
        /// 90 and up is High, 50 and up is Medium, anything lower is Low, so a reported 60 is
        /// stored as 50.
        /// </summary>
        private const int BrightnessOff = 0;
        private const int BrightnessLow = 20;
        private const int BrightnessMed = 50;
        private const int BrightnessHigh = 90;
        private const int BrightnessPulse = 10;
        /// <summary>
        /// Whole-number bounds for the schedule editor's temperature threshold. The meters map this
        /// range onto 0..1 with (value - 60) * 0.025, so 60 gives 0, 75 gives 0.375 and 100 gives
        /// 1.
        /// </summary>
        private const int MinAutoTemp = 60;
        private const int MaxAutoTemp = 100;
        /// <summary>
        /// Float bounds that TemperatureUp and TemperatureDown check before changing the live
        /// auto-temperature threshold; MinTemp is also the offset in the AutoTempMeter formula.
        /// </summary>
        private const float MinTemp = 60;
        private const float MaxTemp = 100;

        private const int NUM_MOTOR_LEVEL_GRADATIONS = 10;
        private const int MIN_MOTOR_LEVEL = 1;
        private const int MAX_MOTOR_LEVEL = 10;

        #region [ Private Variables ]

        /// <summary>
        /// Receives the JSON text from TimersManager.ReturnBackupJsonTimers each time a schedule
        /// frame rebuilds Timers.
        /// </summary>
        private string _backupJsonTimers;
        /// <summary>
        /// Backing fields for the countdown stop timer. StartStopTimer fills them from the picker,
        /// and the Pro status handler and the Breez settings handler refresh them from the
        /// remaining seconds the device reports.
        /// </summary>
        private int progressMeter;
        private string stopTimeDisplay;
        private string countdownDisplay;
        private int selectedTimerHour;
        private int selectedTimerMin;
        private bool _isStopTimerActive;

        /// <summary>
        /// Panel flags. Each tab handler turns on one content panel (settings also opens its menu)
        /// and turns the others off, and ExpanderTapped hides or restores them around the device
        /// list.
        /// </summary>
        private bool _isSoundVisible;
        private bool _isLightVisible;
        private bool _isToneVisible;
        private bool _isSchedulerVisible;
        private bool _isTimerVisible;
        private bool _isSettingsMenuVisible;
        private bool _isSettingsVisible;

        private DelegateCommand _soundTap;
        private DelegateCommand _lightTap;
        private DelegateCommand _toneTap;
        private DelegateCommand _timerTap;
        private DelegateCommand schedulerTap;
        private DelegateCommand _settingsTap;
        private DelegateCommand _helpPrirozo;

        private DelegateCommand<object> _selectPrirozo;

        private DelegateCommand _dBView;

        private DelegateCommand _setupTap;
        private DelegateCommand _calibrateNow;
        private DelegateCommand _setupInfo;
        private DelegateCommand _backSetup;
        private DelegateCommand _infoExpand;
        private DelegateCommand _fadeOverrideTap;

        /// <summary>
        /// Last brightness band (20, 50 or 90) recorded by ReadNightLight_Old. It is kept while the
        /// light is off, so ToggleLight can switch the light back on at the same band; its default
        /// of 0 sends the first switch-on to Low.
        /// </summary>
        private byte CurrentLightlevel;
        private float lightMeter;
        private string lightLabel;
        private bool isLightEnabled;
        
        private bool _isNightMode;
        private LightState _nightLightState;

        /// <summary>
        /// ExpanderInitialSetup rebuilds both lists together from the same DisplayPrirozo objects,
        /// so a rename or discovery flag set through one list shows in the other. Only
        /// ExpanderSnoozes is reordered and shrunk on delete.
        /// </summary>
        private ObservableCollection<DisplayPrirozo> _displaySnoozes;
        private ObservableCollection<DisplayPrirozo> _expanderSnoozes = new ObservableCollection<DisplayPrirozo>();
        /// <summary>
        /// Height of the decibel row: 40 for the compact button, 80 while DBCommand shows live
        /// measurements.
        /// </summary>
        private int _dBRowHeight = 40;
        
        private bool _isInit = true;
        /// <summary>
        /// Menu bar height by platform (75 on Android, 100 elsewhere). It is set to 0 to hide the
        /// bar while a Button plays its Bluetooth tone or while the schedule editor is open, and is
        /// restored with the same platform rule.
        /// </summary>
        private int _menuBarHeight = Device.RuntimePlatform == "Android" ? 75 : 100;
        private bool _showPopUp;
        private int _schedulerTabSelected;

        

        /// <summary>
        /// The schedule frame handlers replace this collection as a whole, moving
        /// TimersCollectionChanged from the old collection to the new one each time.
        /// </summary>
        private ObservableCollection<TimerModel> _timers = new ObservableCollection<TimerModel>();


        private readonly TimersManager _timersManager;
        private readonly IPageDialogService _pageDialogService;
        // Variables for Firmware v1
        private TimeSpan _StopTimerV1;
        /// <summary>
        /// Version 1 scheduler state. IsSchedulerV1Active is read from the status frame's remaining
        /// time, and it decides whether SaveV1TimerBluetooth sends a countdown or zero.
        /// </summary>
        private bool isSchedulerV1Active;
        private bool _WeekDaysOption;
        /// <summary>
        /// Re-entry guard for adding or deleting an entry in Timers; ExecuteAddTimer and
        /// DeleteTimer both return early while it is set.
        /// </summary>
        private bool _timersIsBusy;

        // Fade settings
        private bool FadeInEnabled;
        /// <summary>
        /// FadeInValue and FadeOutValue hold the fade time last read from or written to the device;
        /// SaveTimersLocalStorage stores them alongside the timers.
        /// </summary>
        private int FadeInValue;
        private bool FadeOutEnabled;
        private int FadeOutValue;
        /// <summary>
        /// Fade override state. While the override is on, the fade time is an entry of
        /// FadeOverride.FadeTimes and the label and meter come from the same index; while it is
        /// off, the label reads "Off" and the meter is 0.
        /// </summary>
        private string fadeOverrideLabel;
        private int fadeOverrideTime;
        private bool isFadeOverrideOn;
        private float fadeOverrideMeter;
        private bool isFadeOn;
        private bool isFadeOverrideVisible;

        #endregion

        #region [ PUBLIC Data Properties ]
        //Bool for Tabbed Pages
        public bool IsSoundVisible { get { return _isSoundVisible; } set
            {
                SetProperty(ref _isSoundVisible,value);
            }
        }
        public bool IsLightVisible
        {
            get { return _isLightVisible; }
            set
            {
                SetProperty(ref _isLightVisible, value);
            }
        }
        public bool IsToneVisible
        {
            get { return _isToneVisible; }
            set
            {
                SetProperty(ref _isToneVisible, value);
            }
        }
        public bool IsSchedulerVisible
        {
            get { return _isSchedulerVisible; }
            set
            {
                SetProperty(ref _isSchedulerVisible, value);
            }
        }
        public bool IsTimerVisible
        {
            get { return _isTimerVisible; }
            set
            {
                SetProperty(ref _isTimerVisible, value);
            }
        }
        public bool IsSettingsMenuVisible
        {
            get { return _isSettingsMenuVisible; }
            set
            {
                SetProperty(ref _isSettingsMenuVisible, value);
            }
        }
        public bool IsSettingsVisible
        {
            get { return _isSettingsVisible; }
            set
            {
                SetProperty(ref _isSettingsVisible, value);
            }
        }

        /// <summary>
        /// Read from BluetoothModule on every access, so all the product and firmware checks below
        /// follow whatever device the module reports at that moment, not a value captured when the
        /// view model was built.
        /// </summary>
        public Products ConnectedProduct => BluetoothModule.Product;
        public FirmwareVersions ConnectedFirmware => BluetoothModule.FirmwareVersion;

        /// <summary>
        /// Product and firmware predicates. IsOriginal, IsPro, IsButton, IsBreez and IsMoon ignore
        /// firmware; the versioned ones need both values to match, so an Original on V7 makes
        /// IsOriginal and IsOriginalV7 true but IsProV7 false.
        /// </summary>
        public bool IsOriginal => ConnectedProduct == Products.Original;
        public bool IsOriginalV1 => ConnectedFirmware == FirmwareVersions.V1 && ConnectedProduct == Products.Original;
        public bool IsOriginalV2 => ConnectedFirmware == FirmwareVersions.V2 && ConnectedProduct == Products.Original;
        public bool IsOriginalV3 => ConnectedFirmware == FirmwareVersions.V3 && ConnectedProduct == Products.Original;
        public bool IsOriginalV4 => ConnectedFirmware == FirmwareVersions.V4 && ConnectedProduct == Products.Original;
        public bool IsOriginalV5 => ConnectedFirmware == FirmwareVersions.V5 && ConnectedProduct == Products.Original;
        public bool IsOriginalV7=> ConnectedFirmware == FirmwareVersions.V7 && ConnectedProduct == Products.Original;
        public bool IsButton => ConnectedProduct == Products.Button;
        public bool IsPro => ConnectedProduct == Products.Pro;
        /// <summary>
        /// True on V6 firmware for either the Original or the Pro product.
        /// </summary>
        public bool IsProV6 => ConnectedFirmware == FirmwareVersions.V6 && (ConnectedProduct == Products.Original || ConnectedProduct == Products.Pro);
        public bool IsProV7 => ConnectedFirmware == FirmwareVersions.V7 && (ConnectedProduct == Products.Pro);
        public bool IsBreez => ConnectedProduct == Products.Breez;
        public bool IsBreezV6 => ConnectedFirmware == FirmwareVersions.V6 && ConnectedProduct == Products.Breez;
        public bool IsBreezV7 => ConnectedFirmware == FirmwareVersions.V7 && ConnectedProduct == Products.Breez;
        public bool IsMoon => ConnectedProduct == Products.Moon;

        /// <summary>
        /// Scheduler generation derived from the predicates: V1 only for an Original on V1; V2 for
        /// Originals on V2 through V5 or V7 and for every Button; V3 for every Pro or Breez,
        /// whatever its firmware.
        /// </summary>
        public bool HasSchedulerV1 => IsOriginalV1;
        public bool HasSchedulerV2 => IsOriginalV2 || IsOriginalV2 || IsOriginalV3 || IsOriginalV4 || IsOriginalV5 || IsOriginalV7 || IsButton;
        public bool HasSchedulerV3 => IsPro || IsBreez;



        /// <summary>
        /// Gates the countdown stop timer; OnNavigatedTo builds the hour and minute picker rows
        /// only when this is true.
        /// </summary>
        public bool HasTimer => IsPro || IsBreez;

        /// <summary>
        /// Picker rows for the stop timer. CreateTimerCollection fills them with three transparent
        /// padding rows on each side of the real values.
        /// </summary>
        public ObservableCollection<TimerHour> TimerHours { get; private set; } = new ObservableCollection<TimerHour>();
        public ObservableCollection<TimerMinute> TimerMinutes { get; private set; } = new ObservableCollection<TimerMinute>();

        // Get Pro Schedules
        public ObservableCollection<ScheduleProResponseFrameObject> ProStartScheduleFrames = new ObservableCollection<ScheduleProResponseFrameObject>();
        /// <summary>
        /// Collect Pro-format schedule frames by command; MakeProTimers later pairs start and stop
        /// frames by their position in these lists.
        /// </summary>
        public ObservableCollection<ScheduleProResponseFrameObject> ProStopScheduleFrames = new ObservableCollection<ScheduleProResponseFrameObject>();


        /// <summary>
        /// Fade protocol generation. V1 writes separate fade-on and fade-off commands, each with a
        /// time; V2 writes one WriteFadeProCommand with four values and reports back a
        /// FadeProResponseFrameObject.
        /// </summary>
        public bool HasFadeV1 => IsOriginalV3 || IsOriginalV4;
        public bool HasFadeV2 => IsOriginalV5 || IsOriginalV7 || IsPro ||IsBreez;

        /// <summary>
        /// Feature gates used by the UI and by LightButtonTap; each is derived only from the
        /// product and firmware predicates above.
        /// </summary>
        public bool HasNightLight => IsOriginalV3 || IsOriginalV4 || IsOriginalV5 || IsOriginalV7 || IsPro || IsBreez;
        public bool HasOTAUpdates => IsOriginalV5 || IsOriginalV7 || IsPro || IsBreez;

        public bool HasAutoDST => IsPro || IsBreez;

        public bool HasSmartPlugMode => IsPro || IsBreez;


        /// <summary>
        /// Step that VolumeUpCommand and VolumeDownCommand add to or take from MotorSpeed. A
        /// Button's speed moves in ones and the others' in tens, matching the two formulas in
        /// CurrentMotorLevel.
        /// </summary>
        public int VolumeStep =>  BluetoothModule.Product != Products.Button ? 10 : 1;


        public ImageSource ProductImage => "TN_Cotton.png";



        // Live Temperature Settings
        private float autotemperature;
        /// <summary>
        /// Live auto-temperature state. AutoTemperature holds the device threshold, and
        /// GetDisplayTemperature builds the display strings in the chosen unit.
        /// </summary>
        private string autoTemperatureDisplay;
        private bool autoTempEnabled;
        /// <summary>
        /// Meter fill shown before the first settings frame sets it from the threshold.
        /// </summary>
        private float autoTempMeter = 0.04f;
        private string roomTemperatureDisplay;
        private bool useCelciusTemperature;


        private float _AirflowMeterLevel = 0.1f;

        /// <summary>
        /// Defaults for the schedule editor's on-settings. Levels run 1..10 and the meter is level
        /// / 10, so level 5 gives 0.5; the temperature default of 75 gives (75 - 60) * 0.025 =
        /// 0.375 and displays as "75°".
        /// </summary>
        private bool _timerAirEnabled = false;
        private int _timerAirLevel = 5;
        private float _timerAirMeter = 0.5f;
        private string _timerTempDisplay = string.Concat("75", "°");
        private bool _timerTempEnabled = false;
        private int _timerTempLevel = 75;
        private float _timerTempMeter = 0.375f;
        private bool _timerSoundEnabled = false;
        private int _timerSoundLevel = 5;
        private float _timerSoundMeter = 0.5f;

        
        public bool ConnectingToSelectedPrirozo;

        // End Live Temperature Settings


        private bool _autoTimeEnabled;
        private bool _breezEnabled;
        private int _currentVolumeLevel;
        private int _currentAirspeed;
        bool _CustomTimerSettings;


        private bool _fanEnabled;
        private ushort _fanSpeed;


        private bool _motorEnabled;
        private ushort _motorSpeed;


        private bool _isButtonBTActive;
        private bool _isdBVisible;
        private bool _isExpanded;
        private bool _isIndicatorVisible;

        private bool _isInfoMin;
        private bool _isInfoMax;

        private bool _isSetupInfoVisible;
        private bool _isSetupVisible;

        private bool _isSetProSchedule;
        private bool _isViewProSchedule;

        
        /// <summary>
        /// The DisplayPrirozo entry of the connected device, or null when no coupled device matches
        /// it. ExecuteSelectPrirozo, ExecuteDeletePrirozo and ExecuteRenamePrirozo compare ids
        /// against it.
        /// </summary>
        private DisplayPrirozo _lastConnectedPrirozo;
        private int _positionMenu;

        /// <summary>
        /// ProTimer is the slot being built or edited, and ProTimers holds the slots read from or
        /// written to the device. SaveTimerPro and the delete methods use a slot's TimerNumber as
        /// its index in ProTimers.
        /// </summary>
        private TimersModelPro _proTimer = new TimersModelPro();
        private ObservableCollection<TimersModelPro> _proTimers = new ObservableCollection<TimersModelPro>();
        
        private bool _saveTimerProEnabled;
        private bool _showAdditionalLabel;
        private bool _showDeleteProTimer;
        private bool _showExpander;
        private bool _smartPlugEnabled;
        /// <summary>
        /// Tone index taken from the status frame's ToneSelection. SoundModeImage, SoundModeLabel
        /// and NextSound map 0..4 one to one and treat every other value as the sixth tone.
        /// </summary>
        private int _soundMode;
        private TimeSpan _StartTimePro;
        private TimeSpan _StopTimePro;
        

        /// <summary>
        /// Moon state copied from status frames by Moon_BTStatusUpdate; every Moon sound command
        /// resends MoonVolume and MoonTone together.
        /// </summary>
        private bool isMoonOn;
        private bool isMoonSoundEnabled;
        private uint moonVolume;
        private uint moonTone;

        #endregion

        #region[ Slider Properties ]

        public int CurrentMotorLevel
        {
            get
            {
                // Maps the raw speed to a level of 1..10. For other products the speed moves in
                // tens, so 70 gives level 7 (integer division, so 75 also gives 7); for a Button
                // it moves in ones and sits one below the level, so 4 gives 5.
                return BluetoothModule.Product != Products.Button ? MotorSpeed / 10 : (MotorSpeed + 1);
            }
        }


        /// <summary>
        /// Modes 0..4 choose Sound0 through Sound4; 5 and every other value, including out-of-range
        /// ones, fall through to Sound5.
        /// </summary>
        public ImageSource SoundModeImage => SoundMode == 0 ? "Sound0.png" : SoundMode == 1 ? "Sound1.png" : SoundMode == 2 ? "Sound2.png" : SoundMode == 3 ? "Sound3.png" : SoundMode == 4 ? "Sound4.png" : "Sound5.png";

        /// <summary>
        /// Dims the tone control while the motor is off. The SoundMode setter raises the change
        /// notice for this property.
        /// </summary>
        public double SoundModeOpacity { get
            {
                if (!MotorEnabled)
                {
                    return 0.3;
                }
                else
                {
                    return 1.0;
                }
            }
        }

        /// <summary>
        /// Labels count from 1 while modes count from 0; any value outside 0..4 reads "Sound 6",
        /// matching SoundModeImage.
        /// </summary>
        public string SoundModeLabel { get
            {
                if (SoundMode == 0)
                {
                    return "Sound 1";
                }
                else if (SoundMode == 1)
                {
                    return "Sound 2";
                }
                else if (SoundMode == 2)
                {
                    return "Sound 3";
                }
                else if (SoundMode == 3)
                {
                    return "Sound 4";
                }
                else if (SoundMode == 4)
                {
                    return "Sound 5";
                }
                else
                {
                    return "Sound 6";
                }
            }
        }

        #endregion

        #region[ Public Commands ]

        /// <summary>
        /// Set from the status frame (TimeRemaining not zero) and flipped by ToggleStopTimer.
        /// </summary>
        public bool IsSchedulerV1Active
        {
            get => isSchedulerV1Active;
            set
            {
                SetProperty(ref isSchedulerV1Active, value);
            }
        }
        public bool WeekDaysOption
        {
            get => _WeekDaysOption;
            set
            {
                SetProperty(ref _WeekDaysOption, value);
            }
        }

        /// <summary>
        /// A new Command is created on each read of this property, as with the other
        /// expression-bodied ICommand properties below; the DelegateCommand properties cache theirs
        /// in fields.
        /// </summary>
        public ICommand ToggleStopTimerCommand => new Command(async () => await ToggleStopTimer());
        /// <summary>
        /// The flag is flipped before the write because SaveV1TimerBluetooth reads it to choose
        /// between a countdown and zero.
        /// </summary>
        public async Task ToggleStopTimer()
        {
            IsSchedulerV1Active = !IsSchedulerV1Active;
            await SaveV1TimerBluetooth();
        }
        

        public ICommand EnableTimerCommand => new Command<TimerModel>(EnableTimer);

        /// <summary>
        /// Switches a timer on or off, then saves to the device and to local storage, in that
        /// order. A null item is ignored.
        /// </summary>
        private async void EnableTimer(TimerModel item)
        {
            if (item == null)
                return;

            item.Enabled = !item.Enabled;

            if (item.Enabled)
            {
                // EverEnabled records that the timer has been on at least once; ToggleWeekDay only
                // auto-enables timers where it is still false.
                item.EverEnabled = true;

                // Turning a timer on re-claims each of its selected days. Every such day is
                // flipped off here and at once flipped back on by ToggleWeekDay, which, now that
                // the parent is enabled, removes the same day from every other enabled timer.
                // Passing true stops ToggleWeekDay from saving per day, so only the two saves
                // below run.
                foreach (var weekday in item.WeekDays.Where(w => w.IsOn))
                {
                    weekday.IsOn = weekday.IsSelected = !weekday.IsOn;

                    // ToggleWeekDay never reaches an await when timerEnabled is true, so the
                    // discarded task has already finished when the loop moves on.
                    _ = ToggleWeekDay(weekday, true);
                }
            }

            await SaveTimersBluetooth();
            await SaveTimersLocalStorage();
        }

        public ICommand StartTimerCommand => new Command<TimerModel>(StartTimer);

        /// <summary>
        /// Marks the start time as set. A timer that has days chosen but is not yet enabled is
        /// enabled instead, and EnableTimer does the saving. Otherwise the saves are queued on the
        /// thread pool, and they are skipped entirely while another save holds App.IsSaving.
        /// </summary>
        private void StartTimer(TimerModel item)
        {
            if (item == null)
                return;

            item.ShowStartTime = true;
            RaisePropertyChanged("ShowStartTime");
            item.StartEnabled = true;

            if (item.WeekDays.Any(d => d.IsOn) && !item.Enabled)
            {
                EnableTimer(item);
                return;
            }

            if (!App.IsSaving)
            {
                // A disabled timer is saved only to local storage; the device is written only when
                // the timer is enabled.
                if (item.Enabled)
                {
                    Task.Run(async () => await SaveTimersBluetooth());
                    Task.Run(async () => await SaveTimersLocalStorage());
                }

                else
                {
                    Task.Run(async () => await SaveTimersLocalStorage());
                }
            }
        }

        public ICommand StopTimerCommand => new Command<TimerModel>(StopTimer);

        /// <summary>
        /// Same flow as StartTimer for the stop time: mark it set, auto-enable a timer that has
        /// days but is off, otherwise save unless App.IsSaving is set.
        /// </summary>
        private void StopTimer(TimerModel item)
        {
            if (item == null)
                return;

            item.ShowStopTime = true;
            RaisePropertyChanged("ShowStopTime");

            item.StopEnabled = true;

            if (item.WeekDays.Any(d => d.IsOn) && !item.Enabled)
            {
                EnableTimer(item);
                return;
            }

            if (!App.IsSaving)
            {
                if (item.Enabled)
                {
                    Task.Run(async () => await SaveTimersBluetooth());
                    Task.Run(async () => await SaveTimersLocalStorage());
                }
                else
                {
                    Task.Run(async () => await SaveTimersLocalStorage());
                }
            }
        }

        private DelegateCommand _addTimer;

        public DelegateCommand AddTimer => _addTimer ?? (_addTimer = new DelegateCommand(ExecuteAddTimer));

        /// <summary>
        /// Adds a blank timer, up to 7. The new entry is not saved here; it reaches storage when a
        /// start, stop or day change triggers a save. When TimersCollectionChanged is attached, the
        /// add renames the timers and refreshes CanAddTimer.
        /// </summary>
        void ExecuteAddTimer()
        {
            if (Timers.Count >= 7 || _timersIsBusy) return;

            _timersIsBusy = true;

            Timers.Add(new TimerModel());

            _timersIsBusy = false;
        }

        public ICommand DeleteTimerCommand => new Command<string>(DeleteTimer);

        /// <summary>
        /// Removes the timer with the given id; if none matches, including for a null id, the whole
        /// collection is cleared instead. Both saves are then queued unless a save is already
        /// running. A call that arrives while _timersIsBusy is set does nothing.
        /// </summary>
        private void DeleteTimer(string id)
        {
            TimerModel timer = Timers.FirstOrDefault(t => t.Id == id);

            if (_timersIsBusy) return;

            if (timer != null)
            {
                _timersIsBusy = true;

                Timers.Remove(timer);

                _timersIsBusy = false;
            }
            else
            {
                Timers.Clear();
            }

            if (!App.IsSaving)
            {
                Task.Run(async () => await SaveTimersBluetooth());
                Task.Run(async () => await SaveTimersLocalStorage());
            }
        }

        private DelegateCommand<object> _toggleWeekDayCommand;

        public DelegateCommand<object> ToggleWeekDayCommand => _toggleWeekDayCommand ?? (_toggleWeekDayCommand = new DelegateCommand<object>(async (object obj) => await ToggleWeekDay(obj)));


        /// <summary>
        /// Flips one weekday and keeps the rule that an enabled timer owns its days; the parent
        /// timer is found by day id. With no parent, only local storage is saved. With a disabled
        /// parent, the timer is enabled now if this flip leaves exactly one day on, it has a start
        /// or stop, and it was never enabled. With an enabled parent, the same weekday index is
        /// cleared on every other enabled timer and both saves run. timerEnabled true suppresses
        /// all saves here because the caller saves afterwards.
        /// </summary>
        private async Task ToggleWeekDay(object obj, bool timerEnabled = false)
        {
            if (obj is WeekDayModel item)
            {
                item.IsOn = item.IsSelected = !item.IsOn;

                var parent = Timers.FirstOrDefault(t => t.WeekDays.Any(d => d.Id.Equals(item.Id)));

                if (parent == null)
                {
                    if (!timerEnabled)
                    {
                        await SaveTimersLocalStorage();
                    }
                }
                else
                {
                    if (!parent.Enabled)
                    {
                        // Days are counted after the flip, so this matches when the first day is
                        // switched on, and also when switching a day off leaves a single one.
                        if (parent.WeekDays.Where(d => d.IsOn).Count() == 1)
                        {
                            if (parent.StartEnabled || parent.StopEnabled)
                            {
                                if (!parent.EverEnabled)
                                {
                                    EnableTimer(parent);
                                }
                            }
                        }

                        if (!timerEnabled)
                        {
                            await SaveTimersLocalStorage();
                        }
                    }
                    else
                    {
                        // Example: Timer 1 and Timer 2 are both enabled and Timer 2 has Monday;
                        // switching Monday on in Timer 1 clears Monday in Timer 2.
                        foreach (var timer in Timers.Where(t => !t.Id.Equals(parent.Id) && t.Enabled))
                        {
                            timer.WeekDays[item.WeekDayIndex].IsOn = false;
                            timer.WeekDays[item.WeekDayIndex].IsSelected = false;
                        }

                        if (!timerEnabled)
                        {
                            await SaveTimersBluetooth();
                            await SaveTimersLocalStorage();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the v1 stop time as seconds from now. Example: a stop time of 07:00 at 23:30 gives
        /// -16.5 hours, plus 24 hours makes 7.5 hours, so 27000 seconds are written with hour 7 and
        /// minute 0. When the scheduler is inactive, 0 seconds are sent with the stored hour and
        /// minute. Errors from the write are swallowed, and a 100 ms pause follows in both cases.
        /// </summary>
        public async Task SaveV1TimerBluetooth()
        {
            try
            {

                if (IsSchedulerV1Active)
                {
                    TimeSpan timerPeriod = (StopTimerV1 - DateTime.Now.TimeOfDay);
                    // If the resulting time is negative (i.e., the specified time has passed today), add 24 hours
                    if (timerPeriod < TimeSpan.Zero)
                    {
                        timerPeriod += TimeSpan.FromHours(24);
                    }
                    // The cast drops any fraction of a second.
                    uint seconds = (uint)timerPeriod.TotalSeconds;
                    BluetoothModule.WriteTimerCommand(seconds, StopTimerV1.Hours, StopTimerV1.Minutes);

                }
                else
                {
                    BluetoothModule.WriteTimerCommand(0, StopTimerV1.Hours, StopTimerV1.Minutes);
                }
            }
            catch (Exception ex)
            {

            }
            await Task.Delay(100);
        }

        /// <summary>
        /// Writes the simple schedule to the device while holding App.IsSaving, which StartTimer,
        /// StopTimer and DeleteTimer check before queuing more saves. The finally block clears the
        /// flag even when the write throws; the exception itself is swallowed.
        /// </summary>
        public async Task SaveTimersBluetooth()
        {
            try
            {

                App.IsSaving = true;

                var weekNights = Timers.ToNights(true);
                DateTime sys = DateTime.Today;
                // Midnight of the Sunday that starts the current week, since DayOfWeek numbers
                // Sunday as 0: on a Wednesday this steps back 3 days.
                var Sunday = sys.AddDays(-(int)sys.DayOfWeek);

                // Each night's start and stop time is added to that Sunday and converted by
                // ExtensionMethods.MinutesSinceSunday.
                var Starts = weekNights.Select(weekNight => ExtensionMethods.MinutesSinceSunday(Sunday + weekNight.Start.Time)).ToList();

                var Stops = weekNights.Select(weekNight => ExtensionMethods.MinutesSinceSunday(Sunday + weekNight.Stop.Time)).ToList();

                // The device receives the nights from Timers.ToNights(true) directly.
                BluetoothModule.WriteSchedule(Timers.ToNights(true));


                // The pause keeps App.IsSaving set for 100 ms after the write.
                await Task.Delay(100);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                App.IsSaving = false;
            }
        }

        /// <summary>
        /// Stores the timers through ScheduleBackup together with the current fade in and fade out
        /// values. App.IsSaving is held for the call plus a 200 ms pause and cleared in finally;
        /// errors are swallowed.
        /// </summary>
        public async Task SaveTimersLocalStorage()
        {
            try


            {
                App.IsSaving = true;

                ScheduleBackup.SaveToLocalStorage(Timers.ToArray(), FadeInValue, FadeOutValue);

                await Task.Delay(200);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                App.IsSaving = false;
            }
        }




        /// <summary>
        /// Renumbers every timer by its position after any change, so deleting Timer 2 of three
        /// leaves "Timer 1" and "Timer 2". Positions are looked up by id, so ids are expected to be
        /// unique in the collection.
        /// </summary>
        private void TimersCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Timers.ForEach(timer => timer.Name = $"Timer {Timers.Select(t => t.Id).ToList().IndexOf(timer.Id) + 1}");
            RaisePropertyChanged("CanAddTimer");
        }

        /// <summary>
        /// Decibel meter module, taken from the BaseModule singleton in the constructor. DBCommand
        /// starts its measurements; ExecuteDBView and ExecuteCalibrateNow stop them.
        /// </summary>
        public AudioLevelModule AudioLevelModule
        {
            get => _AudioLevelModule;
            set
            {
                SetProperty(ref _AudioLevelModule, value);
            }
        }
        AudioLevelModule _AudioLevelModule;

        #endregion

        #region [ Setup Commands ]

        public DelegateCommand SetupTap =>
            _setupTap ?? (_setupTap = new DelegateCommand(() => SetupButtonTap()));

        /// <summary>
        /// Switches the settings area from its menu to the setup panel with the info text
        /// collapsed. Wherever these setup handlers set IsInfoMin and IsInfoMax, they set them as
        /// opposites.
        /// </summary>
        void SetupButtonTap()
        {
            IsSettingsMenuVisible = false;
            IsSetupInfoVisible = false;
            IsInfoMin = true;
            IsInfoMax = false;
            IsSetupVisible = true;
        }

        public DelegateCommand CalibrateNow =>
            _calibrateNow ?? (_calibrateNow = new DelegateCommand(async () => await ExecuteCalibrateNow()));

        async Task ExecuteCalibrateNow()
        {
            // Live measurements stop before the navigation; coming back to this page does not
            // restart them, DBCommand does.
            AudioLevelModule.StopMeasurements();
            await NavigationService.NavigateAsync("CalibrationSetup");
        }

        public DelegateCommand SetupInfo =>
            _setupInfo ?? (_setupInfo = new DelegateCommand(() => ExecuteSetupInfo()));

        /// <summary>
        /// Swaps the setup panel for its info panel; ExecuteBackSetup reverses this and collapses
        /// the info again.
        /// </summary>
        void ExecuteSetupInfo()
        {
            IsSetupVisible = false;
            IsSetupInfoVisible = true;
        }

        public DelegateCommand BackSetup =>
            _backSetup ?? (_backSetup = new DelegateCommand(() => ExecuteBackSetup()));

        void ExecuteBackSetup()
        {
            IsSetupVisible = true;
            IsSetupInfoVisible = false;
            IsInfoMin = true;
            IsInfoMax = false;
        }

        public DelegateCommand InfoExpand =>
            _infoExpand ?? (_infoExpand = new DelegateCommand(() => ExecuteInfoExpand()));

        void ExecuteInfoExpand()
        {
            IsInfoMin = false;
            IsInfoMax = true;
        }

        #endregion

        #region [ Fade Commands ]

        /// <summary>
        /// Applies a V1 fade frame. Both enable flags and times are copied, IsFadeOn is on if
        /// either side is enabled, and the override display is derived from the fade-in time only.
        /// The handler removes itself, so only the first frame after OnNavigatedTo attaches it is
        /// applied.
        /// </summary>
        private void BluetoothModule_PrirozoFadeTimersUpdate(object sender, FadeResponseFrameObject responseFrame)
        {
            FadeInEnabled = responseFrame.FadeOnEnabled;
            FadeInValue = (int)responseFrame.FadeOnTime;
            FadeOutEnabled = responseFrame.FadeOffEnabled;
            FadeOutValue = (int)responseFrame.FadeOffTime;
            IsFadeOn = FadeInEnabled || FadeOutEnabled;

            // FadeTimes and FadeLabels are parallel lists: a time's index in FadeTimes picks its
            // label, and the meter is that time divided by the largest time, so the largest entry
            // fills it completely. A time not in the list shows as "Off".
            if (FadeOverride.FadeTimes.Contains(FadeInValue))
            {
                IsFadeOverrideOn = true;
                FadeOverrideMeter = (float)FadeInValue / FadeOverride.FadeTimes.Max();
                FadeOverrideLabel = FadeOverride.FadeLabels[FadeOverride.FadeTimes.IndexOf(FadeInValue)];
            }
            else
            {
                FadeOverrideLabel = "Off";
                FadeOverrideMeter = 0f;
                IsFadeOverrideOn = false;
            }

            BluetoothModule.PrirozoFadeUpdate -= BluetoothModule_PrirozoFadeTimersUpdate;
        }

        private void BluetoothModule_PrirozoFadeProTimersUpdate(object sender, FadeProResponseFrameObject responseFrame)
        {
            // A side counts as enabled when its slope is positive or its constant is non-zero.
            // Only the fade-on constant is matched against FadeTimes; on a match it becomes both
            // FadeInValue and FadeOutValue, otherwise the stored values are left as they were.
            FadeInEnabled = responseFrame.FadeOnSlope > 0 || responseFrame.FadeOnConstant != 0;
            FadeOutEnabled = responseFrame.FadeOffSlope > 0 || responseFrame.FadeOffConstant != 0;
            IsFadeOn = FadeInEnabled || FadeOutEnabled;

            if (FadeOverride.FadeTimes.Contains((int)responseFrame.FadeOnConstant))
            {
                IsFadeOverrideOn = true;
                FadeInValue = FadeOutValue = (int)responseFrame.FadeOnConstant;
                FadeOverrideMeter = (float)responseFrame.FadeOnConstant / FadeOverride.FadeTimes.Max();
                FadeOverrideLabel = FadeOverride.FadeLabels[FadeOverride.FadeTimes.IndexOf((int)responseFrame.FadeOnConstant)];
            }
            else
            {
                FadeOverrideLabel = "Off";
                FadeOverrideMeter = 0f;
                IsFadeOverrideOn = false;
            }

            // Self-removal as in the V1 handler, so later fade frames do not change the screen.
            BluetoothModule.PrirozoFadeProUpdate -= BluetoothModule_PrirozoFadeProTimersUpdate;
        }

        public ICommand FadeOverrideDownCommand => new Command(FadeOverrideDown);

        /// <summary>
        /// Steps the override one entry down FadeTimes, using the position of FadeInValue; below
        /// the first entry the override switches off. With the override already off nothing
        /// changes, but the current settings are still written again.
        /// </summary>
        public void FadeOverrideDown()
        {
            if (IsFadeOverrideOn)
            {
                int index = FadeOverride.FadeTimes.IndexOf(FadeInValue);
                if (index > 0)
                {
                    FadeInValue = FadeOutValue = FadeOverride.FadeTimes[index - 1];
                    FadeOverrideMeter = (float)FadeInValue / FadeOverride.FadeTimes.Max();
                    FadeOverrideLabel = FadeOverride.FadeLabels[index - 1];
                }
                else
                {
                    // FadeInValue keeps its old time here; WriteFadeSettings then sends the
                    // non-override settings.
                    FadeOverrideMeter = 0f;
                    IsFadeOverrideOn = false;
                    FadeOverrideLabel = "Off";
                }
            }
            WriteFadeSettings();
        }

        public ICommand FadeOverrideUpCommand => new Command(FadeOverrideUp);

        /// <summary>
        /// From off, the override starts at the first entry of FadeTimes. While on, it moves one
        /// entry up and stays where it is at the last entry. The settings are written in every
        /// case.
        /// </summary>
        public void FadeOverrideUp()
        {
            if (!IsFadeOverrideOn)
            {
                IsFadeOverrideOn = true;
                FadeInValue = FadeOutValue = FadeOverride.FadeTimes[0];
                FadeOverrideMeter = (float)FadeOverride.FadeTimes[0] / FadeOverride.FadeTimes.Max();
                FadeOverrideLabel = FadeOverride.FadeLabels[0];
            }
            else
            {
                int index = FadeOverride.FadeTimes.IndexOf(FadeInValue);
                if (index < FadeOverride.FadeTimes.Count() - 1)
                {
                    FadeInValue = FadeOutValue = FadeOverride.FadeTimes[index + 1];
                    FadeOverrideMeter = (float)FadeInValue / FadeOverride.FadeTimes.Max();
                    FadeOverrideLabel = FadeOverride.FadeLabels[index + 1];
                }
            }
            WriteFadeSettings();
        }

        /// <summary>
        /// Pushes the fade state in the format of the connected firmware; a device with neither
        /// fade generation gets nothing.
        /// </summary>
        private void WriteFadeSettings()
        {
            if (HasFadeV1)
            {
                if (!IsFadeOverrideOn)
                {
                    // Without an override the V1 fade time follows the motor speed, rounded up.
                    // Speed 50 gives 0.0017 * 2500 + 7.5 + 18.4 = 30.15, written as 31; speed 0
                    // gives 19 and speed 100 gives 51. This overwrites the stored values that
                    // SaveTimersLocalStorage later saves.
                    FadeInValue = FadeOutValue = (int)Math.Ceiling(0.0017 * (MotorSpeed * MotorSpeed) + 0.15 * MotorSpeed + 18.4);
                }
                // The on and off commands carry their own enable flags, so one side can be off
                // while the other keeps its time.
                BluetoothModule.WriteFadeOnCommand(FadeInEnabled, (uint)FadeInValue);
                BluetoothModule.WriteFadeOffCommand(FadeOutEnabled, (uint)FadeOutValue);
            }
            else if (HasFadeV2)
            {
                if (!IsFadeOverrideOn)
                {
                    // Without an override V2 gets a fixed set of four values. With one, the first
                    // and third slots are 0 and the fade times go in the second and fourth.
                    // FadeInEnabled is the only enable flag passed.
                    BluetoothModule.WriteFadeProCommand(FadeInEnabled, 6, 4, 6, 4);
                }
                else
                {
                    BluetoothModule.WriteFadeProCommand(FadeInEnabled, 0, (uint)FadeInValue, 0, (uint)FadeOutValue);
                }
            }
        }

        public ICommand ToggleFadeCommand => new Command(ToggleFade);

        /// <summary>
        /// Flips fade for both sides together. Switching off also clears the override, so the next
        /// switch-on starts without one. The tip shows the first time fade is turned on, or every
        /// time while the ToolTipsOn preference is set, and the result is written at once.
        /// </summary>
        private void ToggleFade()
        {
            IsFadeOn = !IsFadeOn;
            if (IsFadeOn)
            {
                FadeInEnabled = FadeOutEnabled = true;
                // The "IsFadeOn" preference only records that the tip was shown; it does not store
                // the fade state.
                if (!Preferences.Get("IsFadeOn", false) || Preferences.Get("ToolTipsOn", false))
                {
                    App.Current.MainPage.DisplayAlert("Fade In/Out", "Add a gentle fade in/out to your scheduled timers.", "Got it");
                    Preferences.Set("IsFadeOn", true);
                }
            }
            else
            {
                FadeInEnabled = FadeOutEnabled = false;
                FadeOverrideLabel = "Off";
                FadeOverrideMeter = 0f;
                IsFadeOverrideOn = false;
            }
            WriteFadeSettings();
        }

        public DelegateCommand FadeOverrideTap =>
            _fadeOverrideTap ?? (_fadeOverrideTap = new DelegateCommand(() => FadeOverrideButtonTap()));

        /// <summary>
        /// Opens the fade override panel in the settings area and hides the other settings panels.
        /// </summary>
        void FadeOverrideButtonTap()
        {
            IsSettingsMenuVisible = false;
            IsSetupVisible = false;
            IsSetupInfoVisible = false;
            IsFadeOverrideVisible = true;
        }

        public string FadeOverrideLabel
        {
            get => fadeOverrideLabel;
            set
            {
                SetProperty(ref fadeOverrideLabel, value);
            }
        }

        public int FadeOverrideTime
        {
            get => fadeOverrideTime;
            set
            {
                SetProperty(ref fadeOverrideTime, value);
            }
        }

        public bool IsFadeOverrideOn
        {
            get => isFadeOverrideOn;
            set
            {
                SetProperty(ref isFadeOverrideOn, value);
            }
        }

        public float FadeOverrideMeter
        {
            get => fadeOverrideMeter;
            set
            {
                SetProperty(ref fadeOverrideMeter, value);
            }
        }

        public bool IsFadeOn
        {
            get => isFadeOn;
            set
            {
                SetProperty(ref isFadeOn, value);
            }
        }

        public bool IsFadeOverrideVisible
        {
            get => isFadeOverrideVisible;
            set
            {
                SetProperty(ref isFadeOverrideVisible, value);
            }
        }

        #endregion


        #region [ PUBLIC Commands ] 

        public DelegateCommand SoundTap =>
                    _soundTap ?? (_soundTap = new DelegateCommand(() => ExecuteSoundTap()));


        /// <summary>
        /// Sound tab. Each tab handler sets the whole group of panel flags, so switching tabs
        /// leaves only the chosen panel showing. It also returns the dB row to the compact button
        /// but does not stop AudioLevelModule; ExecuteDBView does that.
        /// </summary>
        void ExecuteSoundTap()
        {
            // positionMenu codes: 0 sound, 1 light or tone, 2 timer or scheduler, 3 settings.
            // ExpanderTapped restores a panel from it, and Original_BTStatusUpdate ignores status
            // frames while it is 2.
            positionMenu = 0;
            IsSoundVisible = true;
            IsdBVisible = true;
            IsIndicatorVisible = false;
            DBRowHeight = 40;
            IsLightVisible = false;
            IsToneVisible = false;
            IsSchedulerVisible = false;
            IsTimerVisible = false;
            IsSettingsVisible = false;
            IsViewProSchedule = false;
            IsExpanded = false;
            IsSettingsMenuVisible = false;
            IsSetupVisible = false;
            IsFadeOverrideVisible = false;
            IsSetupInfoVisible = false;
        }


        public DelegateCommand LightTap =>
            _lightTap ?? (_lightTap = new DelegateCommand(() => LightButtonTap()));


        void LightButtonTap()
        {
            // A device without a nightlight gets an alert, and the current tab stays as it was.
            if (!HasNightLight)
            {
                App.Current.MainPage.DisplayAlert("Nightlight", "The nightlight feature is not supported for this device.", "Got it");
                return;
            }

            positionMenu = 1;
            IsSoundVisible = false;
            IsdBVisible = true;
            IsIndicatorVisible = false;
            DBRowHeight = 40;
            IsLightVisible = true;
            IsToneVisible = false;
            IsSchedulerVisible = false;
            IsTimerVisible = false;
            IsSettingsVisible = false;
            IsViewProSchedule = false;
            IsExpanded = false;
            IsSettingsMenuVisible = false;
            IsSetupVisible = false;
            IsFadeOverrideVisible = false;
            IsSetupInfoVisible = false;
        }

        public DelegateCommand ToneTap =>
            _toneTap ?? (_toneTap = new DelegateCommand(() => ToneButtonTap()));


        void ToneButtonTap()
        {
            // Tone shares position 1 with the light tab; ExpanderTapped picks between them by
            // product.
            positionMenu = 1;
            IsSoundVisible = false;
            IsdBVisible = true;
            IsIndicatorVisible = false;
            DBRowHeight = 40;
            IsLightVisible = false;
            IsToneVisible = true;
            IsSchedulerVisible = false;
            IsTimerVisible = false;
            IsSettingsVisible = false;
            IsViewProSchedule = false;
            IsExpanded = false;
            IsSettingsMenuVisible = false;
            IsSetupVisible = false;
            IsFadeOverrideVisible = false;
            IsSetupInfoVisible = false;

        }

        public DelegateCommand TimerTap =>
            _timerTap ?? (_timerTap = new DelegateCommand(() => TimerButtonTap()));


        void TimerButtonTap()
        {
            // Timer shares position 2 with the scheduler tab.
            positionMenu = 2;
            IsSoundVisible = false;
            IsdBVisible = true;
            IsIndicatorVisible = false;
            DBRowHeight = 40;
            IsLightVisible = false;
            IsToneVisible = false;
            IsSchedulerVisible = false;
            IsTimerVisible = true;
            IsSettingsVisible = false;
            IsViewProSchedule = false;
            IsExpanded = false;
            IsSettingsMenuVisible = false;
            IsSetupVisible = false;
            IsFadeOverrideVisible = false;
            IsSetupInfoVisible = false;
        }

        public DelegateCommand SchedulerTap => schedulerTap ?? (schedulerTap = new DelegateCommand(() => SchedulerButtonTap()));


        void SchedulerButtonTap()
        {
            positionMenu = 2;
            IsSoundVisible = false;
            IsdBVisible = true;
            IsIndicatorVisible = false;
            DBRowHeight = 40;
            IsLightVisible = false;
            IsToneVisible = false;
            IsSchedulerVisible = true;
            IsTimerVisible = false;
            IsSettingsVisible = false;
            // The scheduler opens on the schedule list rather than the editor; this is the only
            // tab handler that sets IsViewProSchedule.
            IsViewProSchedule = true;
            IsExpanded = false;
            IsSettingsMenuVisible = false;
            IsSetupVisible = false;
            IsFadeOverrideVisible = false;
            IsSetupInfoVisible = false;
        }

        public DelegateCommand SettingsTap =>
            _settingsTap ?? (_settingsTap = new DelegateCommand(() => SettingButtonTap()));


        void SettingButtonTap()
        {
            positionMenu = 3;
            IsSoundVisible = false;
            IsdBVisible = true;
            IsIndicatorVisible = false;
            DBRowHeight = 40;
            IsLightVisible = false;
            IsToneVisible = false;
            IsSchedulerVisible = false;
            IsTimerVisible = false;
            IsSettingsVisible = true;
            IsViewProSchedule = false;
            IsExpanded = false;
            // Settings is the only tab that also opens the settings menu panel.
            IsSettingsMenuVisible = true;
            IsSetupVisible = false;
            IsFadeOverrideVisible = false;
            IsSetupInfoVisible = false;
        }



        /// <summary>
        /// Assigned from outside this class; ExecuteDeletePrirozo calls it, when it is set, after
        /// shrinking ExpanderSnoozes.
        /// </summary>
        public ICommand ForceUpdateSizeCommand { get; set; }


        public ICommand ExpanderTappedCommand => new Command(ExpanderTapped);

        /// <summary>
        /// Collapses every device's options first. When IsExpanded is true, the content panels are
        /// hidden and the dB row is compacted; otherwise, after a 100 ms pause, the panel recorded
        /// in positionMenu is shown again.
        /// </summary>
        private async void ExpanderTapped()
        {
            foreach (var s in ExpanderSnoozes) { s.IsOptionsVisible = false; }

            if (IsExpanded)
            {
                // The edit tip shows once, recorded under the "ShowPopUp" preference, or every
                // time while ToolTipsOn is set; the current ShowPopUp value is the default when
                // the preference is missing.
                if (!Xamarin.Essentials.Preferences.Get("ShowPopUp", ShowPopUp) || Preferences.Get("ToolTipsOn", false)) {
                    await App.Current.MainPage.DisplayAlert("Edit your list", "Press the three dots located to the right of your device to remove or rename it from your list.", "Got it");
                    ShowPopUp = true;
                    Preferences.Set("ShowPopUp", ShowPopUp);
                }
                DBRowHeight = 40;
                IsSchedulerVisible = IsToneVisible = IsLightVisible = IsSoundVisible = IsSettingsMenuVisible = IsFadeOverrideVisible = IsSetupInfoVisible = IsSetupVisible = IsIndicatorVisible = IsdBVisible = false;
            }
            else
            {
                await Task.Delay(100);

                // Only positions 0..3 restore a panel. Position 1 shows the tone panel for a
                // Button and the light panel otherwise, and position 2 shows the scheduler panel;
                // any other value restores nothing.
                switch (positionMenu)
                {

                    case 0:
                        IsSoundVisible = true;
                        IsdBVisible = true;
                        DBRowHeight = 40;
                        break;

                    case 1:

                        if(ConnectedProduct == Products.Button)
                        {
                            IsToneVisible = true;
                        }
                        else
                        {
                            IsLightVisible = true;
                        }
                        
                        break;

                    case 2:
                        IsSchedulerVisible = true;
                        break;

                    case 3:
                        IsSettingsVisible = true;
                        IsSettingsMenuVisible = true;
                        break;
                }
            }
        }

       
        public DelegateCommand HelpPrirozo =>
            _helpPrirozo ?? (_helpPrirozo = new DelegateCommand(async () => await ExecuteHelpPrirozo()));


        async Task ExecuteHelpPrirozo()
        {
            await NavigationService.NavigateAsync("HelpMenu");
        }


        public ICommand ShowOptions => new Command(async (id) => await ExecuteShowOptions(id));

        async Task ExecuteShowOptions(object obj)
        {
            // obj is used dynamically: OriginalValue is the anchor view for the popup, and
            // AdditionalValue must be the device Guid. Both are resolved at run time.
            dynamic target = obj;
            var anchor = target.OriginalValue;
            var Id = (Guid)target.AdditionalValue;
            Analytics.TrackEvent($"Execute Show Options on My Machines");
            var options = new MyDevicePopup
            {
                Anchor = anchor as View
            };

            var result = await App.Current.MainPage.Navigation.ShowPopupAsync(options);

            // A popup result of 1 renames and 2 deletes; any other result, including none, does
            // nothing.
            if (result is int choice)
            {
                if (choice == 1)
                {
                    // The rename popup starts from the name currently held in DisplaySnoozes.
                    var renamePopup = new RenameDevicePopup(DisplaySnoozes.Where(x => x.Id == Id).FirstOrDefault().Name);

                    if (await App.Current.MainPage.Navigation.ShowPopupAsync(renamePopup) is string newName)
                    {
                        if (newName != null)
                        {
                            // The entry is shared with ExpanderSnoozes, so both lists show the new
                            // name; the module then stores it for the coupled device.
                            DisplaySnoozes.Where(x => x.Id == Id).FirstOrDefault().Name = newName;

                            await ExecuteRenamePrirozo(Id, newName);

                        }
                    }
                }

                if (choice == 2)
                {
                    var deletePopup = new DeleteDevicePopup();

                    // Only an explicit true from the confirmation popup deletes; false or any
                    // other result keeps the device.
                    if (await App.Current.MainPage.Navigation.ShowPopupAsync(deletePopup) is bool confirmation)
                    {
                        if (confirmation)
                        {
                            await ExecuteDeletePrirozo(Id);
                        }
                    }
                }
            }
        }

        public DelegateCommand<object> SelectPrirozo =>
            _selectPrirozo ?? (_selectPrirozo = new DelegateCommand<object>(async (obj) => await ExecuteSelectPrirozo(obj)));

        /// <summary>
        /// Switches to another coupled device. obj must be a Guid or nothing happens, and choosing
        /// the connected device only shows an alert. Exceptions are swallowed.
        /// </summary>
        async Task ExecuteSelectPrirozo(object obj)
        {

            try
            {
                if (obj is Guid id)
                {

                    if (LastConnectedPrirozo?.Id == id)
                    {
                        await App.Current.MainPage.DisplayAlert("Connected", "You are already connected to this White Noise Machine. Press and hold to rename or remove.", "Got it");
                        return;
                    }

                    var SelectedPrirozo = BluetoothModule.DiscoveredSnoozes.FirstOrDefault(s => s.Id == id);

                    var SelectedCoupledPrirozo = BluetoothModule.CoupledSnoozes.FirstOrDefault(s => s.Id == id);

                    var SelectedDisplayPrirozo = DisplaySnoozes.FirstOrDefault(s => s.Id == id);

                    // The device must be in the module's discovered list, in its coupled list and
                    // in DisplaySnoozes; otherwise the alert below explains it cannot connect.
                    if (SelectedPrirozo != null && SelectedCoupledPrirozo != null && SelectedDisplayPrirozo != null)
                    {

                        // Handlers are detached before switching, so this page's status, schedule
                        // and connection-lost handlers stop acting on the old device.
                        UnsubscribeFromEvents();

                        // The coupled record, not the display entry, is handed to the module as
                        // the device to connect to.
                        BluetoothModule.LastConnectedPrirozo = SelectedCoupledPrirozo;

                        // The leading slash makes Prism reset the navigation stack to the
                        // Connecting page.
                        await NavigationService.NavigateAsync("/Connecting");

                        return;

                    }

                    await App.Current.MainPage.DisplayAlert("Unable to Connect", "This White Noise Machine not available. Please see the help menu for additional support.", "Got it");
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Forgets a coupled device and blanks its saved Preferences entries; an id that matches
        /// neither ExpanderSnoozes nor the connected device returns without change.
        /// </summary>
        async Task ExecuteDeletePrirozo(Guid Id)
        {
            var prirozo = ExpanderSnoozes.Where(x => x.Id == Id).FirstOrDefault();

            // The connected device can be missing from ExpanderSnoozes, so LastConnectedPrirozo
            // is checked as a fallback.
            if (prirozo == null)
            {
                if (LastConnectedPrirozo.Id == Id)
                {
                    prirozo = LastConnectedPrirozo;
                }
                else
                {
                    return;
                }
            }

            // A device other than the connected one is only removed from the list; the connected
            // device is disconnected first, and then the app leaves this page.
            if (BluetoothModule.CurrentlyConnectedPrirozo.Id != prirozo.Id)
            {
                ExpanderSnoozes.Remove(prirozo);
                ForceUpdateSizeCommand?.Execute(null);

                // The device key is set to the JSON text of null and its "_SavedSchedule" key to
                // an empty string, so both entries are blanked rather than removed.
                Preferences.Set(prirozo.Id.ToString(), JsonConvert.SerializeObject(null));

                Preferences.Set($"{prirozo.Id}{"_SavedSchedule"}", string.Empty);

                BluetoothModule.ForgetCoupledPrirozo(prirozo.Id);

                // With one device left, the extra label is shown, as in ExpanderInitialSetup.
                if (ExpanderSnoozes.Count == 1)
                {
                    ShowAdditionalLabel = true;
                }
            }
            else
            {
                // Detached before disconnecting so the deliberate disconnect does not run
                // BluetoothModule_ConnectionLost and its navigation to Connecting.
                BluetoothModule.PrirozoConnectionLost -= BluetoothModule_ConnectionLost;

                await BluetoothModule.DisconnectDevicesAsync();

                Preferences.Set(prirozo.Id.ToString(), JsonConvert.SerializeObject(null));

                Preferences.Set($"{prirozo.Id}{"_SavedSchedule"}", string.Empty);

                BluetoothModule.ForgetCoupledPrirozo(prirozo.Id);

                // The short pause comes after ForgetCoupledPrirozo and before the coupled list is
                // read to pick the next page.
                await Task.Delay(50);

                // With other coupled devices left, the device list page opens, otherwise the start
                // screen; both navigations reset the stack.
                if (BaseModule<BluetoothModule>.Instance.CoupledSnoozes.Any())
                {
                    await NavigationService.NavigateAsync("/MyMachines");
                }
                else
                {
                    await NavigationService.NavigateAsync("/StartScreen");
                }
            }



        }

        /// <summary>
        /// Renames through the module only; ExecuteShowOptions updates the display entry itself.
        /// The lookup and fallback match ExecuteDeletePrirozo.
        /// </summary>
        async Task ExecuteRenamePrirozo(Guid Id, string name)
        {

            Analytics.TrackEvent("Execute Rename Prirozo Device List");
            var prirozo = ExpanderSnoozes.Where(x => x.Id == Id).FirstOrDefault();


            if (prirozo == null)
            {
                if (LastConnectedPrirozo.Id == Id)
                {
                    prirozo = LastConnectedPrirozo;
                }
                else
                {
                    return;
                }
            }

            BluetoothModule.RenameCoupledPrirozo(prirozo.Id, name);
        }


        /// <summary>
        /// Counts every call as a connection and asks once for a store review: only after a fixed
        /// calendar date, from the 30th connection on, on firmware enum value 3 or higher, and
        /// while PromptforAppReview is still set.
        /// </summary>
        public async Task EngagementPopup()
        {
            SettingsModule.ConnectionCount++;

            if (DateTime.Compare(DateTime.Now, new DateTime(2023, 09, 10)) > 0 && SettingsModule.ConnectionCount >= 30 && (int)BluetoothModule.FirmwareVersion >= 3 && SettingsModule.PromptforAppReview)
            {
                // The flag is cleared before the request, so the review is not requested again
                // even if the request fails.
                SettingsModule.PromptforAppReview = false;

                await CrossStoreReview.Current.RequestReview(false);
            }
        }


        // Setup the lineup
        private void ExpanderInitialSetup()
        {

            // Rebuilds both device lists from the module's coupled devices, marks the connected
            // one, moves it to the top of ExpanderSnoozes and sets the expander and label flags.
            // Any exception is swallowed and leaves the lists as far as they were built.
            try
            {
                ExpanderSnoozes = new ObservableCollection<DisplayPrirozo>();
                DisplaySnoozes = new ObservableCollection<DisplayPrirozo>();

                // One DisplayPrirozo per coupled device goes into both lists, so the two lists
                // share their entries.
                foreach (var item in BluetoothModule.CoupledSnoozes)
                {
                    var s = new DisplayPrirozo(item.Name, item.Id, item.Product);

                    ExpanderSnoozes.Add(s);
                    DisplaySnoozes.Add(s);
                }



                // This finds the display entry for the connected device. If none matches,
                // LastConnectedPrirozo is null and no entry is marked current.
                LastConnectedPrirozo = DisplaySnoozes.FirstOrDefault(s => s.Id == BluetoothModule?.CoupledSnoozes?.FirstOrDefault(x => x.Id == BluetoothModule?.CurrentlyConnectedPrirozo?.Id)?.Id);

                if (LastConnectedPrirozo != null)
                    LastConnectedPrirozo.IsCurrent = true;

                // LINQ's OrderByDescending is stable and puts true first, so the current device
                // leads and the others keep the module's order; the new collection holds the same
                // entries.
                ExpanderSnoozes = new ObservableCollection<DisplayPrirozo>(ExpanderSnoozes.OrderByDescending(s => s.IsCurrent));

                // ShowExpander is true for one or more devices; ShowAdditionalLabel only for
                // exactly one.
                if (ExpanderSnoozes.Count > 0)
                {
                    ShowExpander = true;
                }
                else
                {
                    ShowExpander = false;
                }

                if (ExpanderSnoozes.Count == 1)
                {
                    ShowAdditionalLabel = true;
                }
                else
                {
                    ShowAdditionalLabel = false;
                }


            }
            catch (Exception ex)
            {

            }
        }


        #endregion

        #region [ Constructor ]

        /// <summary>
        /// Starts on the sound tab with every other panel hidden and the dB row compact. The
        /// product checks here read BluetoothModule at construction time.
        /// </summary>
        public MainScreenViewModel(INavigationService navigationService, IPageDialogService pageDialogService) : base(navigationService)
        {

            IsExpanded = false;
            _pageDialogService = pageDialogService;

            IsSoundVisible = true;
            IsIndicatorVisible = false;
            IsdBVisible = true;
            
                DBRowHeight = 40;
           

            IsLightVisible = false;
            IsToneVisible = false;

            if (IsButton)
            {
                // A Button playing its Bluetooth tone hides the menu bar; Button_BTStatusUpdate
                // applies the same rule on every status frame.
                if (BluetoothModule.StatusFrame.ToneSelection == (byte)JalviFen.Enums.ButtonTones.Bluetooth)
                {
                    IsButtonBTActive = true;
                    MenuBarHeight = 0;
                }
                else
                {
                    IsButtonBTActive = false;
                    MenuBarHeight = (Device.RuntimePlatform == "Android") ? 75 : 100;
                }
            }

             IsSchedulerVisible = false;
             IsTimerVisible = false;
             IsSettingsVisible = false;
             IsSettingsMenuVisible = false; IsSetupVisible = false; IsSetupInfoVisible = false; IsInfoMin = true; IsInfoMax = false;
             

            IsFadeOverrideVisible = false;

            AudioLevelModule = BaseModule<AudioLevelModule>.Instance;

        }


        #endregion

        #region [ Lifecycle Events ]

        /// <summary>
        /// Runs on every arrival at the page. Handlers are attached before each request is written
        /// so that the reply frame is caught, and scanning starts last. Original V2, V3/V4 and
        /// V5/V7 differ in which fade and schedule frames they ask for; Original V1 gets only
        /// status frames, which carry StopTimerV1.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {

            ExpanderInitialSetup();
            
            
            BluetoothModule.PrirozoDiscovered += BluetoothModule_PrirozoDiscovered;

            BluetoothModule.ScanTimeoutElapsed += BluetoothModule_ScanTimeoutElapsed;
            BluetoothModule.PrirozoConnectionLost += BluetoothModule_ConnectionLost;
            if (IsOriginal)
            {
                BluetoothModule.PrirozoStatusUpdated += Original_BTStatusUpdate;

                if (IsOriginalV2)
                {
                    BluetoothModule.PrirozoTimerOnScheduleUpdate += BluetoothModule_PrirozoTimerScheduleOnUpdate;
                    BluetoothModule.PrirozoTimerOffScheduleUpdate += BluetoothModule_PrirozoTimerScheduleOffUpdate;
                    // The on and off handlers attached above each rebuild Timers from their reply
                    // and then detach themselves.
                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.ScheduleRequest);
                }
                else if (IsOriginalV3 || IsOriginalV4)
                {
                    // V3 and V4 use the V1 fade frame.
                    BluetoothModule.PrirozoTimerOnScheduleUpdate += BluetoothModule_PrirozoTimerScheduleOnUpdate;
                    BluetoothModule.PrirozoTimerOffScheduleUpdate += BluetoothModule_PrirozoTimerScheduleOffUpdate;
                    BluetoothModule.PrirozoFadeUpdate += BluetoothModule_PrirozoFadeTimersUpdate;
                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.FadeRequest);
                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.ScheduleRequest);
                }
                else if (IsOriginalV5 || IsOriginalV7)
                {
                    BluetoothModule.PrirozoStatusUpdated += Original_BTStatusUpdate;
                    // V5/V7 reply in the Pro frame format; these handlers convert timer 0 into the
                    // simple Timers model instead of ProTimers.
                    BluetoothModule.PrirozoTimerProOnScheduleUpdate += BluetoothModule_PrirozoV5TimerScheduleOnUpdate;
                    BluetoothModule.PrirozoTimerProOffScheduleUpdate += BluetoothModule_PrirozoV5TimerScheduleOffUpdate;
                    BluetoothModule.PrirozoFadeProUpdate += BluetoothModule_PrirozoFadeProTimersUpdate;
                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.FadeRequest);
                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.ScheduleRequest);
                }
                
            }
            else if (IsButton)
            {
                // A Button uses the simple schedule frames and gets no fade request.
                BluetoothModule.PrirozoStatusUpdated += Button_BTStatusUpdate;

                BluetoothModule.PrirozoTimerOnScheduleUpdate += BluetoothModule_PrirozoTimerScheduleOnUpdate;
                BluetoothModule.PrirozoTimerOffScheduleUpdate += BluetoothModule_PrirozoTimerScheduleOffUpdate;

                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.ScheduleRequest);
            }
            else if (IsPro )
            {
                // Pro and Breez use per-slot schedules collected into ProTimers, plus Pro fade
                // frames and the other-settings frame that carries auto time and smart plug state.
                BluetoothModule.PrirozoStatusUpdated += Pro_BTStatusUpdate;

                BluetoothModule.PrirozoTimerProOnScheduleUpdate += BluetoothModule_PrirozoProTimerScheduleUpdate;
                BluetoothModule.PrirozoTimerProOffScheduleUpdate += BluetoothModule_PrirozoProTimerScheduleUpdate;

                BluetoothModule.PrirozoFadeProUpdate += BluetoothModule_PrirozoFadeProTimersUpdate;
                BluetoothModule.OtherSettingsUpdate += BluetoothModule_OtherSettingsUpdate;

                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.RequestOtherSettings);
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.FadeRequest);
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.ScheduleRequest);
            }
            else if(IsBreez)
            {
                BluetoothModule.PrirozoStatusUpdated += Breez_BTStatusUpdate;

                BluetoothModule.PrirozoTimerProOnScheduleUpdate += BluetoothModule_PrirozoProTimerScheduleUpdate;
                BluetoothModule.PrirozoTimerProOffScheduleUpdate += BluetoothModule_PrirozoProTimerScheduleUpdate;

                BluetoothModule.PrirozoFadeProUpdate += BluetoothModule_PrirozoFadeProTimersUpdate;

                BluetoothModule.OtherSettingsUpdate += BluetoothModule_OtherSettingsUpdate;
                // Breez also gets temperature frames and auto-temperature fields; the unit
                // preference is read before any temperature is displayed.
                BluetoothModule.TemperatureUpdate += BluetoothModule_Temperature;

                UseCelciusTemperature = SettingsModule.TemperatureCelcius;

                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.RequestOtherSettings);
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.FadeRequest);
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.ScheduleRequest);
            }

            else if (IsMoon)
            {
                // Moon gets status frames only.
                BluetoothModule.PrirozoStatusUpdated += Moon_BTStatusUpdate;
            }

            // The hour and minute picker rows are built only for products with the countdown
            // timer.
            if (HasTimer)
            {
                CreateTimerCollection();
            }

            // Every product gets the time sync and a status request.
            BluetoothModule.WriteSyncTimeCommand();

            BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.UpdateStatus);

            // Scanning starts on the thread pool and is awaited here; OnNavigatedTo is async void,
            // so its caller does not wait for it.
            await Task.Run(BluetoothModule.StartScanningAsync);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            UnsubscribeFromEvents();
        }

        /// <summary>
        /// Detaches the status handler that matches the current product, then the handlers shared
        /// by all products. Removing a delegate that is not attached is a no-op in C#, so the
        /// unconditional removals below also run when a handler was never attached.
        /// </summary>
        public void UnsubscribeFromEvents()
        {
            if (IsOriginal)
            {
                // Original V5/V7 attached this handler twice, so it is removed twice.
                BluetoothModule.PrirozoStatusUpdated -= Original_BTStatusUpdate;
                BluetoothModule.PrirozoStatusUpdated -= Original_BTStatusUpdate;
            }
            if (IsButton)
            {
                BluetoothModule.PrirozoStatusUpdated -= Button_BTStatusUpdate;
            }
            if (IsPro)
            {
                BluetoothModule.PrirozoStatusUpdated -= Pro_BTStatusUpdate;
            }
            if (IsBreez)
            {
                BluetoothModule.PrirozoStatusUpdated -= Breez_BTStatusUpdate;
            }
            if (IsMoon)
            {
                BluetoothModule.PrirozoStatusUpdated -= Moon_BTStatusUpdate;
            }
            BluetoothModule.PrirozoDiscovered -= BluetoothModule_PrirozoDiscovered;
            BluetoothModule.ScanTimeoutElapsed -= BluetoothModule_ScanTimeoutElapsed;
            BluetoothModule.PrirozoConnectionLost -= BluetoothModule_ConnectionLost;

            // The Pro schedule, other-settings and temperature handlers are removed whatever the
            // product.
            BluetoothModule.PrirozoTimerProOnScheduleUpdate -= BluetoothModule_PrirozoProTimerScheduleUpdate;
            BluetoothModule.PrirozoTimerProOffScheduleUpdate -= BluetoothModule_PrirozoProTimerScheduleUpdate;

            BluetoothModule.OtherSettingsUpdate -= BluetoothModule_OtherSettingsUpdate;

            BluetoothModule.TemperatureUpdate -= BluetoothModule_Temperature;
        }

        /// <summary>
        /// Teardown detaches the same handlers as leaving the page.
        /// </summary>
        public override void Destroy()
        {
            UnsubscribeFromEvents();
        }

        #endregion



        #region [ Start /Stop Timer Items]

        public ICommand StartStopTimerCommand => new Command(() => StartStopTimer());

        /// <summary>
        /// Starts the countdown stop timer from the picked hours and minutes. Example: 1 hour 5
        /// minutes shows "1 hr 5 mins", sets the stop time 65 minutes from now and writes 3900
        /// seconds; 2 hours and 0 minutes shows "2 hrs " with nothing after it. With both at 0, the
        /// text is empty, 0 seconds are written and the timer still shows as active.
        /// </summary>
        public void StartStopTimer()
        {
            CountdownDisplay = string.Empty;
            if (SelectedTimerHour > 0)
            {
                if (SelectedTimerHour > 1)
                {
                    CountdownDisplay = SelectedTimerHour.ToString() + " hrs ";

                }
                else
                {
                    CountdownDisplay = SelectedTimerHour.ToString() + " hr ";
                }
            }
            if (SelectedTimerMin > 0)
            {
                if (SelectedTimerMin > 1)
                {
                    CountdownDisplay = CountdownDisplay + SelectedTimerMin.ToString() + " mins";

                }
                else
                {
                    CountdownDisplay = CountdownDisplay + SelectedTimerMin.ToString() + " min";
                }
            }

            {
                DateTime timestamp = DateTime.Now;
                // Total seconds are hours * 3600 + minutes * 60; the same sum is written below.
                timestamp = timestamp.Add(new TimeSpan(0, 0, (SelectedTimerHour * 3600 + SelectedTimerMin * 60)));
                // "hh" keeps a leading zero on 12-hour times, such as "07:05 PM", unlike the "h:mm
                // tt" format used when status frames refresh this text.
                StopTimeDisplay = timestamp.ToString("hh:mm tt");
                // The meter starts full; later status frames set it to the share of time left.
                ProgressMeter = 100;
                BluetoothModule.WriteTimerCommand((uint)(SelectedTimerHour * 3600 + SelectedTimerMin * 60), SelectedTimerHour, SelectedTimerMin);
                IsStopTimerActive = true;
            }
        }

        public ICommand CancelStopTimerCommand => new Command(() => CancelStopTimer());

        public void CancelStopTimer()
        {
            IsStopTimerActive = false;
            // Zero seconds with zero hour and minute clears the countdown on the device;
            // IsStopTimerActive has already been cleared locally.
            BluetoothModule.WriteTimerCommand(0, 0, 0);
        }

        public int ProgressMeter { get { return progressMeter; } set { SetProperty(ref progressMeter, value); } }

        public string StopTimeDisplay { get { return stopTimeDisplay; } set { SetProperty(ref stopTimeDisplay, value); } }

        public string CountdownDisplay { get { return countdownDisplay; } set { SetProperty(ref countdownDisplay, value); } }

        public int SelectedTimerHour { get { return selectedTimerHour; } set { SetProperty(ref selectedTimerHour, value); } }

        public int SelectedTimerMin { get { return selectedTimerMin; } set { SetProperty(ref selectedTimerMin, value); } }

        public bool IsStopTimerActive { get { return _isStopTimerActive; } set { SetProperty(ref _isStopTimerActive, value); } }

        #endregion


        /// <summary>
        /// Builds 30 hour rows (-3..26) and 66 minute rows (-3..62). Rows outside 0..23 and 0..59
        /// are transparent padding, three on each side.
        /// </summary>
        private void CreateTimerCollection()
        {
            for (int i = -3; i <= 26; i++)
            {
                if (i < 0 || i >= 24)
                {
                    TimerHours.Add(new TimerHour { HourText = i.ToString(), HourTextColor = "Transparent" });

                }
                else
                {
                    TimerHours.Add(new TimerHour { HourText = i.ToString(), HourTextColor = "White" });
                }
            }

            for (int i = -3; i <= 62; i++)
            {
                if (i < 0 || i >= 60)
                {
                    TimerMinutes.Add(new TimerMinute { MinuteText = i.ToString(), MinuteTextColor = "Transparent" });
                }
                else
                {
                    TimerMinutes.Add(new TimerMinute { MinuteText = i.ToString(), MinuteTextColor = "White" });
                }
            }

        }



        public ObservableCollection<TimerModel> Timers
        {
            get => _timers;
            set
            {
                SetProperty(ref _timers, value);
            }
        }


        public TimeSpan StopTimerV1
        {
            get => _StopTimerV1;
            set
            {
                SetProperty(ref _StopTimerV1, value);
            }
        }

        /// <summary>
        /// Rebuilds Timers from a simple schedule frame. The rename handler is taken off the old
        /// collection before the swap and put on the new one after it, and CanAddTimer is raised
        /// because the count may have changed. The handler detaches itself, so a later frame needs
        /// a new subscription from OnNavigatedTo.
        /// </summary>
        private void BluetoothModule_PrirozoTimerScheduleOnUpdate(object sender, ScheduleResponseFrameObject scheduleResponseFrame)
        {

            if (Timers != null)
            {
                Timers.CollectionChanged -= TimersCollectionChanged;
            }

            var _prirozoTimerScheduleManager = new TimersManager(scheduleResponseFrame);
            _backupJsonTimers = _prirozoTimerScheduleManager.ReturnBackupJsonTimers();
            Timers = _prirozoTimerScheduleManager.Timers;
            Timers.CollectionChanged += TimersCollectionChanged;

            RaisePropertyChanged("CanAddTimer");

            BluetoothModule.PrirozoTimerOnScheduleUpdate -= BluetoothModule_PrirozoTimerScheduleOnUpdate;
        }

        /// <summary>
        /// Same rebuild for the off-schedule frame; whichever of the two frames is handled later
        /// decides the final Timers.
        /// </summary>
        private void BluetoothModule_PrirozoTimerScheduleOffUpdate(object sender, ScheduleResponseFrameObject scheduleResponseFrame)
        {

            if (Timers != null)
            {
                Timers.CollectionChanged -= TimersCollectionChanged;
            }

            var _prirozoTimerScheduleManager = new TimersManager(scheduleResponseFrame);
            _backupJsonTimers = _prirozoTimerScheduleManager.ReturnBackupJsonTimers();
            Timers = _prirozoTimerScheduleManager.Timers;
            Timers.CollectionChanged += TimersCollectionChanged;

            RaisePropertyChanged("CanAddTimer");

            BluetoothModule.PrirozoTimerOffScheduleUpdate -= BluetoothModule_PrirozoTimerScheduleOffUpdate;
        }

        //OG v1 end


        // Pro Schedule Start


        private void BluetoothModule_PrirozoProTimerScheduleUpdate(object sender, ScheduleProResponseFrameObject scheduleProResponseFrame)
        {
            
            // Frames are sorted by the name of their command; a frame with any other command is
            // not stored but still reaches the count check.
            if(scheduleProResponseFrame.Command.ToString().Equals("SendOnSchedule"))
            {
                ProStartScheduleFrames.Add(scheduleProResponseFrame);
            }
            else if(scheduleProResponseFrame.Command.ToString().Equals("SendOffSchedule"))
            {
                ProStopScheduleFrames.Add(scheduleProResponseFrame);
            }
            // Pro schedules arrive as one frame per slot and per on/off command. Timers are built
            // only after all 7 start and 7 stop frames are in, and the handlers are detached first
            // so that late frames cannot add to the lists again. The lists are then emptied for
            // the next request.
            if (ProStartScheduleFrames.Count() == 7 && ProStopScheduleFrames.Count() == 7)
            {

                BluetoothModule.PrirozoTimerProOnScheduleUpdate -= BluetoothModule_PrirozoProTimerScheduleUpdate;
                BluetoothModule.PrirozoTimerProOffScheduleUpdate -= BluetoothModule_PrirozoProTimerScheduleUpdate;
                ProTimers.Clear();
                MakeProTimers();
                ProStartScheduleFrames.Clear();
                ProStopScheduleFrames.Clear();

            }
        }

        /// <summary>
        /// V5/V7 firmware sends Pro-format frames. Only timer 0 is used, repacked into a
        /// ScheduleResponseFrameObject so that TimersManager builds Timers the same way as for the
        /// simple schedule. Frames for other timer numbers return early and leave the handler
        /// attached.
        /// </summary>
        private void BluetoothModule_PrirozoV5TimerScheduleOnUpdate(object sender, ScheduleProResponseFrameObject scheduleProResponseFrame)
        {

            if (scheduleProResponseFrame.TimerNumber != 0)
            {
                return;
            }

            if (Timers != null)
            {
                Timers.CollectionChanged -= TimersCollectionChanged;
            }

           
            var _prirozoTimerScheduleManager = new TimersManager(new ScheduleResponseFrameObject { 
                Command = scheduleProResponseFrame.Command,
                TimerEnableMask = scheduleProResponseFrame.TimerEnableMask,
                Timers = scheduleProResponseFrame.Timers
            });

            _backupJsonTimers = _prirozoTimerScheduleManager.ReturnBackupJsonTimers();
            Timers = _prirozoTimerScheduleManager.Timers;
            Timers.CollectionChanged += TimersCollectionChanged;

            RaisePropertyChanged("CanAddTimer");

            BluetoothModule.PrirozoTimerProOnScheduleUpdate -= BluetoothModule_PrirozoV5TimerScheduleOnUpdate;
        }

        private void BluetoothModule_PrirozoV5TimerScheduleOffUpdate(object sender, ScheduleProResponseFrameObject scheduleProResponseFrame)
        {
            if (scheduleProResponseFrame.TimerNumber != 0)
            {
                return;
            }

            if (Timers != null)
            {
                Timers.CollectionChanged -= TimersCollectionChanged;
            }

            var _prirozoTimerScheduleManager = new TimersManager(new ScheduleResponseFrameObject
            {
                Command = scheduleProResponseFrame.Command,
                TimerEnableMask = scheduleProResponseFrame.TimerEnableMask,
                Timers = scheduleProResponseFrame.Timers
            });

            _backupJsonTimers = _prirozoTimerScheduleManager.ReturnBackupJsonTimers();
            Timers = _prirozoTimerScheduleManager.Timers;
            Timers.CollectionChanged += TimersCollectionChanged;

            RaisePropertyChanged("CanAddTimer");

            BluetoothModule.PrirozoTimerProOffScheduleUpdate -= BluetoothModule_PrirozoV5TimerScheduleOffUpdate;
        }


        /////////////////////// Make all the timers ///////////////////////

        private void MakeProTimers()
        {
            // hasRollover marks a stop time that falls on the day after its start; it is reset for
            // each slot and appends "(Next Day)" to the display text.
            bool hasRollover = false;

            /////////////////////// Make all the timers ///////////////////////
            for (int alarmIndex = 0; alarmIndex < ProStartScheduleFrames.Count(); alarmIndex++)
            {

                hasRollover = false;

                // Start frame i and stop frame i are paired by their position in the lists, that
                // is by arrival order; the slot number comes from the start frame.
                ProTimer = new TimersModelPro();
                ProTimer.TimerNumber = ProStartScheduleFrames[alarmIndex].TimerNumber;
                ProTimer.TimerName = "Schedule " + (ProTimer.TimerNumber + 1).ToString();
                // The start frame's TimerSettings holds the volume and the stop frame's holds the
                // wake-up minutes.
                ProTimer.Volume = ProStartScheduleFrames[alarmIndex].TimerSettings;

                ProTimer.OnFanSpeed = ProStartScheduleFrames[alarmIndex].FanSpeed;
                ProTimer.OnTempThreshold = ProStartScheduleFrames[alarmIndex].TempThreshold;
                ProTimer.WakeupMinutes = ProStopScheduleFrames[alarmIndex].TimerSettings;
                ProTimer.OffFanSpeed = ProStopScheduleFrames[alarmIndex].FanSpeed;
                ProTimer.OffTempThreshold = ProStopScheduleFrames[alarmIndex].TempThreshold;

                // Bit x of the enable mask is day x, so a mask of 5 (binary 101) turns on days 0
                // and 2.
                ProTimer.StartMask = Enumerable.Range(0, 7).Select(x => ((ProStartScheduleFrames[alarmIndex].TimerEnableMask >> x) & 1) == 1).ToList();
                ProTimer.StopMask = Enumerable.Range(0, 7).Select(x => ((ProStopScheduleFrames[alarmIndex].TimerEnableMask >> x) & 1) == 1).ToList();
                // Each frame value is a minute of the week, the day index times 1440 plus the
                // minutes into that day; 10080 = 7 × 1440 is the end of the week.
                for (int weekdayTimer = 0; weekdayTimer < ProStartScheduleFrames[alarmIndex].Timers.Count(); weekdayTimer++)
                {
                    ProTimer.StartTimerFrame[weekdayTimer] = ProStartScheduleFrames[alarmIndex].Timers[weekdayTimer];
                    ProTimer.StopTimerFrame[weekdayTimer] = ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer];

                    // A slot counts as enabled if either mask has this day, even when its times
                    // are cleared.
                    if (ProTimer.StartMask[weekdayTimer] || ProTimer.StopMask[weekdayTimer])
                    {
                        ProTimer.TimerEnabled = true;
                    }

                    // Any value past 10080 marks the whole slot as unset and stops reading its
                    // days, so the slot is left out of ProTimers.
                    if (ProStartScheduleFrames[alarmIndex].Timers[weekdayTimer] > 10080 || ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] > 10080)
                    {
                        ProTimer.TimerSet = false;
                        break;
                    }


                    //////////Setting the START times////////////
                    if (ProStartScheduleFrames[alarmIndex].Timers[weekdayTimer] > 0 && ProStartScheduleFrames[alarmIndex].Timers[weekdayTimer] < 10080)
                    {
                        // Example: day 2 with value 3300 gives 3300 - 2880 = 420 minutes, 7:00.
                        // Each active day overwrites StartTime, so the last active day's time is
                        // the one shown.
                        ProTimer.TimerSet = true;
                        ProTimer.StartEnabled = true;
                        ProTimer.ActiveDays[weekdayTimer] = true;

                        ProTimer.StartTime = TimeSpan.FromMinutes((ushort)(ProStartScheduleFrames[alarmIndex].Timers[weekdayTimer] - (1440 * weekdayTimer)));
                        // A value a full day or more past the start of its own day gives a
                        // TimeSpan with whole days; only the hours and minutes are kept, so day 0
                        // with value 1500 gives 1:00.
                        if (ProTimer.StartTime.Days > 0)
                        {
                            ProTimer.StartTime = new TimeSpan(ProTimer.StartTime.Hours, ProTimer.StartTime.Minutes, 0);

                        }
                    }

                    // Sunday midnight has two encodings on day 0: 0 with the mask bit set, and
                    // 10080, which ToggleProEnabled writes for a disabled slot. Both decode to a
                    // 0:00 start.
                    if (weekdayTimer == 0)
                    {
                        if (ProStartScheduleFrames[alarmIndex].Timers[weekdayTimer] == 0 && ProTimer.StartMask[weekdayTimer])
                        {
                            ProTimer.TimerSet = true;
                            ProTimer.StartEnabled = true;
                            ProTimer.ActiveDays[weekdayTimer] = true;

                            ProTimer.StartTime = TimeSpan.FromMinutes(0);
                        }

                        if (ProStartScheduleFrames[alarmIndex].Timers[weekdayTimer] == 10080)
                        {
                            ProTimer.TimerSet = true;
                            ProTimer.StartEnabled = true;
                            ProTimer.ActiveDays[0] = true;

                            ProTimer.StartTime = TimeSpan.FromMinutes(0);
                        }
                    }


                    //////////Setting the STOP times////////////
                    if (!ProTimer.StartEnabled)
                    {
                       
                            // A stop is decoded on its own only while no start has been found in
                            // the days read so far. StartEnabled changes day by day, so a start
                            // found on a later day does not re-read earlier stops.
                            if (ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] > 0 && ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] < 10080)
                            {
                                ProTimer.TimerSet = true;
                                ProTimer.StopEnabled = true;
                                ProTimer.ActiveDays[weekdayTimer] = true;
                                ProTimer.StopTime = TimeSpan.FromMinutes((ushort)(ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] - (1440 * weekdayTimer)));
                            }

                            if (weekdayTimer == 0)
                            {
                                if (ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] == 0 && ProTimer.StopMask[weekdayTimer])
                                {
                                    ProTimer.TimerSet = true;
                                    ProTimer.StopEnabled = true;
                                    ProTimer.ActiveDays[weekdayTimer] = true;
                                    ProTimer.StopTime = TimeSpan.FromMinutes(0);
                                }

                                if (ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] == 10080)
                                {
                                    ProTimer.TimerSet = true;
                                    ProTimer.StopEnabled = true;
                                    ProTimer.ActiveDays[weekdayTimer] = true;
                                    ProTimer.StopTime = TimeSpan.FromMinutes(0);
                                }
                            }
                        

                    }
                    else
                    {
                        // With a start present, the stop sets only StopEnabled and the time; the
                        // active days come from the starts.
                        if (ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] > 0 && ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] < 10080)
                        {
                            ProTimer.TimerSet = true;
                            ProTimer.StopEnabled = true;
                            

                            // A Saturday stop that wraps past the end of the week is stored as
                            // minutes into Sunday, below 1440, and is taken as it is: 360 means
                            // 6:00 the next day.
                            if (weekdayTimer == 6 && ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] < 1440)
                            {
                                hasRollover = true;
                                ProTimer.StopTime = TimeSpan.FromMinutes(ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer]);
                            }
                            else
                            {
                                if (ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] < 1440 * (weekdayTimer + 1))
                                {
                                    ProTimer.StopTime = TimeSpan.FromMinutes((ushort)(ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] - (1440 * weekdayTimer)));

                                }
                                // A stop at or past the end of its own day belongs to the next
                                // day: on day 1, a stop of 3300 is past 2880, so 3300 - 1440 -
                                // 1440 = 420 gives 7:00 (Next Day).
                                if (ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] >= (1440 * (weekdayTimer + 1)))
                                {
                                    hasRollover = true;
                                    ProTimer.StopTime = TimeSpan.FromMinutes((ushort)(ProStopScheduleFrames[alarmIndex].Timers[weekdayTimer] - (1440 * weekdayTimer) - 1440));
                                }

                            }
                        }
                    }
                    
                }



                // Only slots with a decoded time are listed, with text such as "11:00 PM - 7:00 AM
                // (Next Day)", "7:00 AM (Start)" or "7:00 AM (Stop)". new DateTime(ticks) lets the
                // TimeSpan be formatted as a time of day.
                if (ProTimer.TimerSet)
                {
                    if (ProTimer.StartEnabled && ProTimer.StopEnabled)
                    {
                        ProTimer.DisplayTime = new DateTime(ProTimer.StartTime.Ticks).ToString("h:mm tt") + " - " + new DateTime(ProTimer.StopTime.Ticks).ToString("h:mm tt");
                        if (hasRollover)
                        {
                            ProTimer.DisplayTime = ProTimer.DisplayTime + " (Next Day)";
                        }

                    }
                    if (ProTimer.StartEnabled && !ProTimer.StopEnabled)
                    {
                        ProTimer.DisplayTime = new DateTime(ProTimer.StartTime.Ticks).ToString("h:mm tt") + " (Start)";

                    }
                    if (ProTimer.StopEnabled && !ProTimer.StartEnabled)
                    {
                        ProTimer.DisplayTime = new DateTime(ProTimer.StopTime.Ticks).ToString("h:mm tt") + " (Stop)";

                    }
                    ProTimers.Add(ProTimer);
                }


            }
            /////////////////////// END Make all the timers ///////////////////////

            RaisePropertyChanged("CanAddProTimer");
        }

        //Pro Schedule End
        private void Original_BTStatusUpdate(object sender, PrirozoStatusUpdatedEventArgs e)
        {
            // While position 2 is selected the whole frame is skipped, so motor, light and V1
            // timer values keep their last values until another tab is chosen.
            if (positionMenu == 2 && !IsButton)
            {
                return;
            }
            else
            {
                MotorSpeed = e.StatusUpdate.MotorSpeed;
                MotorEnabled = e.StatusUpdate.MotorEnabled;
                if (HasNightLight)
                {
                    ReadNightLight_Old(e.StatusUpdate.NightlightEnabledPrirozo, e.StatusUpdate.NightlightLevel1, e.StatusUpdate.NightlightEnabledApp);
                }
                if (IsOriginalV1)
                {
                    

                    // V1 keeps its stop time in the status frame; the scheduler counts as active
                    // while the device still has time remaining.
                    StopTimerV1 = new TimeSpan(Convert.ToInt32(e.StatusUpdate.TimerHour), Convert.ToInt32(e.StatusUpdate.TimerMinute), 0);
                    IsSchedulerV1Active = e.StatusUpdate.TimeRemaining != 0;

                }
            }
        }

        private void Pro_BTStatusUpdate(object sender, PrirozoStatusUpdatedEventArgs e)
        {
            MotorSpeed = e.StatusUpdate.MotorSpeed;
            MotorEnabled = e.StatusUpdate.MotorEnabled;
            ReadNightLight_Old(e.StatusUpdate.NightlightEnabledPrirozo, e.StatusUpdate.NightlightLevel1, e.StatusUpdate.NightlightEnabledApp);

            // The countdown values are refreshed only when the device reports both a set duration
            // and time left; IsStopTimerActive below follows the remaining time alone.
            if (e.StatusUpdate.TimerHour + e.StatusUpdate.TimerMinute > 0 && e.StatusUpdate.TimeRemaining > 0)
            {
                DateTime timestamp = DateTime.Now;
                timestamp = timestamp.Add(new TimeSpan(0, 0, (int)e.StatusUpdate.TimeRemaining));
                StopTimeDisplay = timestamp.ToString("h:mm tt");
                // Share of the set duration left, as a percentage: 1 hour 30 minutes set (5400 s)
                // with 2700 s left gives 50.
                ProgressMeter = (int)((100 * e.StatusUpdate.TimeRemaining) / (e.StatusUpdate.TimerHour * 3600f + e.StatusUpdate.TimerMinute * 60f));

                var timeString = string.Empty;
                var timeString2 = string.Empty;
                var hours = e.StatusUpdate.TimeRemaining / 3600;
                // Minutes left in the current hour are rounded up, so 125 s left shows "3 mins".
                var mins = Math.Ceiling((float)((e.StatusUpdate.TimeRemaining) % 3600) / 60);
                if (hours > 0)
                {
                    if (hours > 1)
                    {
                        timeString = hours.ToString() + " hrs ";

                    }
                    else
                    {
                        timeString = hours.ToString() + " hr ";
                    }
                }
                if (mins > 0)
                {
                    if (mins > 1)
                    {
                        timeString2 = mins.ToString() + " mins";

                    }
                    else
                    {
                        timeString2 = timeString2 + mins.ToString() + " min";
                    }
                }

                CountdownDisplay = timeString + timeString2;
            }
            IsStopTimerActive = (e.StatusUpdate.TimeRemaining != 0);
        }



        private void Button_BTStatusUpdate(object sender, PrirozoStatusUpdatedEventArgs e)
        {
            MotorSpeed = e.StatusUpdate.MotorSpeed;
            MotorEnabled = e.StatusUpdate.MotorEnabled;
            SoundMode = e.StatusUpdate.ToneSelection;
            // The tone index also carries Bluetooth mode: the Bluetooth tone hides the menu bar,
            // and any other tone shows it at the platform height.
            if (SoundMode == (byte)JalviFen.Enums.ButtonTones.Bluetooth)
            {
                IsButtonBTActive = true;
                MenuBarHeight = 0;
            }
            else
            {
                IsButtonBTActive = false;
                MenuBarHeight = (Device.RuntimePlatform == "Android") ? 75 : 100;
            }
        }

        private void Breez_BTStatusUpdate(object sender, PrirozoStatusUpdatedEventArgs e)
        {
            MotorSpeed = e.StatusUpdate.MotorSpeed;
            MotorEnabled = e.StatusUpdate.MotorEnabled;
            FanEnabled = e.StatusUpdate.FanEnabled;
            FanSpeed = e.StatusUpdate.FanSpeed;

            // The device counts as on if the fan, the white-noise motor or auto-temperature is on;
            // AutoTempEnabled comes from the other-settings frame, not from this status frame.
            if (FanEnabled || MotorEnabled || AutoTempEnabled)
            {
                BreezEnabled = true;
            }
            else
            {
                BreezEnabled = false;
            }

            // Speeds move in tens, so a fan speed of 70 gives level 7 and a meter of 0.7; integer
            // division drops any units digit.
            CurrentAirspeed = FanSpeed / 10;
            CurrentVolumeLevel = MotorSpeed / 10;

            WNMeterLevel = CurrentVolumeLevel / 10f;
            AirflowMeterLevel = CurrentAirspeed / 10f;

            ReadNightLight_Old(e.StatusUpdate.NightlightEnabledPrirozo, e.StatusUpdate.NightlightLevel1, e.StatusUpdate.NightlightEnabledApp);
        }

        float _WNMeterLevel = 0.1f;
       

        private void Moon_BTStatusUpdate(object sender, PrirozoStatusUpdatedEventArgs e)
        {
            
            IsMoonSoundEnabled = e.StatusUpdate.MoonSoundEnabled;
            MoonVolume = e.StatusUpdate.MoonVolume;
            MoonTone = e.StatusUpdate.MoonTone;

            // IsMoonOn mirrors the sound-enabled flag.
            if (IsMoonSoundEnabled)
            {
                IsMoonOn = true;
            }
            else
            {
                IsMoonOn = false;

            }
        }

        // RTC START    
        private void BluetoothModule_ConnectionLost(object sender, DeviceEventArgs e)
        {
            // Nothing happens once App.ClosingTime is set. Otherwise the navigation is posted to
            // the main thread, where Xamarin.Forms expects UI work, whichever thread raised the
            // event.
            if (App.ClosingTime)
            { return; }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.NavigateAsync("/Connecting");
            });
            }
        }

                

        private void BluetoothModule_OtherSettingsUpdate(object sender, OtherSettingsResponseFrameObject responseFrame)
        {
            // Auto time counts as on only when both DST sync and real-time sync are reported.
            AutoTimeEnabled = responseFrame.DSTSynced == true && responseFrame.RealTimeSynced == true ? true : false;
            SmartPlugEnabled = responseFrame.SmartPlugEnabled;

            if (IsBreez)
            {
                AutoTempEnabled = responseFrame.AutoTempEnabled;
                // A threshold under 60 is replaced by 75 for display and meter; a threshold of 80
                // gives a meter of (80 - 60) * 0.025 = 0.5.
                AutoTemperature = responseFrame.AutoTempThreshold >= MinAutoTemp ? responseFrame.AutoTempThreshold : 75;
                AutoTemperatureDisplay = GetDisplayTemperature(AutoTemperature);
                AutoTempMeter = (AutoTemperature - MinTemp) * 0.025f;
                // Same countdown formatting as Pro_BTStatusUpdate, fed from this frame's off-timer
                // fields.
                if (responseFrame.TimerOffHour + responseFrame.TimerOffMinute > 0 && responseFrame.TimerOffSeconds > 0)
                {
                    DateTime timestamp = DateTime.Now;
                    timestamp = timestamp.Add(new TimeSpan(0, 0, responseFrame.TimerOffSeconds));
                    StopTimeDisplay = timestamp.ToString("h:mm tt");
                    ProgressMeter = (int)(100 * responseFrame.TimerOffSeconds / (responseFrame.TimerOffHour * 3600f + responseFrame.TimerOffMinute * 60f));


                    var timeString = string.Empty;
                    var timeString2 = string.Empty;
                    var hours = responseFrame.TimerOffSeconds / 3600;
                    var mins = Math.Ceiling((float)((responseFrame.TimerOffSeconds) % 3600) / 60);
                    if (hours > 0)
                    {
                        if (hours > 1)
                        {
                            timeString = hours.ToString() + " hrs ";

                        }
                        else
                        {
                            timeString = hours.ToString() + " hr ";
                        }
                    }
                    if (mins > 0)
                    {
                        if (mins > 1)
                        {
                            timeString2 = mins.ToString() + " mins";

                        }
                        else
                        {
                            timeString2 = timeString2 + mins.ToString() + " min";
                        }
                    }

                    CountdownDisplay = timeString + timeString2;
                }
                // For Breez, this frame rather than the status frame drives IsStopTimerActive.
                IsStopTimerActive = (responseFrame.TimerOffSeconds > 0);
            }


        }
        // RTC End

        private void BluetoothModule_CapSettings(object sender, CapSettingsResponseFrameObject capSettingsResponseFrameObject)
        {
        }

        #region [ Discovery Event Handlers ]
        private void BluetoothModule_PrirozoDiscovered(object sender, DeviceEventArgs e)
        {
            // Marks a listed device as seen in the running scan; the entries are shared with
            // ExpanderSnoozes, so the flag shows in both lists. Devices that are not listed are
            // ignored.
            var displayPrirozo = DisplaySnoozes?.FirstOrDefault(s => s.Id == e.Device.Id);
            if (displayPrirozo != null)
            {
                displayPrirozo.DiscoveredThisScan = true;
            }
        }

        public bool IsSearchingFor => BluetoothModule.ScanningState == ScanningState.Scanning;

        /// <summary>
        /// Runs the scan-timeout handler on the thread pool. The handler is async void, so the
        /// returned task completes when the handler reaches its first await.
        /// </summary>
        public Task IsSearchingForPrirozo(object sender, EventArgs e) => Task.Run(() => BluetoothModule_ScanTimeoutElapsed(sender, e));

        /// <summary>
        /// After the scan restarts, each entry's flag for this scan moves to the last-scan flag and
        /// is reset, so a device missed in one scan shows as missing until it is found again.
        /// </summary>
        private async void BluetoothModule_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            await BluetoothModule.StartScanningAsync();


            if (ExpanderSnoozes != null)
            {
                foreach (var s in ExpanderSnoozes)
                {
                    s.DiscoveredLastScan = s.DiscoveredThisScan;
                    s.DiscoveredThisScan = false;
                }
            }
        }
        #endregion

        #region[ Animation ]

     
       

        /// <summary>
        /// Opacity for the add button: faded to 0.2 at the 7-timer limit that ExecuteAddTimer
        /// enforces, otherwise 1.
        /// </summary>
        public double CanAddTimer
        {
            get
            {
                if (Timers.Count >= 7)
                {
                    return 0.2;

                }
                return 1;
            }

        }
        /// <summary>
        /// Same for the 7 Pro slots, matching the limit in AddProTimer.
        /// </summary>
        public double CanAddProTimer
        {
            get
            {
                if (ProTimers.Count >= 7)

                {
                    return 0.2;

                }
                return 1;
            }
        }
        #endregion


        #region[Left Settings]

        //Expandable View Model
        public ObservableCollection<DisplayPrirozo> DisplaySnoozes
        {
            get => _displaySnoozes;
            set
            {
                SetProperty(ref _displaySnoozes, value);
            }
        }

        public ObservableCollection<DisplayPrirozo> ExpanderSnoozes
        {
            get => _expanderSnoozes;
            set
            {
                SetProperty(ref _expanderSnoozes, value);
            }
        }

        #endregion

        #region[Other]
        public bool AutoTimeEnabled
        {
            get => _autoTimeEnabled;
            set
            {
                SetProperty(ref _autoTimeEnabled, value);
            }
        }

        public bool BreezEnabled
        {
            get => _breezEnabled;
            set
            {
                SetProperty(ref _breezEnabled, value);
            }
        }
        public int CurrentVolumeLevel
        {
            get => _currentVolumeLevel;
            set
            {
                SetProperty(ref _currentVolumeLevel, value);
            }
        }

        public int CurrentAirspeed
        {
            get => _currentAirspeed;
            set
            {
                SetProperty(ref _currentAirspeed, value);
            }
        }

        public bool CustomTimerSettings
        {
            get => _CustomTimerSettings;
            set
            {
                SetProperty(ref _CustomTimerSettings, value);
            }
        }


        public int DBRowHeight
        {
            get => _dBRowHeight;
            set
            {

                SetProperty(ref _dBRowHeight, value);
            }
        }

        public bool FanEnabled
        {
            get { return _fanEnabled; }
            set
            {
                SetProperty(ref _fanEnabled, value);
            }
        }

        public ushort FanSpeed
        {
            get { return _fanSpeed; }
            set
            {
                SetProperty(ref _fanSpeed, value);
            }
        }

        public bool MotorEnabled
        {
            get { return _motorEnabled; }
            set
            {
                SetProperty(ref _motorEnabled, value);
            }
        }

        public ushort MotorSpeed
        {
            get { return _motorSpeed; }
            set
            {
                SetProperty(ref _motorSpeed, value);
                // CurrentMotorLevel is derived from this value, so its change notice is raised
                // here.
                RaisePropertyChanged("CurrentMotorLevel");
            }
        }

        public bool IsButtonBTActive
        {
            get => _isButtonBTActive;
            set
            {
                SetProperty(ref _isButtonBTActive, value);
            }
        }
        public bool IsdBVisible
        {
            get => _isdBVisible;
            set
            {
                SetProperty(ref _isdBVisible, value);
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                SetProperty(ref _isExpanded, value);
            }
        }

        public bool IsIndicatorVisible
        {
            get => _isIndicatorVisible;
            set
            {
                SetProperty(ref _isIndicatorVisible, value);
            }
        }

        public bool IsInfoMin
        {
            get => _isInfoMin;
            set
            {
                SetProperty(ref _isInfoMin, value);
            }
        }

        public bool IsInfoMax
        {
            get => _isInfoMax;
            set
            {
                SetProperty(ref _isInfoMax, value);
            }
        }

        public bool IsSetupInfoVisible
        {
            get => _isSetupInfoVisible;
            set
            {
                SetProperty(ref _isSetupInfoVisible, value);
            }
        }

        public bool IsSetupVisible
        {
            get => _isSetupVisible;
            set
            {
                SetProperty(ref _isSetupVisible, value);
            }
        }

        public bool IsSetProSchedule
        {
            get { return _isSetProSchedule; }
            set
            {
                SetProperty(ref _isSetProSchedule, value);
            }
        }

        public bool IsViewProSchedule
        {
            get { return _isViewProSchedule; }
            set
            {
                SetProperty(ref _isViewProSchedule, value);
            }
        }


        public DisplayPrirozo LastConnectedPrirozo
        {
            get => _lastConnectedPrirozo;
            set
            {
                SetProperty(ref _lastConnectedPrirozo, value);
            }
        }

        public int MenuBarHeight
        {
            get => _menuBarHeight;
            set
            {
                SetProperty(ref _menuBarHeight, value);
            }
        }

        /// <summary>
        /// Bound so that the UI can follow the selected tab; the codes are set by the tab handlers.
        /// </summary>
        public int positionMenu
        {
            get => _positionMenu;
            set
            {
                SetProperty(ref _positionMenu, value);
            }
        }

        public TimersModelPro ProTimer
        {
            get => _proTimer;
            set
            {
                SetProperty(ref _proTimer, value);
            }
        }

        public ObservableCollection<TimersModelPro> ProTimers
        {
            get => _proTimers;
            set
            {
                SetProperty(ref _proTimers, value);
            }
        }

        public bool SaveTimerProEnabled
        {
            get => _saveTimerProEnabled;
            set
            {
                SetProperty(ref _saveTimerProEnabled, value);
            }
        }

        public bool ShowAdditionalLabel
        {
            get => _showAdditionalLabel;
            set
            {
                SetProperty(ref _showAdditionalLabel, value);
            }
        }
        public bool ShowDeleteProTimer
        {
            get => _showDeleteProTimer;
            set
            {
                SetProperty(ref _showDeleteProTimer, value);
            }
        }
        public bool ShowExpander
        {
            get => _showExpander;
            set
            {
                SetProperty(ref _showExpander, value);
            }
        }
        public bool ShowPopUp
        {
            get => _showPopUp;
            set
            {
                SetProperty(ref _showPopUp, value);
            }
        }


        public bool SmartPlugEnabled
        {
            get => _smartPlugEnabled;
            set
            {
                SetProperty(ref _smartPlugEnabled, value);
            }
        }


        public int SoundMode
        {
            get => _soundMode;
            set
            {
                SetProperty(ref _soundMode, value);

                // The image, label and opacity all depend on SoundMode, so their change notices
                // are raised with it.
                RaisePropertyChanged("SoundModeImage");
                RaisePropertyChanged("SoundModeLabel");
                RaisePropertyChanged("SoundModeOpacity");

            }
        }
        public TimeSpan StartTimePro
        {
            get => _StartTimePro;
            set
            {
                SetProperty(ref _StartTimePro, value);
            }
        }

        public TimeSpan StopTimePro
        {
            get => _StopTimePro;
            set
            {
                SetProperty(ref _StopTimePro, value);
            }
        }

        public float WNMeterLevel
        {
            get => _WNMeterLevel;
            set
            {
                SetProperty(ref _WNMeterLevel, value);
            }
        }
        public bool IsMoonOn
        {
            get
            {
                return isMoonOn;
            }
            set
            {
                SetProperty(ref isMoonOn, value);
            }
        }

        public bool IsMoonSoundEnabled
        {
            get
            {
                return isMoonSoundEnabled;
            }
            set
            {
                SetProperty(ref isMoonSoundEnabled, value);
            }
        }

        public uint MoonVolume
        {
            get
            {
                return moonVolume;
            }
            set
            {
                SetProperty(ref moonVolume, value);
            }
        }

        public uint MoonTone
        {
            get
            {
                return moonTone;
            }
            set
            {
                SetProperty(ref moonTone, value);

            }
        }


        #endregion



        #region[ Sound Options]

        public ICommand PowerButtonPress
        {
            get
            {
                return new Command(() => MotorPower());
            }
        }

        /// <summary>
        /// Only writes the opposite motor state; MotorEnabled itself changes when the next status
        /// frame arrives.
        /// </summary>
        private void MotorPower()
        {
            if (MotorEnabled)
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled,0);
            }
            else
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled, 1);
            }
        }

        public ICommand VolumeUpPress
        {
            get
            {
                return new Command(() => VolumeUpCommand());
            }
        }

        private void VolumeUpCommand()
        {
            if (MotorEnabled)
            {
                // Level 9 or lower can still go up: a non-Button at speed 90 writes 100, and a
                // Button at speed 8 writes 9. With the motor off, the press turns it on and leaves
                // the speed alone.
                if (CurrentMotorLevel <= 9)
                {

                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorSpeed, (byte)(MotorSpeed + VolumeStep));
                }
            }
            else
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled, 1);
            }
        }

        public ICommand VolumeDownPress
        {
            get
            {
                return new Command(() => VolumeDownCommand());
            }
        }

        private void VolumeDownCommand()
        {
            if (MotorEnabled)
            {
                // Level 2 or higher can go down: speed 20 writes 10, and a Button at 1 writes 0.
                // As with volume up, a press while the motor is off turns it on.
                if (CurrentMotorLevel >= 2)
                {
                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorSpeed, (byte)(MotorSpeed - VolumeStep));
                }
            }
            else
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled, 1);
            }
        }

        public ICommand NextSoundPress
        {
            get
            {
                return new Command(() => NextSound());
            }
        }

        private void NextSound()
        {
            if (MotorEnabled)
            {
                // Cycles the tones 0 → 1 → … → 5 → 0, and any value outside 0..4 goes back to 0;
                // SoundMode itself changes with the next status frame.
                switch (SoundMode)
                {
                    case 0:
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.ToneSelection, 1);
                        break;
                    case 1:
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.ToneSelection, 2);
                        break;
                    case 2:
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.ToneSelection, 3);
                        break;
                    case 3:
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.ToneSelection, 4);
                        break;
                    case 4:
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.ToneSelection, 5);
                        break;
                    default:
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.ToneSelection, 0);
                        break;
                }
            }
            else
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled, 1);
            }
        }


        public DelegateCommand DBView =>
                   _dBView ?? (_dBView = new DelegateCommand(() => ExecuteDBView()));


        /// <summary>
        /// Leaves live measurement: the module stops and the row returns to the compact dB button.
        /// </summary>
        void ExecuteDBView()
        {
            AudioLevelModule.StopMeasurements();
            IsdBVisible = true;
            DBRowHeight = 40;
            IsIndicatorVisible = false;
        }

        public ICommand DBButtonPress
        {
            get
            {
                return new Command(() => DBCommand());
            }
        }

        void DBCommand()
        {

            // The meter runs only after calibration has set "IsCalibrated"; the row grows to 80 to
            // fit the live readings.
            if (Preferences.Get("IsCalibrated", false))
            {
                AudioLevelModule.StartMeasurements();
                IsdBVisible = false;
                DBRowHeight = 80;
                IsIndicatorVisible = true;
            }
            else
            {
                App.Current.MainPage.DisplayAlert("Decibel Meter (db) is disabled", "To enable dB Meter, please run the calibration in the setting tab.", "Got it");
            }
        }

        #endregion


        #region[ Light Options]
        /// <summary>
        /// Turns a reported light state into NightLightState, CurrentLightlevel, IsNightMode and
        /// IsLightEnabled. Example: on at brightness 60 gives Medium with level 50, while
        /// brightness 0 with the app night-mode flag gives NightMode. When the light is off or in
        /// night mode, CurrentLightlevel keeps its previous band.
        /// </summary>
        private void ReadNightLight_Old(bool IsNightLightOn, int Brightness, bool IsNightLightModeEnabled)
        {
            if (IsNightLightModeEnabled && Brightness == BrightnessOff)
            {
                NightLightState = LightState.NightMode;
                IsNightMode = true;
            }
            else
            {
                // A light reported on with a brightness under 50, including 0 without the
                // night-mode flag, counts as Low.
                if (IsNightLightOn)
                {
                    if (Brightness >= BrightnessHigh)
                    {
                        NightLightState = LightState.High;
                        CurrentLightlevel = BrightnessHigh;
                    }
                    else if (Brightness >= BrightnessMed)
                    {
                        NightLightState = LightState.Medium;
                        CurrentLightlevel = BrightnessMed;
                    }
                    else
                    {
                        NightLightState = LightState.Low;
                        CurrentLightlevel = BrightnessLow;
                    }
                    IsNightMode = false;
                }
                else
                {
                    NightLightState = LightState.Off;
                    IsNightMode = false;
                }
            }
            // The light counts as enabled only when it is on and not in night mode.
            IsLightEnabled = IsNightLightOn && !IsNightMode;
        }

        /// <summary>
        /// Variant that also sets the label and the meter (1.0, 0.67 or 0.33). It classifies the
        /// brightness even when the light is off and leaves IsLightEnabled equal to the on flag;
        /// night mode is detected the same way.
        /// </summary>
        private void ReadNightLight(bool IsNightLightOn, int Brightness, bool IsNightLightModeEnabled)
        {
            if (IsNightLightModeEnabled && Brightness == BrightnessOff)
            {
                NightLightState = LightState.NightMode;
                LightLabel = "Night Mode";
                IsNightMode = true;
                IsLightEnabled = false;
            }
            else
            {
                if (Brightness >= BrightnessHigh)
                {
                    NightLightState = LightState.High;
                    CurrentLightlevel = BrightnessHigh;
                    LightLabel = "High";
                    LightMeter = 1.0f;

                }
                else if (Brightness >= BrightnessMed)
                {
                    NightLightState = LightState.Medium;
                    CurrentLightlevel = BrightnessMed;
                    LightLabel = "Medium";
                    LightMeter = 0.67f;

                }
                else
                {
                    NightLightState = LightState.Low;
                    CurrentLightlevel = BrightnessLow;
                    LightLabel = "Low";
                    LightMeter = 0.33f;

                }
                IsNightMode = false;
                IsLightEnabled = IsNightLightOn;
            }
        }

        public ICommand WriteNightLightCommand => new Command(WriteNightLight);



        /// <summary>
        /// Writes a chosen light state. The bytes sent are 20 and 30 for Low, 50 and 60 for Medium,
        /// 90 and 100 for High, and 0 and 0 for Off and NightMode; Off also sends the light as off.
        /// Choosing NightMode while already in night mode turns the light off.
        /// </summary>
        private void WriteNightLight(object obj)
        {
            if (obj is LightState lightState)
            {
                int brightness = BrightnessOff;

                var nightLightOn = true;

                if (lightState == LightState.NightMode && IsNightMode)
                {
                    lightState = LightState.Off;
                }

                switch (lightState)
                {
                    case LightState.Off:
                        nightLightOn = false;
                        break;
                    case LightState.Low:
                        brightness = BrightnessLow;
                        break;
                    case LightState.Medium:
                        brightness = BrightnessMed;
                        break;
                    case LightState.High:
                        brightness = BrightnessHigh;
                        break;
                    case LightState.NightMode:
                        // The night-mode tip shows once, recorded under "IsNightMode", or every
                        // time while ToolTipsOn is set.
                        if (!Preferences.Get("IsNightMode", false) ||  Preferences.Get("ToolTipsOn", false))
                        {
                            if (!Preferences.Get("IsNightMode", false) ||  Preferences.Get("ToolTipsOn", false))
                            {
                                App.Current.MainPage.DisplayAlert("Night Mode", "Night Mode ensures the lights remain off when the device is touched.", "Got it");
                                Preferences.Set("IsNightMode", true);
                            }
                        }
                        break;
                    default:
                        nightLightOn = false;

                        break;
                }

                BluetoothModule.WriteNightlightCommand(nightLightOn, (byte)brightness, (byte)(brightness == BrightnessOff ? brightness : brightness + 10));

            }
        }

        public ICommand ToggleNightModeCommand => new Command(ToggleNightMode);

        /// <summary>
        /// Entering night mode writes the light on at brightness 0; leaving it writes the light off
        /// with the Low bytes.
        /// </summary>
        private void ToggleNightMode()
        {
            if (!IsNightMode)
            {
                if (!Preferences.Get("IsNightMode", false) ||  Preferences.Get("ToolTipsOn", false))
                {
                    if (!Preferences.Get("IsNightMode", false) || Preferences.Get("ToolTipsOn", false))
                    {
                        App.Current.MainPage.DisplayAlert("Night Mode", "Night Mode ensures the lights remain off when the device is touched.", "Got it");
                        Preferences.Set("IsNightMode", true);
                    }
                }

                BluetoothModule.WriteNightlightCommand(true, 0, 0);
            }
            else
            {
                BluetoothModule.WriteNightlightCommand(false, BrightnessLow, 30);
            }
        }

        public ICommand ToggleLightCommand => new Command(ToggleLight);

        /// <summary>
        /// Night mode exits to Low. An enabled light is switched off with its band in both bytes,
        /// so it can come back at the same band. A disabled light comes back at its last band, or
        /// at Low if no band has been recorded yet.
        /// </summary>
        private void ToggleLight()
        {
            if (IsNightMode)
            {
                BluetoothModule.WriteNightlightCommand(true, BrightnessLow, 30);
            }
            else
            {
                if (IsLightEnabled)
                {
                    BluetoothModule.WriteNightlightCommand(false, CurrentLightlevel, CurrentLightlevel);
                }
                else if (!IsLightEnabled && CurrentLightlevel == BrightnessOff)
                {
                    BluetoothModule.WriteNightlightCommand(true, BrightnessLow, 30);
                }
                else if (!IsLightEnabled && CurrentLightlevel != 0)
                {
                    BluetoothModule.WriteNightlightCommand(true, CurrentLightlevel, (byte)(CurrentLightlevel + 10));
                }
            }
        }

        public ICommand IncreaseBrightnessCommand => new Command(IncreaseBrightness);

        /// <summary>
        /// With the light off, the press only switches it back on at its last band rather than
        /// stepping. With it on, Low goes to Medium and Medium to High; High stays, and Off and
        /// NightMode go to Low.
        /// </summary>
        private void IncreaseBrightness()
        {
            if (!IsLightEnabled)
            {
                ToggleLight();
            }
            else
            {
                if (NightLightState == LightState.Off)
                {
                    BluetoothModule.WriteNightlightCommand(true, BrightnessLow, 30);
                }
                else if (NightLightState == LightState.Low)
                {
                    // The second brightness byte is the level plus 10, as in WriteNightLight.
                    BluetoothModule.WriteNightlightCommand(true, BrightnessMed, 60);
                }
                else if (NightLightState == LightState.Medium)
                {
                    BluetoothModule.WriteNightlightCommand(true, BrightnessHigh, 100);
                }
                else if (NightLightState == LightState.NightMode)
                {
                    BluetoothModule.WriteNightlightCommand(true, BrightnessLow, 30);
                }
            }
        }

        public ICommand DecreaseBrightnessCommand => new Command(DecreaseBrightness);

        /// <summary>
        /// Steps High to Medium and Medium to Low while the light is on; Low and the other states
        /// are left alone.
        /// </summary>
        private void DecreaseBrightness()
        {
            if (IsLightEnabled)
            {
                if (NightLightState == LightState.High)
                {
                    BluetoothModule.WriteNightlightCommand(true, BrightnessMed, 60);
                }
                else if (NightLightState == LightState.Medium)
                {
                    BluetoothModule.WriteNightlightCommand(true, BrightnessLow, 30);
                }
            }
        }

        public float LightMeter
        {
            get => lightMeter;
            set
            {
                SetProperty(ref lightMeter, value);
            }
        }

        public string LightLabel
        {
            get => lightLabel;
            set
            {
                SetProperty(ref lightLabel, value);
            }
        }

        public bool IsLightEnabled
        {
            get => isLightEnabled;
            set
            {
                SetProperty(ref isLightEnabled, value);
            }
        }

        public bool IsNightMode
        {
            get => _isNightMode;
            set
            {
                SetProperty(ref _isNightMode, value);
            }
        }

        public LightState NightLightState
        {
            get => _nightLightState;
            set
            {
                SetProperty(ref _nightLightState, value);
            }
        }



        #endregion

        #region[ Pro Schedule Methods ]
        public ICommand SaveTimerProCommand => new Command(SaveTimerPro);

        /// <summary>
        /// Encodes the slot being edited into seven day values and two masks, writes it to the
        /// device and updates ProTimers. Nothing happens until SaveTimerProEnabled allows it.
        /// </summary>
        private void SaveTimerPro()
        {
            if (!SaveTimerProEnabled)
            {
                return;
            }

            List<ushort> StartTimerFrame = new List<ushort>(new ushort[7]);
            List<bool> StartEnabled = new List<bool>(new bool[7]);
            List<ushort> StopTimerFrame = new List<ushort>(new ushort[7]);
            List<bool> StopEnabled = new List<bool>(new bool[7]);


            bool hasRollover = false;
            ProTimer.TimerEnabled = true;

            for (int i = 0; i < StartTimerFrame.Count; i++)
            {
                if (ProTimer.StartEnabled)
                {
                    // Minute of the week for day i, or 0 for an inactive day: a start of 22:00 on
                    // day 3 gives 1320 + 4320 = 5640.
                    StartTimerFrame[i] = (ushort)((ProTimer.StartTime.TotalMinutes + (1440 * i)) * Convert.ToInt16(ProTimer.ActiveDays[i]));
                    StartEnabled[i] = ProTimer.ActiveDays[i];
                }

                if (ProTimer.StopEnabled)
                {
                    StopTimerFrame[i] = (ushort)((ProTimer.StopTime.TotalMinutes + (1440 * i)) * Convert.ToInt16(ProTimer.ActiveDays[i]));
                    StopEnabled[i] = ProTimer.ActiveDays[i];
                }

                // A stop earlier than its start belongs to the next day: a stop of 06:00 on day 3
                // is 360 + 4320 = 4680, below 5640, so it becomes 6120.
                if (ProTimer.StartEnabled && ProTimer.StopEnabled && StartTimerFrame[i] > StopTimerFrame[i] && ProTimer.ActiveDays[i])
                {
                    hasRollover = true;
                    if (i == 6)
                    {
                        // On day 6 the next day is Sunday of the following week, so the stop is
                        // stored as plain minutes into the day, such as 360; MakeProTimers decodes
                        // a day-6 stop under 1440 the same way.
                        StopTimerFrame[i] = (ushort)(ProTimer.StopTime.TotalMinutes);

                    }
                    else
                    {
                        StopTimerFrame[i] = (ushort)(StopTimerFrame[i] + 1440);
                    }
                }

                // The masks are written back into ProTimer so the listed slot matches what was
                // sent.
                ProTimer.StartMask[i] = StartEnabled[i];
                ProTimer.StopMask[i] = StopEnabled[i];
            }

            // The display text uses the same format as MakeProTimers.
            if (ProTimer.StartEnabled && ProTimer.StopEnabled)
            {
                ProTimer.DisplayTime = new DateTime(ProTimer.StartTime.Ticks).ToString("h:mm tt") + " - " + new DateTime(ProTimer.StopTime.Ticks).ToString("h:mm tt");
                if (hasRollover)
                {
                    ProTimer.DisplayTime = ProTimer.DisplayTime + " (Next Day)";
                }

            }
            if (ProTimer.StartEnabled && !ProTimer.StopEnabled)
            {
                ProTimer.DisplayTime = new DateTime(ProTimer.StartTime.Ticks).ToString("h:mm tt") + " (Start)";

            }
            if (ProTimer.StopEnabled && !ProTimer.StartEnabled)
            {
                ProTimer.DisplayTime = new DateTime(ProTimer.StopTime.Ticks).ToString("h:mm tt") + " (Stop)";

            }

            ProTimer.StartTimerFrame = StartTimerFrame;
            ProTimer.StopTimerFrame = StopTimerFrame;
            // Editor levels 1..10 become device values in tens, so level 7 becomes 70; the
            // temperature threshold is sent as it is, and the off-side settings are always 0.
            ProTimer.Volume = TimerSoundLevel * 10;
            ProTimer.OnFanSpeed = TimerAirLevel * 10;
            ProTimer.OnTempThreshold = TimerTempLevel;
            ProTimer.WakeupMinutes = 0;
            ProTimer.OffFanSpeed = 0;
            ProTimer.OffTempThreshold = 0;

            BluetoothModule.WriteProSchedule(ProTimer.TimerNumber, StartEnabled, StopEnabled, StartTimerFrame, StopTimerFrame, ProTimer.Volume, ProTimer.OnTempThreshold, ProTimer.OnFanSpeed, ProTimer.WakeupMinutes, ProTimer.OffTempThreshold, ProTimer.OffFanSpeed);
            
            // A new slot has a TimerNumber equal to the current count (see AddProTimer) and is
            // appended; an edited slot replaces the entry at its own index.
            if (ProTimer.TimerNumber == ProTimers.Count)
            {
                ProTimers.Add(ProTimer);
            }
            else
            {
                ProTimers[ProTimer.TimerNumber] = ProTimer;
            }
            RaisePropertyChanged("CanAddProTimer");

            // Closes the editor and shows the schedule list with the menu bar back.
            MenuBarHeight = (Device.RuntimePlatform == "Android") ? 75 : 100;
            IsViewProSchedule = true;
            IsSetProSchedule = false;
        }

        public ICommand ToggleProEnabledCommand => new Command(ToggleProEnabled);

        /// <summary>
        /// Enables or disables slot obj, an int index into ProTimers, without changing its times.
        /// Disabling sends all masks false; enabling rebuilds each mask from whether that day's
        /// value is above 0. Only the volume is resent, and the other settings go as 0.
        /// </summary>
        private void ToggleProEnabled(object obj)
        {
            List<ushort> StartTimerFrame = new List<ushort>(new ushort[7]);
            List<ushort> StopTimerFrame = new List<ushort>(new ushort[7]);
            List<bool> StartEnabled = new List<bool>(new bool[7]);
            List<bool> StopEnabled = new List<bool>(new bool[7]);

            for (int i = 0; i < StartTimerFrame.Count; i++)
            {
                StartTimerFrame[i] = ProTimers[(int)obj].StartTimerFrame[i];

                StopTimerFrame[i] = ProTimers[(int)obj].StopTimerFrame[i];
            }

            if (ProTimers[(int)obj].TimerEnabled)
            {
                ProTimers[(int)obj].TimerEnabled = false;
                // A Sunday-midnight value of 0 would decode as no time once its mask is cleared,
                // so it is written as 10080, which MakeProTimers and the enable branch below both
                // turn back into midnight.
                if (ProTimers[(int)obj].StartTimerFrame[0] == 0 && ProTimers[(int)obj].StartMask[0])
                {
                    StartTimerFrame[0] = 10080;
                }

                if (ProTimers[(int)obj].StopTimerFrame[0] == 0 && ProTimers[(int)obj].StopMask[0])
                {
                    StopTimerFrame[0] = 10080;
                }


                for (int i = 0; i < StartEnabled.Count; i++)
                {
                    StartEnabled[i] = StopEnabled[i] = false;
                }
            }
            else
            {
                ProTimers[(int)obj].TimerEnabled = true;
                // Days whose stored value is above 0 become active again; this is how a slot
                // disabled above gets its days back.
                for (int i = 0; i < ProTimers[(int)obj].StartTimerFrame.Count(); i++)
                {
                    StartEnabled[i] = ProTimers[(int)obj].StartTimerFrame[i] > 0;
                }

                for (int i = 0; i < ProTimers[(int)obj].StopTimerFrame.Count(); i++)
                {
                    StopEnabled[i] = ProTimers[(int)obj].StopTimerFrame[i] > 0;
                }


                // The 10080 marker for Sunday midnight is sent as 0 again, with its mask set.
                if (ProTimers[(int)obj].StartTimerFrame[0] == 10080 && StartEnabled[0])
                {
                    StartTimerFrame[0] = 0;
                }
                if (ProTimers[(int)obj].StopTimerFrame[0] == 10080 && StopEnabled[0])
                {
                    StopTimerFrame[0] = 0;
                }

            }

            RaisePropertyChanged("ProTimers");
            BluetoothModule.WriteProSchedule((int)obj, StartEnabled, StopEnabled, StartTimerFrame, StopTimerFrame, ProTimers[(int)obj].Volume, 0, 0, 0, 0, 0);
        }

        public ICommand CancelTimerProCommand => new Command(CancelTimerPro);

        private void CancelTimerPro()
        {
            MenuBarHeight = (Device.RuntimePlatform == "Android") ? 75 : 100;
            IsViewProSchedule = true;
            IsSetProSchedule = false;
        }

        public ICommand DeleteProTimerCommand => new Command(DeleteProTimer);

        /// <summary>
        /// Deletes slot obj by moving every later slot down one place, on the device and in
        /// ProTimers, then clearing the last device slot and removing the last list entry. Example:
        /// with slots 0..3, deleting 1 writes old 2 to slot 1 and old 3 to slot 2, renumbers and
        /// renames them, and empties slot 3, so the device slots stay contiguous from 0.
        /// </summary>
        private void DeleteProTimer(object obj)
        {
            List<ushort> EmptyStartTimerFrame = new List<ushort>(new ushort[7]);
            List<ushort> EmptyStopTimerFrame = new List<ushort>(new ushort[7]);
            List<bool> EmptyStartEnabled = new List<bool>(new bool[7]);
            List<bool> EmptyStopEnabled = new List<bool>(new bool[7]);
            ProTimer = new TimersModelPro();

            // ProTimer ends up as the deleted slot, or null if no slot has that number.
            ProTimer = ProTimers.Where(x => x.TimerNumber == (int)obj).FirstOrDefault();

            for (int i = (int)obj; i < ProTimers.Count() - 1; i++)
            {
                // Each write reads slot i + 1 before that entry is moved into position i.
                BluetoothModule.WriteProSchedule(i, ProTimers[i + 1].StartMask.ToList(), ProTimers[i + 1].StopMask.ToList(), ProTimers[i + 1].StartTimerFrame, ProTimers[i + 1].StopTimerFrame, ProTimers[i + 1].Volume, 0, 0, 0, 0, 0);
                ProTimers[i] = ProTimers[i + 1];
                ProTimers[i].TimerNumber = i;
                ProTimers[i].TimerName = "Schedule " + (i + 1).ToString();
            }

            BluetoothModule.WriteProSchedule(ProTimers.Count() - 1, EmptyStartEnabled, EmptyStopEnabled, EmptyStartTimerFrame, EmptyStopTimerFrame, 0, 0, 0, 0, 0, 0);

            ProTimers.RemoveAt(ProTimers.Count() - 1);
            RaisePropertyChanged("CanAddProTimer");

            return;
        }

        public ICommand DeleteProTimerPromptCommand => new Command(DeleteProTimerPrompt);

        /// <summary>
        /// Confirming version of DeleteProTimer for the slot open in the editor. The same shift
        /// starts at ProTimer.TimerNumber, and afterwards the editor closes back to the list;
        /// Cancel leaves everything as it was.
        /// </summary>
        private async void DeleteProTimerPrompt()
        {
            if (await _pageDialogService.DisplayAlertAsync("Delete Timer?", "Are you sure you want to delete this timer?", "Delete", "Cancel"))
            {
                List<ushort> EmptyStartTimerFrame = new List<ushort>(new ushort[7]);
                List<ushort> EmptyStopTimerFrame = new List<ushort>(new ushort[7]);
                List<bool> EmptyStartEnabled = new List<bool>(new bool[7]);
                List<bool> EmptyStopEnabled = new List<bool>(new bool[7]);


                for (int i = ProTimer.TimerNumber; i < ProTimers.Count() - 1; i++)
                {
                    BluetoothModule.WriteProSchedule(i, ProTimers[i + 1].StartMask.ToList(), ProTimers[i + 1].StopMask.ToList(), ProTimers[i + 1].StartTimerFrame, ProTimers[i + 1].StopTimerFrame, ProTimers[i + 1].Volume, 0, 0, 0, 0, 0);
                    ProTimers[i] = ProTimers[i + 1];
                    ProTimers[i].TimerNumber = i;
                    ProTimers[i].TimerName = "Schedule " + (i + 1).ToString();
                }

                BluetoothModule.WriteProSchedule(ProTimers.Count() - 1, EmptyStartEnabled, EmptyStopEnabled, EmptyStartTimerFrame, EmptyStopTimerFrame, 0, 0, 0, 0, 0, 0);

                ProTimers.RemoveAt(ProTimers.Count() - 1);
                RaisePropertyChanged("CanAddProTimer");
                // The 70 ms pause comes between removing the slot and switching back to the list
                // view.
                await Task.Delay(70);
                MenuBarHeight = (Device.RuntimePlatform == "Android") ? 75 : 100;
                IsViewProSchedule = true;
                IsSetProSchedule = false;
            }
            return;
        }

        public ICommand ChangeProTimerCommand => new Command(ChangeProTimer);

        /// <summary>
        /// Opens slot obj in the editor. Its fields are copied into a fresh ProTimer, and the
        /// editor's sound, air and temperature controls are derived from them. Example: volume 70
        /// gives sound level 7 and meter 0.7; threshold 75 gives meter 0.375 and "75°", or its
        /// Celsius value.
        /// </summary>
        private void ChangeProTimer(object obj)
        {
            ProTimer = new TimersModelPro();
            ProTimer.TimerName = ProTimers[(int)obj].TimerName;
            ProTimer.TimerNumber = ProTimers[(int)obj].TimerNumber;
            ProTimer.StartMask = ProTimers[(int)obj].StartMask;
            ProTimer.StopMask = ProTimers[(int)obj].StopMask;
            ProTimer.StartTimerFrame = ProTimers[(int)obj].StartTimerFrame;
            ProTimer.StopTimerFrame = ProTimers[(int)obj].StopTimerFrame;
            for (int i = 0; i < 7; i++)
            {
                ProTimer.ActiveDays[i] = ProTimers[(int)obj].ActiveDays[i];
            }
            ProTimer.StartTime = ProTimers[(int)obj].StartTime;
            ProTimer.StartEnabled = ProTimers[(int)obj].StartEnabled;
            ProTimer.StopTime = ProTimers[(int)obj].StopTime;
            ProTimer.StopEnabled = ProTimers[(int)obj].StopEnabled;
            ProTimer.Volume = ProTimers[(int)obj].Volume;
            ProTimer.OnFanSpeed = ProTimers[(int)obj].OnFanSpeed;
            ProTimer.OnTempThreshold = ProTimers[(int)obj].OnTempThreshold;
            ProTimer.WakeupMinutes = ProTimers[(int)obj].WakeupMinutes;
            ProTimer.OffFanSpeed = ProTimers[(int)obj].OffFanSpeed;
            ProTimer.OffTempThreshold = ProTimers[(int)obj].OffTempThreshold;

            TimerSoundLevel = ProTimer.Volume / 10;
            TimerSoundMeter = TimerSoundLevel / 10f;
            TimerAirLevel = ProTimer.OnFanSpeed / 10;
            TimerAirMeter = TimerAirLevel / 10f;
            TimerTempLevel = ProTimer.OnTempThreshold;
            TimerTempMeter = (TimerTempLevel - MinAutoTemp) * 0.025f;
            TimerTempDisplay = GetDisplayTemperature(TimerTempLevel);
            // A level or threshold of 0 means that setting is off. Air and temperature exclude
            // each other in the editor: air counts as on only with a fan level and no temperature
            // threshold, because temperature mode also carries a fan level.
            TimerSoundEnabled = TimerSoundLevel > 0 ? true : false;
            TimerTempEnabled = TimerTempLevel > 0 ? true : false;
            if (TimerAirLevel > 0 && !TimerTempEnabled)
            {
                TimerAirEnabled = true;
            }
            else
            {
                TimerAirEnabled = false;
            }

            RaisePropertyChanged("ProTimer");
            ShowDeleteProTimer = true;
            // An existing slot can be saved without changes, so saving is allowed at once; the
            // menu bar is hidden while the editor is open.
            SaveTimerProEnabled = true;
            MenuBarHeight = 0;
            IsViewProSchedule = false;
            IsSetProSchedule = true;
        }

        public ICommand CustomSettingsInfoCommand => new Command(CustomSettingsInfo);

        public void CustomSettingsInfo()
        {
            if(IsBreez)
            {
                App.Current.MainPage.DisplayAlert("", "Choose how Breez should turn on with the schedule", "Got it");
            }
            else
            {
                App.Current.MainPage.DisplayAlert("", "Choose how PRIROZO should turn on with the schedule, or leave as Default to use the setting from when PRIROZO was last turned off.", "Got it");
            }
            
        }
      
        public ICommand TimerAirCommand => new Command(ToggleTimerAir);

        /// <summary>
        /// Turning air on starts it at level 5 and turns temperature off with a threshold of 0.
        /// Turning air off sets its level to 0, which SaveTimerPro sends as fan speed 0.
        /// </summary>
        public void ToggleTimerAir()
        {
            TimerAirEnabled = !TimerAirEnabled;
            if (TimerAirEnabled)
            {
                TimerAirLevel = 5;
                TimerAirMeter = TimerAirLevel / 10f;
                TimerTempEnabled = false;
                TimerTempLevel = 0;

            }
            else
            {
                TimerAirLevel = 0;
            }
        }

        public ICommand TimerAirDownCommand => new Command(TimerAirDown);

        public void TimerAirDown()
        {
            if (TimerAirLevel > 1)
            {
                TimerAirLevel--;
                TimerAirMeter = TimerAirLevel / 10f;
            }
            else
            {

                // At level 1 or 0, a further press turns air off instead of going lower.
                if (TimerAirEnabled)
                {
                    ToggleTimerAir();
                }
            }
        }

        public ICommand TimerAirUpCommand => new Command(TimerAirUp);

        public void TimerAirUp()
        {
            // The level also rises while temperature mode is on, because temperature mode uses the
            // same fan level, and it stops at 10. With both modes off, the press turns air on at
            // level 5.
            if ((TimerAirEnabled || TimerTempEnabled) && TimerAirLevel < 10)
            {
                TimerAirLevel++;
                TimerAirMeter = TimerAirLevel / 10f;
            }
            else
            {

                if (!TimerAirEnabled)
                {
                    ToggleTimerAir();
                }
            }
        }

        public bool TimerAirEnabled
        {
            get => _timerAirEnabled;
            set
            {
                SetProperty(ref _timerAirEnabled, value);
            }
        }

        public int TimerAirLevel
        {
            get => _timerAirLevel;
            set
            {
                SetProperty(ref _timerAirLevel, value);
            }
        }

        public float TimerAirMeter
        {
            get => _timerAirMeter;
            set
            {
                SetProperty(ref _timerAirMeter, value);
            }
        }

        public ICommand TimerTempCommand => new Command(ToggleTimerTemp);

        /// <summary>
        /// Turning temperature on switches air off but leaves it a fan level of 5, and starts the
        /// threshold at 75 (meter 0.375). Turning it off zeroes both levels.
        /// </summary>
        public void ToggleTimerTemp()
        {
            TimerTempEnabled = !TimerTempEnabled;
            if (TimerTempEnabled)
            {
                TimerAirEnabled = false;
                TimerAirLevel = 5;
                TimerAirMeter = TimerAirLevel / 10f;
                TimerTempLevel = 75;
                TimerTempDisplay = GetDisplayTemperature(TimerTempLevel);
                TimerTempMeter = (TimerTempLevel - MinAutoTemp) * 0.025f;
            }
            else
            {
                TimerAirLevel = 0;
                TimerTempLevel = 0;
            }
        }

        public ICommand TimerTempDownCommand => new Command(TimerTempDown);

        public void TimerTempDown()
        {
            // The threshold stays within 60..100 in whole degrees, and each step refreshes the
            // meter and the display.
            if (TimerTempLevel > MinAutoTemp)
            {
                TimerTempLevel -= 1;
                TimerTempMeter = (TimerTempLevel - MinAutoTemp) * 0.025f;
                TimerTempDisplay = GetDisplayTemperature(TimerTempLevel);
            }
        }

        public ICommand TimerTempUpCommand => new Command(TimerTempUp);

        public void TimerTempUp()
        {
            if (TimerTempLevel < MaxAutoTemp)
            {
                TimerTempLevel += 1;
                TimerTempMeter = (TimerTempLevel - MinAutoTemp) * 0.025f;
                TimerTempDisplay = GetDisplayTemperature(TimerTempLevel);
            }
        }

        public bool TimerTempEnabled
        {
            get => _timerTempEnabled;
            set
            {
                SetProperty(ref _timerTempEnabled, value);
            }
        }

        public string TimerTempDisplay
        {
            get => _timerTempDisplay;
            set
            {
                SetProperty(ref _timerTempDisplay, value);
            }
        }

        public int TimerTempLevel
        {
            get => _timerTempLevel;
            set
            {
                SetProperty(ref _timerTempLevel, value);
            }
        }

        public float TimerTempMeter
        {
            get => _timerTempMeter;
            set
            {
                SetProperty(ref _timerTempMeter, value);
            }
        }

        public ICommand TimerSoundCommand => new Command(ToggleTimerSound);

        public void ToggleTimerSound()
        {
            TimerSoundEnabled = !TimerSoundEnabled;
            if (TimerSoundEnabled)
            {
                // Turning sound back on keeps a remaining level if there is one, otherwise it
                // starts at 5.
                TimerSoundLevel = (TimerSoundLevel == 0) ? 5 : TimerSoundLevel;
                TimerSoundMeter = TimerSoundLevel / 10.0f;
            }
            else
            {
                TimerSoundLevel = 0;
            }
        }

        public ICommand TimerSoundDownCommand => new Command(TimerSoundDown);

        public void TimerSoundDown()
        {
            // At level 1 or 0, a further press turns sound off instead of going lower.
            if (TimerSoundLevel > 1)
            {
                TimerSoundLevel--;
                TimerSoundMeter = TimerSoundLevel / 10f;
            }
            else
            {
                if (TimerSoundEnabled)
                {
                    ToggleTimerSound();
                }
            }
        }

        public ICommand TimerSoundUpCommand => new Command(TimerSoundUp);

        public void TimerSoundUp()
        {
            // Raises the level to at most 10 while sound is on; while it is off, a press turns it
            // on instead.
            if (TimerSoundEnabled && TimerSoundLevel < 10)
            {
                TimerSoundLevel++;
                TimerSoundMeter = TimerSoundLevel / 10f;
            }
            else
            {
                if (!TimerSoundEnabled)
                {
                    ToggleTimerSound();
                }
            }
        }

        public bool TimerSoundEnabled
        {
            get => _timerSoundEnabled;
            set
            {
                SetProperty(ref _timerSoundEnabled, value);
            }
        }

        public int TimerSoundLevel
        {
            get => _timerSoundLevel;
            set
            {
                SetProperty(ref _timerSoundLevel, value);
            }
        }

        public float TimerSoundMeter
        {
            get => _timerSoundMeter;
            set
            {
                SetProperty(ref _timerSoundMeter, value);
            }
        }


        public ICommand AddProTimerCommand => new Command(AddProTimer);

        /// <summary>
        /// Prepares an empty editor for a new slot numbered after the last one, so SaveTimerPro
        /// appends it; nothing happens at 7 slots. All on-settings start off at level 0, and saving
        /// stays disabled until a day and a start or stop are chosen.
        /// </summary>
        void AddProTimer(object obj)
        {
            if (ProTimers.Count >= 7)
            {
                return;
            }
            ProTimer = new TimersModelPro();
            ShowDeleteProTimer = false;

            ProTimer.TimerNumber = ProTimers.Count;
            ProTimer.TimerName = "Schedule " + (ProTimer.TimerNumber + 1).ToString();
            TimerAirEnabled = false;
            TimerTempEnabled = false;
            TimerSoundEnabled = false;
            TimerAirLevel = 0;
            TimerSoundLevel = 0;
            TimerTempLevel = 0;
            SaveTimerProEnabled = false;
            MenuBarHeight = 0;
            IsViewProSchedule = false;
            IsSetProSchedule = true;
        }

        public ICommand ToggleProWeekdayCommand => new Command(ToggleProWeekday);

        private void ToggleProWeekday(object obj)
        {

            // obj must be a TimerIndex and is used as the day index. Saving is allowed only while
            // at least one day is on and a start or stop is set.
            if (obj is TimerIndex)
            {
                ProTimer.ActiveDays[(int)obj] = !ProTimer.ActiveDays[(int)obj];
                if (ProTimer.ActiveDays.Any(c => c == true))
                {
                    if (ProTimer.StartEnabled || ProTimer.StopEnabled)
                    {
                        SaveTimerProEnabled = true;
                    }
                    else
                    {
                        SaveTimerProEnabled = false;
                    }
                }
                else
                {
                    SaveTimerProEnabled = false;
                }
                RaisePropertyChanged("ProTimer");
                RaisePropertyChanged("SaveTimerProEnabled");
            }
        }

        public ICommand StartProEnabledCommand => new Command(ToggleStartProEnabled);

        private void ToggleStartProEnabled()
        {
            // Sets the start rather than toggling it; saving is then allowed as soon as any day is
            // on.
            ProTimer.StartEnabled = true;
            if (ProTimer.ActiveDays.Any(c => c == true))
            {
                SaveTimerProEnabled = true;
            }
            else
            {
                SaveTimerProEnabled = false;
            }
            RaisePropertyChanged("ProTimer");
            RaisePropertyChanged("SaveTimerProEnabled");
        }

        public ICommand StopProEnabledCommand => new Command(ToggleStopProEnabled);

        private void ToggleStopProEnabled()
        {
            // Same for the stop: it is set rather than toggled.
            ProTimer.StopEnabled = true;
            if (ProTimer.ActiveDays.Any(c => c == true))
            {
                SaveTimerProEnabled = true;
            }
            else
            {
                SaveTimerProEnabled = false;
            }
            RaisePropertyChanged("ProTimer");
            RaisePropertyChanged("SaveTimerProEnabled");
        }
        #endregion

        #region OTA Commands
        public ICommand OTAUpdatePageCommand => new Command(GoOTAUpdatePage);

        private async void GoOTAUpdatePage()
        {
            await NavigationService.NavigateAsync("OTAUpdatePage");
        }
        #endregion

        #region basic breez commands
        public ICommand ToggleBreezPowerCommand => new Command(ToggleBreezPower);

        /// <summary>
        /// If anything is on, auto-temperature is switched off first, both locally and on the
        /// device, and then EnableLastPowerState is written as 0. If nothing is on, it is written
        /// as 1.
        /// </summary>
        private void ToggleBreezPower()
        {
            if (FanEnabled || MotorEnabled || AutoTempEnabled)
            {
                if (AutoTempEnabled)
                {
                    AutoTempEnabled = !AutoTempEnabled;
                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.AutoTempEnabled, 0);

                }
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.EnableLastPowerState, 0);
            }
            else
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.EnableLastPowerState, 1);
            }
        }

        public ICommand ToggleBreezAirCommand => new Command(ToggleBreezAir);

        private void ToggleBreezAir()
        {
            if (FanEnabled)
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.FanEnabled, 0);
            }
            else
            {
                // Turning the fan on switches auto-temperature off first, then asks for the other
                // settings so that their handler refreshes AutoTempEnabled.
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.AutoTempEnabled, 0);
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.FanEnabled, 1);
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.RequestOtherSettings);
            }
        }

        public ICommand ToggleBreezWNCommand => new Command(ToggleBreezWN);

        /// <summary>
        /// Same write-only pattern as MotorPower; MotorEnabled changes with the next status frame.
        /// </summary>
        private void ToggleBreezWN()
        {
            if (MotorEnabled)
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled, 0);
            }
            else
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled, 1);
            }
        }

        public ICommand AirflowUpPress
        {
            get
            {
                return new Command(() => AirflowUp());
            }
        }

        private void AirflowUp()
        {
            // The fan can be sped up while auto-temperature is on even if FanEnabled is off; with
            // neither on, the press turns the fan on instead.
            if (FanEnabled || AutoTempEnabled)
            {
                // FanSpeed goes up in tens, and at 90 or less the next step reaches at most 100.
                if (FanSpeed <= 90)
                {

                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.FanSpeed, (byte)(FanSpeed + 10));
                }
            }
            else
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.FanEnabled, 1);
            }
        }

        public ICommand AirflowDownPress
        {
            get
            {
                return new Command(() => AirflowDown());
            }
        }

        /// <summary>
        /// Auto-temperature and the manual fan share the same floor of 10; with both off, the press
        /// does nothing.
        /// </summary>
        private void AirflowDown()
        {
            if (AutoTempEnabled)
            {
                // At 20 or more, one step down leaves at least 10.
                if (FanSpeed >= 20)
                {
                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.FanSpeed, (byte)(FanSpeed - 10));
                }
            }
            if (FanEnabled && !AutoTempEnabled)
            {
                if (FanSpeed >= 20)
                {
                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.FanSpeed, (byte)(FanSpeed - 10));
                }
            }
        }

        public ICommand WhiteNoiseUpPress
        {
            get
            {
                return new Command(() => WhiteNoiseUp());
            }
        }

        private void WhiteNoiseUp()
        {
            if (MotorEnabled)
            {
                // Steps white noise up by 10, to at most 100; with the motor off, the press turns
                // it on instead.
                if (MotorSpeed <= 90)
                {
                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorSpeed, (byte)(MotorSpeed + 10));
                }
            }
            else
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled, 1);
            }
        }

        public ICommand WhiteNoiseDownPress
        {
            get
            {
                return new Command(() => WhiteNoiseDown());
            }
        }

        private void WhiteNoiseDown()
        {
            // Unlike WhiteNoiseUp, a press with the motor off does nothing; the floor is 10.
            if (MotorSpeed >= 20 && MotorEnabled)
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorSpeed, (byte)(MotorSpeed - 10));
            }
        }

        #endregion

        #region Live Temperatures Commands
        public ICommand AutoTempInfoCommand => new Command(AutoTempInfo);

        private void AutoTempInfo()
        {
            App.Current.MainPage.DisplayAlert("", "Have Breez turn on and off automatically based on a set temperature.", "Got it");
        }

        public ICommand ToggleAutoTempCommand => new Command(ToggleAutoTemp);

        private void ToggleAutoTemp()
        {
            // Switching auto-temperature on turns the manual fan off first and sends the current
            // threshold, so 75.0 is sent as 75. Every toggle ends with a settings request, so the
            // AutoTempEnabled and threshold on screen come from the device's reply.
            if (AutoTempEnabled)
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.AutoTempEnabled, 0);

            }
            else
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.FanEnabled, 0);
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.AutoTempEnabled, 1);
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.AutoTempThreshold, (byte)AutoTemperature);
            }
            BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.RequestOtherSettings);
        }

        public ICommand TemperatureUnitCommand => new Command(TemperatureUnit);

        public void TemperatureUnit()
        {
            // Flips the stored unit preference and redraws the threshold; the room temperature is
            // redrawn when the next temperature frame arrives.
            SettingsModule.TemperatureCelcius = !SettingsModule.TemperatureCelcius;
            UseCelciusTemperature = SettingsModule.TemperatureCelcius;
            AutoTemperatureDisplay = GetDisplayTemperature(AutoTemperature);
        }

        /// <summary>
        /// Formats a Fahrenheit value. In Fahrenheit it is rounded to whole degrees; in Celsius it
        /// is rounded to the nearest half degree and shows a decimal only for a half. Example: 74
        /// gives 2 × 42 / 1.8 = 46.67, which rounds to 47 and halves to "23.5°"; 75 gives 47.78,
        /// which rounds to 48 and halves to "24°".
        /// </summary>
        private string GetDisplayTemperature(float Temperature)
        {
            if (!UseCelciusTemperature)
            {
                return Temperature.ToString("F0") + "°";
            }

            double celcius = Math.Round(2f * (Temperature - 32f) / 1.8) / 2d;
            if (celcius - Math.Floor(celcius) > 0)
            {
                return celcius.ToString("F1") + "°";
            }
            else
            {
                return celcius.ToString("F0") + "°";
            }
        }

        private void BluetoothModule_Temperature(object sender, TemperatureResponseFrameObject responseFrame)
        {
            // The room temperature is shown in whichever unit is current when the frame arrives.
            RoomTemperatureDisplay = GetDisplayTemperature(responseFrame.Temperature);
        }

        public ICommand TemperatureUpCommand => new Command(TemperatureUp);

        private void TemperatureUp()
        {
            // Asks the device to raise the threshold by one degree, up to 100, then requests the
            // settings; AutoTemperature itself changes only when the reply arrives.
            if (AutoTemperature < MaxTemp)
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.AutoTempThreshold, (byte)(AutoTemperature + 1));
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.RequestOtherSettings);
            }
        }

        public ICommand TemperatureDownCommand => new Command(TemperatureDown);

        private void TemperatureDown()
        {
            // Same for lowering the threshold, down to 60.
            if (AutoTemperature > MinTemp)
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.AutoTempThreshold, (byte)(AutoTemperature - 1));
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.RequestOtherSettings);
            }
        }

        public float AutoTemperature
        {
            get => autotemperature;
            set
            {
                SetProperty(ref autotemperature, value);
            }
        }

        public string AutoTemperatureDisplay
        {
            get => autoTemperatureDisplay;
            set
            {
                SetProperty(ref autoTemperatureDisplay, value);
            }
        }

        public bool AutoTempEnabled
        {
            get => autoTempEnabled;
            set
            {
                SetProperty(ref autoTempEnabled, value);
            }
        }

        public float AutoTempMeter
        {
            get => autoTempMeter;
            set
            {
                SetProperty(ref autoTempMeter, value);
            }
        }

        public string RoomTemperatureDisplay
        {
            get => roomTemperatureDisplay;
            set
            {
                SetProperty(ref roomTemperatureDisplay, value);
            }
        }

        public bool UseCelciusTemperature
        {
            get => useCelciusTemperature;
            set
            {
                SetProperty(ref useCelciusTemperature, value);
            }
        }
        #endregion

        #region Smart Plug commands
        public float AirflowMeterLevel
        {
            get => _AirflowMeterLevel;
            set
            {
                SetProperty(ref _AirflowMeterLevel, value);
            }
        }

        public ICommand SmartPlugCommand => new Command(ToggleSmartPlug);

        public void ToggleSmartPlug()
        {
            // The local flag is flipped first and the new value written; the next other-settings
            // frame then sets it from the device.
            SmartPlugEnabled = !SmartPlugEnabled;
            BluetoothModule.WriteSmartPlugCommand(SmartPlugEnabled);
        }

        public ICommand AutoTimeCommand => new Command(ToggleAutoTime);

        public void ToggleAutoTime()
        {
            // Same pattern for automatic time; the next settings frame reports it on only when
            // both syncs are on.
            AutoTimeEnabled = !AutoTimeEnabled;
            if (AutoTimeEnabled)
            {
                BluetoothModule.WriteAutoTime(true);
            }
            else
            {
                BluetoothModule.WriteAutoTime(false);
            }
        }
        #endregion

        #region Moon commands
        public ICommand MoonRestorePowerCommand => new Command(MoonRestorePower);

        private void MoonRestorePower()
        {
            // Writes MotorSpeed 1 while the Moon is on and 0 while it is off.
            if (IsMoonOn)
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorSpeed, 1);
            }
            else
            {
                BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorSpeed, 0);
            }
        }

        public ICommand MoonChangeSoundCommand => new Command(MoonChangeSound);

        private void MoonChangeSound(object obj)
        {

            // obj is converted to the new tone; sound stays enabled and the current volume is
            // kept.
            BluetoothModule.WriteMoonSoundCommand(BluegigaCommand.MotorEnabled, true, MoonVolume, Convert.ToUInt32(obj));

        }

        public ICommand MoonVolumeUpCommand => new Command(MoonVolumeUp);

        private void MoonVolumeUp()
        {
            // Volume steps by 1 within 1..30 and is sent with the current tone; MoonVolume updates
            // from the next status frame.
            if (MoonVolume < 30)
            {
                BluetoothModule.WriteMoonSoundCommand(BluegigaCommand.MotorEnabled, true, MoonVolume + 1, MoonTone);
            }
        }

        public ICommand MoonVolumeDownCommand => new Command(MoonVolumeDown);

        private void MoonVolumeDown()
        {
            // Same for lowering, down to 1.
            if (MoonVolume > 1)
            {
                BluetoothModule.WriteMoonSoundCommand(BluegigaCommand.MotorEnabled, true, MoonVolume - 1, MoonTone);
            }
        }
        #endregion
    }

}
