// Stand-in for the CAD host's DentalHelperLib.Registration3DToolIsCompatibleWithTheseOtherProcessorsAttribute: the processors a registration tool may stay open with.
namespace DentalHelperLib;

// Read by the host's processor compatibility check like the processors' own attribute (by the type names).
[AttributeUsage(AttributeTargets.Class)]
public class Registration3DToolIsCompatibleWithTheseOtherProcessorsAttribute : DentalConfig.Ioc.ProcessorIsCompatibleWithTheseOtherProcessors
{
    public Registration3DToolIsCompatibleWithTheseOtherProcessorsAttribute(params Type[] processorTypes)
        : base(processorTypes.Select(t => t.FullName).ToArray()) => ProcessorTypes = processorTypes;

    public Type[] ProcessorTypes { get; }
}
