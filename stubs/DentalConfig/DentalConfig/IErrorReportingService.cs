// Stand-in for the CAD host's DentalConfig.IErrorReportingService.
namespace DentalConfig;

public interface IErrorReportingService
{
    void HandleException(Exception exception, bool silent = false);
    void AddSessionEvent(string text);
    string GetMetaData(string key);
}
