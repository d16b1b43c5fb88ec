// Stand-in for the CAD host's DentalData.OnToothPartChangedEventArgs.
namespace DentalData;

public class OnToothPartChangedEventArgs : EventArgs
{
}
