// Stand-in for the CAD host's DentalConfig.ComponentModel.NotifyPropertyChangedBase.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DentalConfig.ComponentModel;

public class NotifyPropertyChangedBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
