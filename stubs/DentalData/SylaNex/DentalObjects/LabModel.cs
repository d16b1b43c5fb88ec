// Stand-in for the CAD host's lab model constants (SylaNex.DentalObjects.LabModel).
namespace SylaNex.DentalObjects
{
    public static class LabModel
    {
        public const string DateTimeFormat = "{0:yyyy-MM-dd HH:mm}";
    }
}
