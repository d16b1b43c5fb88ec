// Stand-in for CoreWCF's per-service options (CoreWCF.Configuration.ServiceOptions).
namespace CoreWCF.Configuration
{
    public class ServiceOptions
    {
        public ServiceDebugBehavior DebugBehavior { get; } = new();

        public ICollection<Uri> BaseAddresses { get; } = new List<Uri>();
    }

    public class ServiceDebugBehavior
    {
        public bool IncludeExceptionDetailInFaults { get; set; }
    }
}
