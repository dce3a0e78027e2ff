using Prism.Services;
using JalviFen.Core.Interfaces;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;
using JalviFen.Core.Resources.Resx;

namespace JalviFen.Core.Services.Permission
{
    /// <summary>
    /// This service class will handle the logic to check the status of a permission and request it.
    /// It uses the SDK plugin Xamarin.Essentials, which is recommended by Xamarin.    
    /// https://docs.microsoft.com/en-us/xamarin/essentials/permissions?context=xamarin%2Fxamarin-forms&tabs=ios    
    /// </summary>
    public class PermissionService : IPermissionService
    {
        private const string MESSAGE_RECORD_TITLE = "Record Audio Permission Denied";
        private const string MESSAGE_RECORD = "Record audio permission is needed to calibrate volume.";
        private const string MESSAGE_LOCATION_TITLE = "Location Permission Denied";
        private const string MESSAGE_LOCATION = "Location permission is needed to use Bluetooth LE.";
        private const string CONFIRM_BUTTON = "Ok";
        /// <summary>
        /// Title and message live on the instance, so they carry over between calls on the same
        /// service.
        /// </summary>
        private IPageDialogService _pageDialogService;

        /// <summary>
        /// Message box title to take back when calls onPermissionStatusUpdatePromptDialog to start asking for permission.
        /// </summary>
        private string MessageTitle = string.Empty;

        private string Message = string.Empty;

        public PermissionService(IPageDialogService pageDialogService)
        {
            _pageDialogService = pageDialogService;
        }

        /// <summary>
        /// The function will determine if the status is permission needed or not. After all, it will lead to 
        /// "Check" + "Request" if needed, and return a PermissionStatus object after.
        /// </summary>
        /// <param name="permission">Permission object. It uses Microphone for this lab.</param>
        /// <returns>PermissionStatus object which indicates status after performing check and request</returns>
        public async Task<PermissionStatus> CheckAndRequestPermission(BasePermission permission)
        {
            // Set the alert text first so any prompt below shows the text for this permission.
            ConfigureAlertMessage(permission);
            var status = await permission.CheckStatusAsync();

            // An already granted permission returns at once, with no alert and no request.
            if (status == PermissionStatus.Granted)
            {
                return status;
            }
            else if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // iOS specific code
                // ShouldShowRationale doesn't apply to iOS. We will just show the alert.
                // This is a workaround for iOS as given by the developer of this module.
                // https://github.com/xamarin/Xamarin.Essentials/issues/598
                await PromptUserMessage();
                // On iOS a denied status comes back unchanged after the alert, and RequestAsync is
                // never reached.
                return status;
            }
            else if (permission.ShouldShowRationale())
            {
                // ShouldShowRationale is true - we will show the alert.                
                // https://goo.gl/rStTGz                
                await PromptUserMessage();
            }

            // After checking status, we need to request as well. The OS can decide to show a popup 
            // asking for permission or not if we call this line below.
            status = await permission.RequestAsync();

            return status;
        }

        private void ConfigureAlertMessage(BasePermission permission)
        {
            // Matches the runtime class name, so only Microphone and the location permissions set
            // text; any other permission keeps the text from the previous call, or empty strings
            // on the first.
            if (permission.GetType().Name == "Microphone")
            {
                MessageTitle = MESSAGE_RECORD_TITLE;
                Message = MESSAGE_RECORD;
            }
            else if (permission.GetType().Name.StartsWith("Location"))
            {
                MessageTitle = MESSAGE_LOCATION_TITLE;
                Message = MESSAGE_LOCATION;
            }
        }

        /// <summary>
        /// Completes only once the user dismisses the alert, so the request that follows never
        /// overlaps it.
        /// </summary>
        private async Task PromptUserMessage()
        {
            await _pageDialogService.DisplayAlertAsync(MessageTitle, Message, CONFIRM_BUTTON);
        }
    }
}
