// Stand-in for the CAD host's DentalConfig.Bootstrap.IBootstrapModule.
namespace DentalConfig.Bootstrap;

public interface IBootstrapModule
{
}
