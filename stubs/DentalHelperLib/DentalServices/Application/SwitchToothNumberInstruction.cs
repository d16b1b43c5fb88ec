// Stand-in for the CAD host's instruction to renumber or delete one segmented tooth (DentalServices.Application.SwitchToothNumberInstruction).
namespace DentalServices.Application
{
    public class SwitchToothNumberInstruction
    {
        public int SourceToothNumberFdi { get; set; }

        public int DestinationToothNumberFdi { get; set; }

        public bool IsMarkedForDeletion { get; set; }
    }
}
