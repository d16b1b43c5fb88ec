// Stand-in for the CAD host's DentalData.OrthoData: the ortho data a jaw keeps (the chosen setup step, the FIPOS
// results and the Rx forms sent with them). It sits with DentalHelperLib, as its FIPOS result carries service types.
using System.Runtime.CompilerServices;
using DentalData.SolverenOrtho;
using DentalServices;

namespace DentalData
{
    public class OrthoData
    {
        public Guid IntermediateStepGuid { get; set; }

        public List<FiposRxData> FiposRxDataList { get; } = new();

        public FiposResult FiposResult { get; set; }
    }

    public static class JawOrthoDataExtensions
    {
        private static readonly ConditionalWeakTable<IJaw, OrthoData> Data = new();

        extension(IJaw jaw)
        {
            // The jaw's ortho data (Jaw.OrthoData in the host).
            public OrthoData OrthoData => Data.GetValue(jaw, _ => new OrthoData());
        }
    }
}
