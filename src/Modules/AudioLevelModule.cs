/*
 * Calibrates a microphone level reading by running a motor, reached over Bluetooth, through a
 * fixed sequence and averaging audio samples at each step. StartCalibration begins recording,
 * subscribes to motor status updates, starts a 250 ms watchdog and commands the motor off. Status
 * updates move each Waiting state on once the motor confirms the requested state. A 2 s timer then
 * moves the Delay state into a Sample state, where audio updates collect samples before sending
 * the next motor command. Every change to a calibration value is written to SettingsModule as
 * JSON, and once calibrated each audio update yields a corrected CalibratedDecibelLevel.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using JalviFen.Core.Modules;
using Newtonsoft.Json;
using JalviFen.Enums;

namespace JalviFen.Modules
{
    public class AudioLevelModule : BaseModule<AudioLevelModule>
    {        
        public event EventHandler<EventArgs> CalibrationFinished;
        #region Constants
        /// <summary>
        /// Reference level that Measurement1 is compared against to form Difference.
        /// </summary>
        const float CALIBRATION_BASELINE_40_PCT = 68.5f;
        /// <summary>
        /// Each sampling phase stores this many readings and averages them on the following audio
        /// update.
        /// </summary>
        const int NUMBER_OF_CALIBRATION_SAMPLES = 10;
        #endregion
        #region Fields

        CalibrationState _CalibrationState;
        BluetoothModule BluetoothModule;
        public IAudioDetector AudioDetector;
        /// <summary>
        /// One buffer and one write index per sampling phase; AdvanceCalibrationState resets the
        /// index before its phase begins.
        /// </summary>
        float[] ambientSamples, measurement1Samples, measurement2Samples;
        int ambientSamplesCounter, measurement1SamplesCounter, measurement2SamplesCounter;
        /// <summary>
        /// Set by AbortCalibration so that the repeating watchdog timer stops on its next tick.
        /// </summary>
        bool aborting;
        float _CalibratedDecibelLevel;
        bool _Calibrated;
        float _Measurement1;
        float _Measurement2;
        float _AmbientMeasurement;
        /// <summary>
        /// Speed commands are multiplied by this, so the two calibration speeds are 4 and 7 for the
        /// Button product and 40 and 70 otherwise; both fit the byte cast.
        /// </summary>
        int MotorScale => BluetoothModule.Product == Products.Button ? 1 : 10;
        #endregion
        #region Properties

        public CalibrationState CalibrationState
        {
            get { return _CalibrationState; }
            set => SetProperty(ref _CalibrationState, value);
        }

        public float CalibratedDecibelLevel
        {
            get => _CalibratedDecibelLevel;
            set => SetProperty(ref _CalibratedDecibelLevel, value);
        }

        public bool Calibrated
        {
            get => _Calibrated; set
            {
                SetProperty(ref _Calibrated, value);
                // Changes to Calibrated and to the three measurements each rewrite the stored
                // JSON, so the persisted record tracks the latest values.
                SetCalibrationData();
            }
        }
        public float Measurement1
        {
            get => _Measurement1;
            set
            {
                SetProperty(ref _Measurement1, value);
                SetCalibrationData();
                RaisePropertyChanged(nameof(Difference));
            }
        }
        public float Measurement2
        {
            get => _Measurement2;
            set
            {
                SetProperty(ref _Measurement2, value);
                SetCalibrationData();
            }
        }
        /// <summary>
        /// Example: if Measurement1 averaged 72.0, Difference is 72.0 − 68.5 = 3.5, and a raw level
        /// of 80 is reported as 76.5.
        /// </summary>
        public float Difference => Measurement1 - CALIBRATION_BASELINE_40_PCT;

        public float AmbientMeasurement
        {
            get => _AmbientMeasurement;
            set
            {
                SetProperty(ref _AmbientMeasurement, value);
                SetCalibrationData();
            }
        }
        #endregion
        #region Constructor
        public AudioLevelModule()
        {
            // Stored values are loaded before anything else so that the Calibrated check below
            // sees the persisted flag.
            GetCalibrationData();
            CalibrationState = CalibrationState.Idle;
            BluetoothModule = BluetoothModule.Instance;
            ambientSamples = new float[NUMBER_OF_CALIBRATION_SAMPLES];
            measurement1Samples = new float[NUMBER_OF_CALIBRATION_SAMPLES];
            measurement2Samples = new float[NUMBER_OF_CALIBRATION_SAMPLES];
            AudioDetector = DependencyService.Get<IAudioDetector>(DependencyFetchTarget.GlobalInstance);
            if (Calibrated)
            {
                try
                {
                    // The detector is initialized here only when a stored calibration exists. If
                    // that fails, the stored flag is cleared and the module returns to the
                    // uncalibrated Idle state.
                    AudioDetector.Initialize();
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    Preferences.Set("IsCalibrated", false);
                    Calibrated = false;
                    AbortCalibration();
                }
            }
            // These handlers are attached even when initialization failed, so a later
            // StartCalibration still receives audio updates.
            AudioDetector.AudioLevelsUpdated += AudioDetector_AudioLevelsUpdated;
            AudioDetector.InitializationFailed += AudioDetector_InitializationFailed;
        }
        #endregion
        #region Methods

        public void Unsubscribe()
        {
            // Removes only the motor status handler that StartCalibration attached; the audio
            // detector handlers stay attached.
            BluetoothModule.PrirozoStatusUpdated -= BluetoothModule_PrirozoStatusUpdated;
        }
        /// <summary>
        /// Sampling half of the state machine. In a Sample state, each update stores one reading
        /// until the buffer holds ten. The next update averages the buffer, moves to the following
        /// Waiting state and sends that state's motor command, so the reading on that update is not
        /// stored.
        /// </summary>
        void AudioDetector_AudioLevelsUpdated(object sender, EventArgs e)
        {
            switch (CalibrationState)
            {
                case CalibrationState.SampleAtOff:
                    if (ambientSamplesCounter < NUMBER_OF_CALIBRATION_SAMPLES)
                    {
                        ambientSamples[ambientSamplesCounter] = AudioDetector.AudioLevel;
                        ambientSamplesCounter++;
                    }
                    else
                    {
                        AmbientMeasurement = ambientSamples.Average();
                        CalibrationState = CalibrationState.WaitingForOn;
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled, 1);
                    }
                    break;
                case CalibrationState.SampleAtSpeed1:
                    if (measurement1SamplesCounter < NUMBER_OF_CALIBRATION_SAMPLES)
                    {
                        measurement1Samples[measurement1SamplesCounter] = AudioDetector.AudioLevel;
                        measurement1SamplesCounter++;
                    }
                    else
                    {
                        Measurement1 = measurement1Samples.Average();
                        CalibrationState = CalibrationState.WaitingForSpeed2;
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorSpeed, (byte)(7 * MotorScale));
                    }
                    break;
                case CalibrationState.SampleAtSpeed2:
                    if (measurement2SamplesCounter < NUMBER_OF_CALIBRATION_SAMPLES)
                    {
                        measurement2Samples[measurement2SamplesCounter] = AudioDetector.AudioLevel;
                        measurement2SamplesCounter++;
                    }
                    else
                    {
                        Measurement2 = measurement2Samples.Average();
                        CalibrationState = CalibrationState.Finishing;
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled, 0);
                    }
                    break;
                default:
                    break;
            }
            // Runs on every audio update once calibrated, including during a recalibration, using
            // the current Measurement1.
            if (Calibrated && !App.ClosingTime)
            {
                CalibratedDecibelLevel = AudioDetector.AudioLevel - Difference;
            }             
        }

        /// <summary>
        /// Motor half of the state machine, driven by status updates that the watchdog requests. If
        /// the motor has not reached the requested state, the command is sent again, so each
        /// Waiting state retries until the status matches. Once it matches, the state moves on,
        /// either to a 2 s delay before sampling or straight to the next command.
        /// </summary>
        void BluetoothModule_PrirozoStatusUpdated(object sender, PrirozoStatusUpdatedEventArgs e)
        {
            switch (CalibrationState)
            {
                case CalibrationState.WaitingForOff:
                    if (e.StatusUpdate.MotorEnabled == false)
                    {
                        CalibrationState = CalibrationState.DelayAtOff;
                        Device.StartTimer(TimeSpan.FromSeconds(2), AdvanceCalibrationState);
                    }
                    else
                    {
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled, 0);
                    }
                    break;
                case CalibrationState.WaitingForOn:
                    if (e.StatusUpdate.MotorEnabled == true)
                    {
                        CalibrationState = CalibrationState.WaitingForSpeed1;
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorSpeed, (byte)(4 * MotorScale));
                    }
                    else
                    {
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled, 1);
                    }
                    break;
                case CalibrationState.WaitingForSpeed1:
                    // The status speed is compared against the same scaled value that was sent, so
                    // the check is 4 for Button and 40 otherwise.
                    if (e.StatusUpdate.MotorSpeed == 4 * MotorScale)
                    {
                        CalibrationState = CalibrationState.DelayAtSpeed1;
                        Device.StartTimer(TimeSpan.FromSeconds(2), AdvanceCalibrationState);
                    }
                    else
                    {
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorSpeed, (byte)(4 * MotorScale));
                    }
                    break;
                case CalibrationState.WaitingForSpeed2:
                    if (e.StatusUpdate.MotorSpeed == 7 * MotorScale)
                    {
                        CalibrationState = CalibrationState.DelayAtSpeed2;
                        Device.StartTimer(TimeSpan.FromSeconds(2), AdvanceCalibrationState);
                    }
                    else
                    {
                        BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorSpeed, (byte)(7 * MotorScale));
                    }
                    break;
                case CalibrationState.Finishing:
                    // Only a confirmed motor-off completes the run: recording stops, the
                    // calibration is stored, CalibrationFinished is raised and the state returns
                    // to Idle.
                    if (e.StatusUpdate.MotorEnabled == false)
                    {
                        StopMeasurements();
                        Calibrated = true;
                        SetCalibrationData();
                        CalibrationFinished?.Invoke(this, new EventArgs());
                        CalibrationState = CalibrationState.Idle;
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Timer callback fired after a 2 s delay. It resets the phase's sample index so sampling
        /// starts at slot zero. If the state has changed in the meantime, for example by an abort,
        /// no case matches and nothing happens.
        /// </summary>
        bool AdvanceCalibrationState()
        {
            switch (CalibrationState)
            {
                case CalibrationState.DelayAtOff:
                    ambientSamplesCounter = 0;
                    CalibrationState = CalibrationState.SampleAtOff;
                    break;
                case CalibrationState.DelayAtSpeed1:
                    measurement1SamplesCounter = 0;
                    CalibrationState = CalibrationState.SampleAtSpeed1;
                    break;
                case CalibrationState.DelayAtSpeed2:
                    measurement2SamplesCounter = 0;
                    CalibrationState = CalibrationState.SampleAtSpeed2;
                    break;
                default:
                    break;
            }
            return false; // Not intended to repeat
        }
        /// <summary>
        /// Repeats every 250 ms while it returns true. In Waiting and Finishing states it requests
        /// a status update, which drives the retries in the status handler. It returns false,
        /// stopping the timer, after an abort, when the app is closing, or in the Idle or Disabled
        /// states.
        /// </summary>
        bool CalibrationWatchdog()
        {
            if (App.ClosingTime)
            {
                AbortCalibration();
            }
            if (aborting == true)
            {
                return false;
            }
            switch (CalibrationState)
            {
                case CalibrationState.WaitingForOff:
                case CalibrationState.WaitingForOn:
                case CalibrationState.WaitingForSpeed1:
                case CalibrationState.WaitingForSpeed2:
                case CalibrationState.Finishing:
                    BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.UpdateStatus);
                    return true;
                case CalibrationState.Disabled:
                case CalibrationState.Idle:
                    return false;
                case CalibrationState.Starting:
                case CalibrationState.DelayAtOff:
                case CalibrationState.SampleAtOff:
                case CalibrationState.DelayAtSpeed1:
                case CalibrationState.SampleAtSpeed1:
                default:
                    return true;
            }
        }
        public bool StartMeasurements()
        {
            // Recording failures are reported to App Center and returned, so a calibration does
            // not start without audio updates.
            try
            {
                AudioDetector.StartRecording();
                return true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }
        public void StopMeasurements()
        {
            try
            {
                // Failures are reported and swallowed so that aborting and finishing still
                // complete their remaining steps.
                AudioDetector.StopRecording();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        public void StartCalibration()
        {
            // Nothing is subscribed or changed unless recording actually started.
            if (!StartMeasurements())
            {
                return;
            }
            // The watchdog starts before the first motor-off command, so if that command's result
            // is missed, the next status poll resends it.
            BluetoothModule.PrirozoStatusUpdated += BluetoothModule_PrirozoStatusUpdated;
            aborting = false;
            CalibrationState = CalibrationState.WaitingForOff;
            Device.StartTimer(TimeSpan.FromMilliseconds(250), CalibrationWatchdog);
            BluetoothModule.WriteCommandCharacteristic(BluegigaCommand.MotorEnabled, 0);
        }
        public void AbortCalibration()
        {
            // Setting the flag first means the watchdog stops even if its tick runs before the
            // state reset.
            aborting = true;
            StopMeasurements();
            CalibrationState = CalibrationState.Idle;
            Unsubscribe();
        }
        void SetCalibrationData()
        {
            // The four values are stored as one JSON string in SettingsModule.CalibrationData.
            SettingsModule.CalibrationData = JsonConvert.SerializeObject(new CalibrationData(Calibrated, Measurement1, Measurement2, AmbientMeasurement));
        }
        void GetCalibrationData()
        {
            try
            {
                // A null result or any parsing error falls back to uncalibrated zeros. Each
                // property assignment below also writes the record back to settings.
                var calibrationData = JsonConvert.DeserializeObject<CalibrationData>(SettingsModule.CalibrationData);
                if (calibrationData != null)
                {
                    Calibrated = calibrationData.Calibrated;
                    Measurement1 = calibrationData.Measurement1;
                    Measurement2 = calibrationData.Measurement2;
                    AmbientMeasurement = calibrationData.AmbientMeasurement;
                }
                else
                {
                    SetDefaultCalibrationData();
                }
            }
            catch
            {
                SetDefaultCalibrationData();
            }
        }
        void SetDefaultCalibrationData()
        {
            Calibrated = false;
            Measurement1 = 0;
            Measurement2 = 0;
            AmbientMeasurement = 0;
        }
        /// <summary>
        /// Disabled is ignored by the audio switch and stops the watchdog, so calibration cannot
        /// proceed after the detector fails to start.
        /// </summary>
        private void AudioDetector_InitializationFailed(object sender, EventArgs e)
        {
            CalibrationState = CalibrationState.Disabled;
        }
        #endregion
        #region Class CalibrationData
        /// <summary>
        /// The serialized form of a calibration. Json.NET can rebuild it through this constructor
        /// because the parameter names match the field names.
        /// </summary>
        public class CalibrationData
        {
            public bool Calibrated;
            public float Measurement1;
            public float Measurement2;
            public float AmbientMeasurement;

            public CalibrationData(bool calibrated, float measurement1, float measurement2, float ambientMeasurement)
            {
                Calibrated = calibrated;
                Measurement1 = measurement1;
                Measurement2 = measurement2;
                AmbientMeasurement = ambientMeasurement;
            }
        }
        #endregion
    }
}
