// Stand-in for the CAD host's DentalData.ILoadToothModelService.
namespace DentalData;

public interface ILoadToothModelService
{
}
