// Stand-in for CoreWCF's service builder (CoreWCF.Configuration.IServiceBuilder).
namespace CoreWCF.Configuration
{
    public interface IServiceBuilder
    {
        IServiceBuilder AddService<TService>(Action<ServiceOptions> configure) where TService : class;

        IServiceBuilder AddServiceEndpoint<TService, TContract>(Channels.Binding binding, Uri address) where TService : class;

        IServiceBuilder ConfigureServiceHostBase<TService>(Action<ServiceHostBase> configure) where TService : class;
    }
}
