// Stand-in for the CAD host's DentalConfig.Ioc.ProcessorIsCompatibleWithTheseOtherProcessorsAttribute.
namespace DentalConfig.Ioc;

[AttributeUsage(AttributeTargets.Class)]
public class ProcessorIsCompatibleWithTheseOtherProcessorsAttribute : Attribute
{
    public ProcessorIsCompatibleWithTheseOtherProcessorsAttribute(params string[] processorTypeNames) => ProcessorTypeNames = processorTypeNames;

    public string[] ProcessorTypeNames { get; }
}
