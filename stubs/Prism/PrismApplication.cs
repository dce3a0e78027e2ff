// Stand-in for Prism (Prism.Forms, Prism.DryIoc.Forms): the application base that builds the container,
// lets the platform and the app register their types, then starts the app, all inside the constructor.
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.DryIoc")]

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        protected PrismApplicationBase() : this(null)
        {
        }

        protected PrismApplicationBase(IPlatformInitializer platformInitializer)
        {
            var container = new PrismContainer();
            Container = container;
            // A modal page popped by the system back button gets the same callbacks as GoBackAsync.
            ModalPopped += (sender, e) => PageNavigationService.OnPopped(e.Modal);
            platformInitializer?.RegisterTypes(container);
            RegisterTypes(container);
            NavigationService = container.Resolve<INavigationService>();
            OnInitialized();
        }

        public IContainerProvider Container { get; }

        protected INavigationService NavigationService { get; set; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication()
        {
        }

        protected PrismApplication(IPlatformInitializer platformInitializer) : base(platformInitializer)
        {
        }
    }
}
