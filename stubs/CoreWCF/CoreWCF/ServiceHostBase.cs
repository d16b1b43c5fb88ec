// Stand-in for CoreWCF's service host (CoreWCF.ServiceHostBase): the base addresses of one service.
namespace CoreWCF
{
    public class ServiceHostBase
    {
        public ServiceHostBase(Type serviceType, IEnumerable<Uri> baseAddresses)
        {
            ServiceType = serviceType;
            BaseAddresses = baseAddresses.ToList().AsReadOnly();
        }

        public Type ServiceType { get; }

        public IReadOnlyList<Uri> BaseAddresses { get; }
    }
}
