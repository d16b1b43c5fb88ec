// Stand-in for the CAD host's DentalData.Services.IEstimatedForwardAxisMetaDataService.
namespace DentalData.Services;

public interface IEstimatedForwardAxisMetaDataService
{
    EstimatedForwardAxisMetaData Load(ToothPart toothPart);
}
