// Stand-in for the CAD host's DentalProcessors.TotalProsthesisToothPocketHandling: the data keys of the tooth pocket adaptation.
namespace DentalProcessors
{
    public static class TotalProsthesisToothPocketHandling
    {
        public const string AdaptToToothPocket_AddtionalSampleExclusionPlanesKey = nameof(AdaptToToothPocket_AddtionalSampleExclusionPlanesKey);
    }
}
