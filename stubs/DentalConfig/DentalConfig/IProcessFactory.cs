// Stand-in for the CAD host's DentalConfig.IProcessFactory, which starts other programs (e.g. the browser for a link).
namespace DentalConfig;

public interface IProcessFactory
{
    void Start(string fileNameOrUri);
}
