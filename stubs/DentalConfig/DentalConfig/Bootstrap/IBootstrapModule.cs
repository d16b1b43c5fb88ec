// Stand-in for the CAD host's DentalConfig.Bootstrap.IBootstrapModule: a part's registrations into the host container.
using Microsoft.Extensions.DependencyInjection;

namespace DentalConfig.Bootstrap;

public interface IBootstrapModule
{
    void Bootstrap(IServiceCollection serviceRegistry);
}
