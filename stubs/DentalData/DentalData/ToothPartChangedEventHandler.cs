// Stand-in for the CAD host's DentalData.ToothPartChangedEventHandler.
namespace DentalData
{
    public delegate void ToothPartChangedEventHandler(object sender, ChangedEventArgs e);
}
