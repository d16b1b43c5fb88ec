// Stand-in for the CAD host's DentalData.IModelBuilderNativeService.
namespace DentalData;

public interface IModelBuilderNativeService
{
}
