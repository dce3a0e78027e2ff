/*
 * Registers the app's pages and services with the Prism container. Each page type is paired with
 * the view model that navigation creates for it. Three service interfaces are mapped to
 * implementations, so the container can supply them wherever they are asked for.
 */
using JalviFen.Core.Interfaces;
using JalviFen.Core.Interfaces.API;
using JalviFen.Core.Pages.V3;
using JalviFen.Core.Services.API;
using JalviFen.Core.Services.Permission;
using JalviFen.Core.ViewModels.V3;
using Prism.Ioc;

namespace JalviFen
{
    public partial class App
    {
        /// <summary>
        /// Navigation names are the page class names. Runs in the base constructor, before OnInitialized.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Copies the container into IoCContainer so code the container does not build can
            // still resolve from it. It is the same container the registry below fills, so every
            // registration made here is visible through it once this method returns.
            IoCContainer = Container;

            // Each call pairs a page with its view model, and navigating to the page's name builds
            // both. Because the key is the class name, renaming a page class also renames its
            // navigation target, and every string passed to navigation must change with it.
            containerRegistry.RegisterForNavigation<StartScreen, StartScreenViewModel>();
            containerRegistry.RegisterForNavigation<Connecting, ConnectingViewModel>();
            containerRegistry.RegisterForNavigation<MyMachines, MyMachinesViewModel>();
            containerRegistry.RegisterForNavigation<MainScreen, MainScreenViewModel>();
            containerRegistry.RegisterForNavigation<AddDevice, AddDeviceViewModel>();
            containerRegistry.RegisterForNavigation<HelpMenu, HelpMenuViewModel>();
            containerRegistry.RegisterForNavigation<CalibrationSetup, CalibrationSetupViewModel>();
            containerRegistry.RegisterForNavigation<CalibrationConnection, CalibrationConnectionViewModel>();
            // The page and view model names differ here, but the explicit pairing makes that
            // harmless: the key is "OTAUpdatePage" and the view model is OTAUpdateViewModel.
            containerRegistry.RegisterForNavigation<OTAUpdatePage, OTAUpdateViewModel>();
            containerRegistry.RegisterForNavigation<ConnectionV3, ConnectionV3ViewModel>();
            containerRegistry.RegisterForNavigation<AppSupportV3, AppSupportV3ViewModel>();
            containerRegistry.RegisterForNavigation<ProSupport, ProSupportViewModel>();
            containerRegistry.RegisterForNavigation<ButtonSupport, ButtonSupportViewModel>();
            containerRegistry.RegisterForNavigation<Advanced, AdvancedViewModel>();
            containerRegistry.RegisterForNavigation<Contact, ContactViewModel>();
            containerRegistry.RegisterForNavigation<AboutV3, AboutV3ViewModel>();
            containerRegistry.RegisterForNavigation<WNM, WNMViewModel>();
            containerRegistry.RegisterForNavigation<HelpDevice, HelpDeviceViewModel>();
            containerRegistry.RegisterForNavigation<LanguagePage, LanguagePageViewModel>();
            containerRegistry.RegisterForNavigation<EmailSignupPage, EmailSignupViewModel>();
            containerRegistry.RegisterForNavigation<WarrantyPage, WarrantyViewModel>();

            // Register without a lifetime is transient in Prism, so each resolve builds a new
            // instance and no two consumers share service state.
            containerRegistry.Register<IPermissionService, PermissionService>();
            containerRegistry.Register<IWarrantyServiceAPI, WarrantyServiceAPI>();
            containerRegistry.Register<IKlaviyoServiceAPI, KlaviyoServiceAPI>();
        }
    }
}
