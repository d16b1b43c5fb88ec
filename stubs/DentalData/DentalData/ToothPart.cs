// Stand-in for the CAD host's DentalData.ToothPart (one part of a tooth, e.g. its crown or its preparation).
using DentalBaseDotNet;

namespace DentalData
{
    public class ToothPart : ViewerObject
    {
        public ToothPartType PartType { get; set; }

        public Tooth Tooth { get; set; }
    }
}
