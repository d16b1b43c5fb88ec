// Stand-in for the CAD host's DentalBaseDotNet.UndoRedoControlInformation.
namespace DentalBaseDotNet;

public class UndoRedoControlInformation
{
}
