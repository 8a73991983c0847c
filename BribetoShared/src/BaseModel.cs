/*
 * Base for bindable models. SetProperty stores a new value between a PropertyChanging and a
 * PropertyChanged notification, and it raises nothing when the value is unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Bribeto.Shared
{
    public class BaseModel : INotifyPropertyChanged, INotifyPropertyChanging {
        bool isBusy;

        public bool IsBusy {
            get {
                return isBusy;
            }
            set {
                SetProperty (ref isBusy, value, IsBusyPropertyName);
            }
        }

        public const string IsBusyPropertyName = "IsBusy";

        /// <summary>
        /// Order of steps: equality check, then onChanging with the new value while the backing
        /// field still holds the old one, then PropertyChanging, the store, onChanged, and
        /// PropertyChanged. Values that are equal under EqualityComparer&lt;T&gt;.Default stop
        /// everything at the first step.
        /// </summary>
        protected void SetProperty<T> (
            ref T backingStore, T value,
            string propertyName,
            Action onChanged = null,
            Action<T> onChanging = null) {

            if (EqualityComparer<T>.Default.Equals (backingStore, value))
                return;

            if (onChanging != null)
                onChanging (value);

            OnPropertyChanging (propertyName);

            backingStore = value;

            if (onChanged != null)
                onChanged ();

            OnPropertyChanged (propertyName);
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public void OnPropertyChanging (string propertyName)
        {
            // With no subscribers this does nothing.
            if (PropertyChanging == null)
                return;

            PropertyChanging (this, new PropertyChangingEventArgs (propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged (string propertyName)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
        }
    }
}
