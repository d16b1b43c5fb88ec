// Stand-in for CoreWCF's service builder: keeps the services, endpoints and host configurations; Open builds the hosts and runs their configurations.
namespace CoreWCF.Configuration
{
    public class ServiceBuilder : IServiceBuilder
    {
        private readonly Dictionary<Type, ServiceOptions> _services = new();
        private readonly List<(Type Service, Action<ServiceHostBase> Configure)> _hostConfigurations = new();

        public List<(Type Service, Type Contract, Channels.Binding Binding, Uri Address)> Endpoints { get; } = new();

        public List<ServiceHostBase> Hosts { get; } = new();

        public IReadOnlyDictionary<Type, ServiceOptions> Services => _services;

        public IServiceBuilder AddService<TService>(Action<ServiceOptions> configure) where TService : class
        {
            var options = new ServiceOptions();
            configure?.Invoke(options);
            _services[typeof(TService)] = options;
            return this;
        }

        public IServiceBuilder AddServiceEndpoint<TService, TContract>(Channels.Binding binding, Uri address) where TService : class
        {
            Endpoints.Add((typeof(TService), typeof(TContract), binding, address));
            return this;
        }

        public IServiceBuilder ConfigureServiceHostBase<TService>(Action<ServiceHostBase> configure) where TService : class
        {
            _hostConfigurations.Add((typeof(TService), configure));
            return this;
        }

        /// <summary>A host's base addresses are the service's own and those of its endpoints.</summary>
        public void Open()
        {
            // Open here only builds hosts that hold base addresses and runs their configurations,
            // so no requests are ever received, unlike CoreWCF, where an opened service handles
            // calls on its endpoints.
            foreach (var (service, options) in _services)
            {
                var host = new ServiceHostBase(service, options.BaseAddresses.Concat(Endpoints.Where(e => e.Service == service).Select(e => e.Address)));
                Hosts.Add(host);
                foreach (var configuration in _hostConfigurations.Where(c => c.Service == service))
                {
                    configuration.Configure(host);
                }
            }
        }
    }
}
