// Stand-in for the CAD host's DentalConfig.IErrorReportingService.
namespace DentalConfig;

public interface IErrorReportingService
{
}
