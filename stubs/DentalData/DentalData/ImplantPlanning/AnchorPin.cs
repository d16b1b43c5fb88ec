// Stand-in for the CAD host's DentalData.ImplantPlanning.AnchorPin (a planned anchor pin of the scene).
using DentalBaseDotNet;

namespace DentalData.ImplantPlanning
{
    public class AnchorPin : ViewerObject
    {
        // The pin's number as shown to the user.
        public string PinIndex { get; set; }
    }
}
