// Stand-in for the CAD host's DentalData.PartialFrameworkPartialCADStartMode: whether and how the partial framework software is started
// (in rising order).
namespace DentalData
{
    public enum PartialFrameworkPartialCADStartMode
    {
        DontOpen,
        Manual,
        ManualPreselectedAnchor,
        ManualPreselectedAnchorAndOverdentureSoftwareJawPosition,
    }
}
