// Stand-in for the CAD host's DentalProcessors.TotalProsthesisToothPocketsProcessor: the tooth pockets of a total prosthesis' base.
namespace DentalProcessors
{
    public static class TotalProsthesisToothPocketsProcessor
    {
        public enum AdaptToProstheticBaseBridgeConnectorsCompletePocketHandling
        {
            RemoveOnlyAllowedTouchingParts,
        }
    }
}
