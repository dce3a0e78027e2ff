using System;
using Prism.Mvvm;

namespace JalviFen.Core.Modules
{
    /// <summary>
    /// Base of the app-wide modules: one instance per module type, created on first use (after
    /// platform start-up) and shared by every thread; property changes are raised for bindings.
    /// </summary>
    public abstract class BaseModule<T> : BindableBase where T : BaseModule<T>, new()
    {
        static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance => instance.Value;
    }
}
