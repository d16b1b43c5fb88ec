// Stand-in for the CAD host's DentalNesting.Support: one sprue of a nesting with its disconnect parameters.
namespace DentalNesting
{
    public class Support : DentalBaseDotNet.ViewerObject
    {
        public bool DisconnectParamsWhereDefinedByUser { get; set; }

        public DisconnectAfterMillingType DisconnectAfterMillingType { get; set; }

        public double DisconnectAfterMillingPercentage { get; set; } = double.NaN;
    }
}
