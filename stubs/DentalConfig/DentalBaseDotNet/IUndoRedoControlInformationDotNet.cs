// Stand-in for the CAD host's DentalBaseDotNet.IUndoRedoControlInformationDotNet.
namespace DentalBaseDotNet;

public interface IUndoRedoControlInformationDotNet
{
}
