/*
 * Base class that gives view models change notification. SetProperty stores a value and raises
 * PropertyChanged only when the value differs under the type's default equality.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Xamarin.Forms.Internals;

namespace JalviFen.Extensions
{
    public abstract class NotifyPropertyChangedExtended : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false without raising anything when the values are equal. Otherwise it raises
        /// the caller's name and then each extra name in array order; for example, setting
        /// FirstName with { "FullName" } raises FirstName, then FullName.
        /// </summary>
        protected bool SetProperty<T>(ref T reference, T value, string[] notifyOtherPropertyNames = null, [CallerMemberName]string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(reference, value))
            {
                return false;
            }

            reference = value;
            NotifyPropertyChanged(propertyName);
            if (notifyOtherPropertyNames != null && notifyOtherPropertyNames.Length > 0)
            {
                notifyOtherPropertyNames.ForEach(NotifyPropertyChanged);
            }

            return true;
        }
    }
}
