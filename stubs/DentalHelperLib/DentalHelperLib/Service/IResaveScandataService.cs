// Stand-in for the CAD host's DentalHelperLib.Service.IResaveScandataService.
namespace DentalHelperLib.Service;

public interface IResaveScandataService
{
}
