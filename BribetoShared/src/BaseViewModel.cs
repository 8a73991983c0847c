/*
 * Holds a page's Title, Icon and IsBusy values and notifies bound views when they change. Every
 * setter goes through SetProperty, which stores the new value and raises PropertyChanged only when
 * the value actually differs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Bribeto.Shared
{
    /// <summary>
    /// View model base with the page's Title and Icon and a busy flag, all notifying.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public BaseViewModel()
        {
        }

        /// <summary>
        /// Title starts as an empty string rather than null, so a bound label shows nothing until a
        /// title is set.
        /// </summary>
        string _title = string.Empty;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        string _icon;
        public string Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }

        bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        /// <summary>
        /// The default equality comparer decides whether anything changed; an equal value returns
        /// false and raises nothing. CallerMemberName fills propertyName with the calling
        /// property's name, so setting Title to "Home" raises "Title".
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }
            backingStore = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
