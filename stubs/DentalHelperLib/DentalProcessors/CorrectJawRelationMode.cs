// Stand-in for the CAD host's DentalProcessors.CorrectJawRelationMode: how the jaw relation correction moves the parts.
namespace DentalProcessors
{
    public enum CorrectJawRelationMode
    {
        Free,
        KeepToothPlacementFixed,
    }
}
