// Stand-in for the CAD host's jaw kinds (SylaNex.DentalObjects.DentalCAD.Model.JawType).
namespace SylaNex.DentalObjects.DentalCAD.Model
{
    public enum JawType
    {
        Upper,
        Lower,
    }
}
