// Stand-in for Prism's container (Prism.Ioc over DryIoc): interface-to-class registrations, pages registered
// for navigation with their view models, and constructor injection with the page-bound services.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page;
    }

    internal class PrismContainer : IContainerProvider, IContainerRegistry
    {
        private readonly Dictionary<Type, Type> _types = new Dictionary<Type, Type>();
        private readonly Dictionary<string, (Type View, Type ViewModel)> _pages = new Dictionary<string, (Type, Type)>();

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        {
            _types[typeof(TFrom)] = typeof(TTo);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page
        {
            _pages[name ?? typeof(TView).Name] = (typeof(TView), typeof(TViewModel));
            return this;
        }

        public T Resolve<T>() => (T)Resolve(typeof(T), null);

        /// <summary>
        /// A new instance on every call; the navigation and dialog services are bound to page (none: the app's).
        /// </summary>
        internal object Resolve(Type type, Page page)
        {
            if (type == typeof(INavigationService))
            {
                return new PageNavigationService(this, page);
            }
            if (type == typeof(IPageDialogService))
            {
                return new PageDialogService(page);
            }
            if (_types.TryGetValue(type, out var registered))
            {
                type = registered;
            }
            if (type.IsAbstract)
            {
                throw new InvalidOperationException($"Nothing is registered for {type.FullName}.");
            }
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType, page)).ToArray());
        }

        /// <summary>
        /// The page registered under name, with its view model built for it as its BindingContext.
        /// </summary>
        internal Page CreatePage(string name)
        {
            if (!_pages.TryGetValue(name, out var registration))
            {
                throw new KeyNotFoundException($"No page is registered for navigation as '{name}'.");
            }
            var page = (Page)Activator.CreateInstance(registration.View);
            page.BindingContext = Resolve(registration.ViewModel, page);
            return page;
        }
    }
}
