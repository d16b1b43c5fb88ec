// Stand-in for the CAD host's DentalHelperLib.GenerateLineAroundToothFailedException: no line could be built around a tooth.
using DentalData;

namespace DentalHelperLib;

public class GenerateLineAroundToothFailedException : Exception
{
    public GenerateLineAroundToothFailedException(Tooth tooth, string toothPartDisplayName, string message = null, Exception inner = null) : base(message, inner)
    {
        Tooth = tooth;
        ToothPartDisplayName = toothPartDisplayName;
    }

    // The tooth and the part the line was to go around.
    public Tooth Tooth { get; }

    public string ToothPartDisplayName { get; }
}
