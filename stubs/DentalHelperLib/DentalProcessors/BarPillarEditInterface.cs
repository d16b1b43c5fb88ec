// Stand-in for the CAD host's DentalProcessors.BarPillarEditInterface: the editable pillar (taper) under a bar; its shape
// is the host's geometry kernel.
using DentalData;

namespace DentalProcessors
{
    public class BarPillarEditInterface : ToothPart
    {
        public void ResetShapeToStandard() { }

        public void WriteAbutmentTopConstructionParamsFromToothToAbutmentObject(bool updateVisuals, params ConstructionParam[] parameters) { }
    }
}
