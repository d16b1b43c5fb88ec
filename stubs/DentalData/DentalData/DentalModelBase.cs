// Stand-in for the CAD host's DentalData.DentalModelBase: the dental model of a tooth, with its preparation margin and the parts of the jaw it describes.
using DentalBaseDotNet;

namespace DentalData
{
    public class DentalModelBase
    {
        public enum JawPart
        {
            Occlusal,
        }

        public MeshCurveObjectDotNet PreparationMargin { get; set; } = new();
    }
}
