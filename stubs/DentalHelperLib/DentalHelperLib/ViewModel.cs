// Stand-in for the CAD host's DentalHelperLib.ViewModel: the base of view models, raising PropertyChanged.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DentalHelperLib
{
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
