// Stand-in for the CAD host's DentalData.ProcessorNames: names of the processors that rules are kept for.
namespace DentalData
{
    public enum ProcessorNames
    {
        MergeParts,
    }
}
