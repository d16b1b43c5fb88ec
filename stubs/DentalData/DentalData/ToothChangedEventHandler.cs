// Stand-in for the CAD host's DentalData.ToothChangedEventHandler, the handler of a jaw's tooth changes.
namespace DentalData
{
    public delegate void ToothChangedEventHandler(object sender, ChangedEventArgs e);
}
