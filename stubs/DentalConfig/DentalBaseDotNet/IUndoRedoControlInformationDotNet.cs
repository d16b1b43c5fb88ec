// Stand-in for the CAD host's DentalBaseDotNet.IUndoRedoControlInformationDotNet.
namespace DentalBaseDotNet;

public interface IUndoRedoControlInformationDotNet
{
    void AddPart(ViewerObject part);
    void RemovePart(ViewerObject part);
}
