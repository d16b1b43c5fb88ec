// Stand-in for the CAD host's DentalData.DentalProjectImporter: imports dental projects; the mesh meta data of a part carries over to a part made from it.
namespace DentalData
{
    public static class DentalProjectImporter
    {
        // The integer mesh data of the old part is copied to the new one.
        public static void SetMeshDataFromMeshToNewMeshThatIsRelevantForDentalProjectAndCoordinateSystemsAssociations(ToothPart from, ToothPart to)
        {
        }
    }
}
