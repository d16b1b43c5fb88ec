// Stand-in for the CAD host's DentalData.ILoadToothModelService.
using DentalBaseDotNet;

namespace DentalData;

public interface ILoadToothModelService
{
    ToothBow LoadToothBow(string fileName);
    string GetDefaultModelFilename(Tooth tooth, int toothNumber, string toothLibrary);
    ToothPart LoadLibraryModelFromFile(ToothPartType type, Scene scene, string fileName, int toothNumber);
    void PlaceBowModel(ToothPart model, Tooth tooth, ToothBow toothBow, bool keepSize);
    bool NeedToLoadLibraryTeeth(IEnumerable<Tooth> teeth);
    bool IsPontic(Tooth tooth);
}
