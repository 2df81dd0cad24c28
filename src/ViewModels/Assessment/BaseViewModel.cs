/*
 * Gives view models change notification: SetProperty stores a new value and raises PropertyChanged
 * only when it differs from the backing field, returning whether it changed, with the property
 * name taken from the calling member.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObvoTix.ViewModels.Assessment;

public class BaseViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler?
        PropertyChanged;

    protected bool SetProperty<T>(ref T backingField, T value,
        [CallerMemberName] string? propertyName = null)
    {
        if (Equals(backingField, value)) return false;

        backingField = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    protected void OnPropertyChanged(
        [CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(
            this, new PropertyChangedEventArgs(name));
    }
}
