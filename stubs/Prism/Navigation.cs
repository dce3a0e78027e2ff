// Stand-in for Prism's navigation (Prism.Navigation): each page's own navigation service, modal pushes over
// Application.MainPage (never a NavigationPage), "/X" resets to a new MainPage, and the view model callbacks
// in Prism's order. Errors are logged and returned, never thrown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Has no members here; Prism's parameters interface also offers lookups such as ContainsKey
    /// and GetValue&lt;T&gt;.
    /// </summary>
    public interface INavigationParameters
    {
    }

    public class NavigationParameters : Dictionary<string, object>, INavigationParameters
    {
    }

    /// <summary>
    /// Empty here; Prism's result also exposes Success and Exception, so a caller of this stub
    /// cannot tell whether navigation worked, since failures only reach the error console.
    /// </summary>
    public interface INavigationResult
    {
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> GoBackAsync();
    }

    internal class NavigationResult : INavigationResult
    {
    }

    internal class PageNavigationService : INavigationService
    {
        // Set while "/X" pops the old modal pages: those are destroyed, not gone back from.
        private static bool s_resetting;

        private readonly PrismContainer _container;
        private readonly Page _page;

        public PageNavigationService(PrismContainer container, Page page)
        {
            _container = container;
            _page = page;
        }

        public async Task<INavigationResult> NavigateAsync(string name)
        {
            try
            {
                var application = Application.Current;
                // Always empty: unlike Prism, no query string after the page name is parsed into
                // parameters and no navigation mode is recorded in them.
                var parameters = new NavigationParameters();
                var page = _container.CreatePage(name.TrimStart('/'));
                if (page.BindingContext is IInitializeAsync viewModel)
                {
                    await viewModel.InitializeAsync(parameters);
                }
                if (name.StartsWith("/"))
                {
                    var from = _page ?? application.MainPage;
                    var dropped = application.MainPage?.Navigation.ModalStack.Reverse().ToList() ?? new List<Page>();
                    dropped.Add(application.MainPage);
                    application.MainPage = page;
                    s_resetting = true;
                    try
                    {
                        while (page.Navigation.ModalStack.Count > 0)
                        {
                            await page.Navigation.PopModalAsync(false);
                        }
                    }
                    finally
                    {
                        s_resetting = false;
                    }
                    Invoke<INavigatedAware>(from, p => p.OnNavigatedFrom(parameters));
                    Invoke<INavigatedAware>(page, p => p.OnNavigatedTo(parameters));
                    dropped.ForEach(Destroy);
                }
                else
                {
                    var from = _page ?? PageUtilities.GetCurrentPage(application.MainPage);
                    await application.MainPage.Navigation.PushModalAsync(page);
                    Invoke<INavigatedAware>(from, p => p.OnNavigatedFrom(parameters));
                    Invoke<INavigatedAware>(page, p => p.OnNavigatedTo(parameters));
                }
                return new NavigationResult();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Navigation to '{name}' failed: {e}");
                return new NavigationResult();
            }
        }

        /// <summary>
        /// Pops this page when it is the top modal page; the callbacks run in OnPopped. At the root nothing.
        /// </summary>
        public async Task<INavigationResult> GoBackAsync()
        {
            try
            {
                var navigation = Application.Current.MainPage.Navigation;
                if (_page == null || navigation.ModalStack.LastOrDefault() != _page)
                {
                    return new NavigationResult();
                }
                await navigation.PopModalAsync();
                return new NavigationResult();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Going back from {_page?.GetType().Name} failed: {e}");
                return new NavigationResult();
            }
        }

        /// <summary>
        /// Application.ModalPopped: a page left by GoBackAsync or by the back button.
        /// </summary>
        internal static void OnPopped(Page popped)
        {
            if (s_resetting)
            {
                return;
            }
            try
            {
                var parameters = new NavigationParameters();
                Invoke<INavigatedAware>(popped, p => p.OnNavigatedFrom(parameters));
                Invoke<INavigatedAware>(PageUtilities.GetCurrentPage(Application.Current.MainPage), p => p.OnNavigatedTo(parameters));
                Destroy(popped);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Going back from {popped.GetType().Name} failed: {e}");
            }
        }

        private static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            if (page is T view)
            {
                action(view);
            }
            if (page?.BindingContext is T viewModel)
            {
                action(viewModel);
            }
        }

        private static void Destroy(Page page)
        {
            Invoke<IDestructible>(page, d => d.Destroy());
            if (page != null)
            {
                page.BindingContext = null;
            }
        }
    }
}
