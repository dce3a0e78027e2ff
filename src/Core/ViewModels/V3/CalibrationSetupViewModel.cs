/*
 * Runs the microphone calibration page in two steps. The constructor builds step texts that depend
 * on the connected product, then starts the dot animation and Initialize, which attaches the
 * CalibrationFinished handler and asks for microphone access, showing a pop-up if access is
 * refused. Next and Back switch between the steps by toggling paired visibility flags. Start hands
 * over to AudioLevelModule, whose CalibrationFinished event, like the Finish command, shows the
 * success view and stores IsCalibrated in Preferences. Abort stores false and returns to the main
 * screen; OnNavigatedFrom detaches the handler and Destroy stops the animation.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using JalviFen.Core.Extensions;
using JalviFen.Core.Interfaces;
using JalviFen.Core.Models;
using JalviFen.Core.Modules;
using JalviFen.Core.Pages;
using JalviFen.Core.Resources.Resx;
using JalviFen.Enums;
using JalviFen.Modules;
using JalviFen.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using static JalviFen.App;
namespace JalviFen.Core.ViewModels.V3
{
    public class CalibrationSetupViewModel : BaseViewModel
    {
        //Delegates Start
        DelegateCommand _backSetup;

        public DelegateCommand BackSetup =>
            _backSetup ?? (_backSetup = new DelegateCommand(async () => await ExecuteBackSetup()));

        /// <summary>
        /// Clears CalibrationPrompted and calls AudioLevelModule.Unsubscribe before GoBackAsync, so
        /// both are done before this page is popped.
        /// </summary>
        async Task ExecuteBackSetup()
        {
            CalibrationPrompted = false;
            AudioLevelModule.Unsubscribe();
            await NavigationService.GoBackAsync();
        }

        DelegateCommand _backStep;

        public DelegateCommand BackStep =>
            _backStep ?? (_backStep = new DelegateCommand(() => ExecuteBackStep()));

        /// <summary>
        /// Returns to step 1: the first Back and Next buttons show, and the second Back and Start
        /// hide. It relies on step 1 sitting at index 0, where the constructor adds it.
        /// </summary>
        void ExecuteBackStep()
        {
            IsBackVisible1 = IsNextVisible = true;
            IsBackVisible2 = IsStartVisible = false;
            CurrentStep = CalibrationSteps[0];
        }

        DelegateCommand _nextStep;

        public DelegateCommand NextStep => 
            _nextStep ?? (_nextStep = new DelegateCommand(() => ExecuteNextStep()));

        /// <summary>
        /// Switches to step 2, then initialises the audio detector. An exception is reported to App
        /// Center instead of being thrown, and the flags and step set before the failing line stay
        /// as they are.
        /// </summary>
        void ExecuteNextStep()
        {
            CalibrationPrompted = false;
            try
            {
                IsBackVisible1 = IsNextVisible = false;
                IsBackVisible2 = IsStartVisible = true;
                CurrentStep = CalibrationSteps[1];
                AudioLevelModule.AudioDetector.Initialize();
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        
        DelegateCommand _startCalibration;
        public DelegateCommand StartCalibration => 
            _startCalibration ?? (_startCalibration = new DelegateCommand(() => ExecuteStartCalibration()));

        /// <summary>
        /// Hides the steps and options and shows the in-progress view; the result arrives later
        /// through CalibrationFinished or the Finish command.
        /// </summary>
        void ExecuteStartCalibration()
        {
            IsOptionsVisible = IsStepsVisible = false;
            IsCalibStart = true;
            AudioLevelModule.StartCalibration();
        }

        DelegateCommand _finishCalibration;
        public DelegateCommand FinishCalibration => 
            _finishCalibration ?? (_finishCalibration = new DelegateCommand(() => ExecuteFinishCalibration()));

        /// <summary>
        /// Shared by the Finish command and the CalibrationFinished handler. Making the finish view
        /// visible also ends the DotLoader loop at its next check, and the Preferences entry keeps
        /// the result after the page is gone.
        /// </summary>
        void ExecuteFinishCalibration()
        {
            AudioLevelModule.Unsubscribe();
            ImgPrirozo = "Calibration4_TN.png";
            IsFinishVisible = true;
            CalibrationStatusLabel = AppResources.calibrationsuccess;
            Calibrated = true;
            CalibrationPrompted = false;

            Preferences.Set("IsCalibrated", Calibrated);
        } 

        DelegateCommand _abortCalibration;
        public DelegateCommand AbortCalibration => 
            _abortCalibration ?? (_abortCalibration = new DelegateCommand(() => ExecuteAbortCalibration()));

        /// <summary>
        /// Aborts in the module, stores IsCalibrated as false and navigates to the absolute
        /// /MainScreen route on the main thread. The leading slash makes Prism replace the
        /// navigation stack rather than push onto it.
        /// </summary>
        void ExecuteAbortCalibration()
        {
            AudioLevelModule.AbortCalibration();
            Preferences.Set("IsCalibrated", false);
            CalibrationPrompted = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.NavigateAsync("/MainScreen");
            });
        }
        //Delegates End

        public bool CalibratingButton => BluetoothModule.Product == Products.Button;
        /// <summary>
        /// The step texts test CalibratingButton first, then CalibratingPro, and any other product
        /// gets the third text.
        /// </summary>
        public bool CalibratingPro => BluetoothModule.Product == Products.Pro;
        /// <summary>
        /// Plain public field, so the view gets no change notice; it is set true only on finish and
        /// then written to Preferences.
        /// </summary>
        public bool Calibrated;
        public FirmwareVersions ConnectedFirmware => BluetoothModule.FirmwareVersion;

        /// <summary>
        /// Holds exactly two steps after construction; BackStep and NextStep read index 0 and index
        /// 1.
        /// </summary>
        ObservableCollection<CalibrationStep> _calibrationSteps = new ObservableCollection<CalibrationStep>();
        public ObservableCollection<CalibrationStep> CalibrationSteps
        {
            get => _calibrationSteps;
            set => SetProperty(ref _calibrationSteps, value);
        }

        CalibrationStep _currentStep;
        public CalibrationStep CurrentStep
        {
            get => _currentStep;
            set => SetProperty(ref _currentStep, value);
        }
        ImageSource _successIcon;
        public ImageSource SuccessIcon
        {
            get => _successIcon;
            set => SetProperty(ref _successIcon, value);
        }
        /// <summary>
        /// A file name string converts to ImageSource implicitly. The image starts as the third
        /// calibration picture and becomes the fourth on finish.
        /// </summary>
        ImageSource _imgPrirozo;
        public ImageSource ImgPrirozo
        {
            get => _imgPrirozo;
            set => SetProperty(ref _imgPrirozo, value);
        }
        bool _isBackVisible1;
        public bool IsBackVisible1
        {
            get => _isBackVisible1;
            set => SetProperty(ref _isBackVisible1, value);
        }

        bool _isBackVisible2;
        public bool IsBackVisible2
        {
            get => _isBackVisible2;
            set => SetProperty(ref _isBackVisible2, value);
        }

        bool _isNextVisible;
        public bool IsNextVisible
        {
            get => _isNextVisible;
            set => SetProperty(ref _isNextVisible, value);
        }

        bool _isStartVisible;
        public bool IsStartVisible
        {
            get => _isStartVisible;
            set => SetProperty(ref _isStartVisible, value);
        }

        bool _isOptionsVisible;
        public bool IsOptionsVisible
        {
            get => _isOptionsVisible;
            set => SetProperty(ref _isOptionsVisible, value);
        }

        bool _isStepsVisible;
        public bool IsStepsVisible
        {
            get => _isStepsVisible;
            set => SetProperty(ref _isStepsVisible, value);
        }

        bool _isFinishVisible;
        public bool IsFinishVisible
        {
            get => _isFinishVisible;
            set => SetProperty(ref _isFinishVisible, value);
        }

        bool _isCalibStart;
        public bool IsCalibStart
        {
            get => _isCalibStart;
            set => SetProperty(ref _isCalibStart, value);
        }

        string _calibrationStatusLabel;
        public string CalibrationStatusLabel
        {
            get => _calibrationStatusLabel;
            set => SetProperty(ref _calibrationStatusLabel, value);
        }
        Color _dot1;
        public Color Dot1
        {
            get => _dot1;
            set => SetProperty(ref _dot1, value);
        }

        Color _dot2;
        public Color Dot2
        {
            get => _dot2;
            set => SetProperty(ref _dot2, value);
        }

        Color _dot3;
        public Color Dot3
        {
            get => _dot3;
            set => SetProperty(ref _dot3, value);
        }

        /// <summary>
        /// Set only by Destroy. DotLoader checks it once per 1.6 s pass, so the loop ends within
        /// one pass after it is set.
        /// </summary>
        bool destroyed;
        /// <summary>
        /// This cycles the three dots every 400 ms, a full pass taking 1.6 s, until the finish view
        /// becomes visible or the page is destroyed.
        /// </summary>
        async Task DotLoader()
        {
            while(!IsFinishVisible && !destroyed)
            {
                Dot1 = Dot2 = Dot3 = Color.Transparent;
                await Task.Delay(400);
                Dot1 = Color.White;
                await Task.Delay(400);
                Dot2 = Color.White;
                await Task.Delay(400);
                Dot3 = Color.White;
                await Task.Delay(400);
            }
        }

        IPermissionService _permissionService;
        /// <summary>
        /// Set in the constructor to the shared BaseModule&lt;AudioLevelModule&gt;.Instance; every
        /// calibration command here acts on it.
        /// </summary>
        public AudioLevelModule AudioLevelModule { get; set; }

        public CalibrationSetupViewModel(INavigationService navigationService, IPermissionService permissionService) : base(navigationService)
        {
            _permissionService = permissionService;

            AudioLevelModule = BaseModule<AudioLevelModule>.Instance;
            // Opening state: step 1 with its Back and Next buttons, with steps and options shown.
            // Start, the second Back, the finish view and the in-progress view are hidden.
            IsStepsVisible = IsOptionsVisible = IsBackVisible1 = IsNextVisible = true;
            IsBackVisible2 = IsStartVisible = IsFinishVisible = IsCalibStart = false;
            CalibrationStatusLabel = AppResources.calibrationinprogress;

            // The loop is started without blocking the constructor and runs until IsFinishVisible
            // becomes true or the page is destroyed.
            DotLoader().Await();

            // For Button the first step asks for power on and the unit switched off, for Pro a
            // tone-knob turn, and for any other product a shell rotation.
            CalibrationStep step1 = new CalibrationStep
            {
                Step = AppResources.step1,
                StepText = (CalibratingButton) ?
                "Make sure Button is plugged into power and turned off." :
                (CalibratingPro) ?
                "Turn the tone knob counterclockwise until it stops" :          
                "Rotate the fabric covered shell clockwise until it stops.",
                ImgPrirozo = "Calibration1_TN.png"
            };
            // Only Button gets its own name in step 2; Pro and every other product get the PRIROZO
            // text.
            CalibrationStep step2 = new CalibrationStep
            {
                Step = AppResources.step2,
                StepText = (CalibratingButton) ? "Place phone directly next to Button and tap \"Start\"." : "Place phone directly next to PRIROZO and tap \"Start\".",
                ImgPrirozo = "Calibration2_TN.png"
            };

            CalibrationSteps.Add(step1);
            CalibrationSteps.Add(step2);
            CurrentStep = CalibrationSteps[0];
            SuccessIcon = "SuccessIcon.png";
            ImgPrirozo = "Calibration3_TN.png";

            // Initialize attaches the finish handler before its first await, so the handler is in
            // place when the constructor returns; the permission request continues afterwards.
            Initialize().Await();
        }

        
        public async Task Initialize()
        {
            AudioLevelModule.CalibrationFinished += AudioLevelModule_CalibrationFinished;
            await AskForMicrophonePermissions();

        }

        /// <summary>
        /// Sets CalibrationPrompted before asking. Any status other than Granted pushes the
        /// MicOffPopUp and leaves the page as it is.
        /// </summary>
        async Task AskForMicrophonePermissions()
        {
            CalibrationPrompted = true;
            var permissionStatus = await _permissionService.CheckAndRequestPermission(new Permissions.Microphone());

            if(permissionStatus != PermissionStatus.Granted)
            {
                CalibrationPrompted = true;
                await PopupNavigation.Instance.PushAsync(new MicOffPopUp());
            }
        }

        /// <summary>
        /// Detaches the finish handler so a later CalibrationFinished no longer runs the finish
        /// code for this page; the dot loop is left to Destroy or the finish view.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            AudioLevelModule.CalibrationFinished -= AudioLevelModule_CalibrationFinished; 
        }

        public override void Destroy()
        {
            destroyed = true;
        }

        /// <summary>
        /// Routes the module's completion into the same code the Finish command runs.
        /// </summary>
        void AudioLevelModule_CalibrationFinished(object sender, EventArgs e)
        {
            ExecuteFinishCalibration();
        }
    }
}
