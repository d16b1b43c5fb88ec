// Stand-in for the CAD host's DentalData.ImplantPlanning.ConnectedSegmentColorObject: the colour values of a distance colouring.
namespace DentalData.ImplantPlanning
{
    public class ConnectedSegmentColorObject
    {
        public float[] ColorValues { get; set; } = new float[0];
    }
}
