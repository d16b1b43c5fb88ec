// Stand-in for the CAD host's kinds of scanned or designed parts (SylaNex.DentalObjects.DentalCAD.Model.ToothPartType).
namespace SylaNex.DentalObjects.DentalCAD.Model
{
    public enum ToothPartType
    {
        Unknown,
        JawScan,
        PreparationScan,
        InsertPreparation,
        InsertObject,
    }
}
