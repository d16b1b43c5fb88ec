// Stand-in for the host's base of bindable objects (DentalData.NotifyProperty).
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DentalData
{
    public class NotifyProperty : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
