// Stand-in for the CAD host's DentalData.BarProfileType: the kinds of profile the bar profile configurator edits.
namespace DentalData
{
    public enum BarProfileType
    {
        Borealis,
        Bar,
        AbutmentAttachment,
        Retention,
        Visualizer,
        Bolt,
    }
}
