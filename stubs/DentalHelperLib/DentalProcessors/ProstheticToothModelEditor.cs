// Stand-in for the CAD host's tooth model editor processor (DentalProcessors.ProstheticToothModelEditor).
namespace DentalProcessors
{
    public class ProstheticToothModelEditor
    {
        public static bool UseNestingIntegration { get; set; }
    }
}
