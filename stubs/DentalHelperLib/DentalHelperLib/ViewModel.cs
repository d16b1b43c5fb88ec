// Stand-in for the CAD host's base of view models (DentalHelperLib.ViewModel): property change notification.
using System.ComponentModel;

namespace DentalHelperLib
{
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores the value and notifies; false (and no notification) when it equals the stored one.</summary>
        protected bool SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
