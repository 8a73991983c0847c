/*
 * Base for objects that notify listeners of property changes. SetProperty returns early when the
 * value is equal. Otherwise it calls onChanging with the new value, raises PropertyChanging,
 * assigns the backing field, calls onChanged, and then raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Bribeto.Shared;

public class BaseManager : INotifyPropertyChanged, INotifyPropertyChanging
{
    public BaseManager()
    {
    }

    protected void SetProperty<T>(
        ref T backingStore, T value,
        string propertyName,
        Action onChanged = null,
        Action<T> onChanging = null)
    {
        // Uses the default equality of T, so setting an equal value raises no events and runs
        // neither callback.
        if (EqualityComparer<T>.Default.Equals(backingStore, value))
            return;

        onChanging?.Invoke(value);
        OnPropertyChanging(propertyName);

        backingStore = value;

        onChanged?.Invoke();
        OnPropertyChanged(propertyName);
    }

    #region INotifyPropertyChanging implementation

    public event PropertyChangingEventHandler PropertyChanging;

    public void OnPropertyChanging(string propertyName)
    {
        PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
    }

    #endregion INotifyPropertyChanging implementation

    #region INotifyPropertyChnaged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion INotifyPropertyChanged implementation
}
