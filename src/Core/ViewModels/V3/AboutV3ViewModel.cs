/*
 * Backs an about screen. It records the running app version with Xamarin.Essentials
 * VersionTracking and shows it as a prefixed string. Two commands each pass a fixed web address to
 * the system launcher.
 */
using Prism.Navigation;
using JalviFen.ViewModels;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalviFen.Core.ViewModels.V3
{
    public class AboutV3ViewModel : BaseViewModel
    {
        #region Constructor
        public AboutV3ViewModel(INavigationService navigationService) : base(navigationService)
        {     
            // Track adds the running version to VersionTracking's history. CurrentVersion is an
            // auto-property with no change notification, so the value set here is the only one
            // bindings see.
            VersionTracking.Track();

            CurrentVersion = "Version: " + VersionTracking.CurrentVersion;
        }
        #endregion

        #region Properties
        public string CurrentVersion { get; set; }
        #endregion

        #region Commands
        /// <summary>
        /// Each read of these properties builds a new Command. Both handlers are static and ignore
        /// the command parameter.
        /// </summary>
        public ICommand OpenPrivacyPolicyCommand => new Command(OpenPrivacyPolicyLink);
        public ICommand OpenShopCommand => new Command(OpenShopLink);       
        #endregion

        private static void OpenPrivacyPolicyLink()
        {
            Launcher.OpenAsync("https://www.retailer.example/legal/privacy/");
        }

        private static void OpenShopLink()
        {
            Launcher.OpenAsync("https://www.retailer.example");
        }
    }
}
