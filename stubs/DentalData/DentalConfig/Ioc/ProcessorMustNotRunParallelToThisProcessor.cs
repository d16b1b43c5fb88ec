// Stand-in for the CAD host's DentalConfig.Ioc.ProcessorMustNotRunParallelToThisProcessor attribute: marks a processor that runs alone.
namespace DentalConfig.Ioc;

[AttributeUsage(AttributeTargets.Class)]
public class ProcessorMustNotRunParallelToThisProcessor : Attribute
{
    public static bool IsDefinedForProcessor(Type processorType) =>
        processorType != null && IsDefined(processorType, typeof(ProcessorMustNotRunParallelToThisProcessor), true);
}
