// Stand-in for the CAD host's DentalHelperLib.ViewModel, the base of view models.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DentalConfig.ViewModels;

namespace DentalHelperLib;

public class ViewModel : INotifyPropertyChanged, IViewModel
{
    public event PropertyChangedEventHandler PropertyChanged;

    public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    // Tells bindings that every property may have changed.
    public void Refresh() => RaisePropertyChanged(string.Empty);

    // Stores the value and raises the change when it differs; true when it did.
    protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
        field = value;
        RaisePropertyChanged(propertyName);
        return true;
    }

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        => Set(ref field, value, propertyName);

    // Hands the model to the view model.
    public void Load(object model) => OnLoad(model);

    protected virtual void OnLoad(object model)
    {
    }

    public virtual void Unload()
    {
        OnUnload();
    }

    protected virtual void OnUnload()
    {
    }

    // Lets go of messenger registrations; the stand-in registers none.
    public virtual void Cleanup()
    {
    }
}
