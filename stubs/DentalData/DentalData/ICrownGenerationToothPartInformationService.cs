// Stand-in for the CAD host's DentalData.ICrownGenerationToothPartInformationService (which parts came from crown generation).
namespace DentalData;

public interface ICrownGenerationToothPartInformationService
{
}
