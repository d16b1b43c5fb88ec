// Stand-in for the CAD host's DentalConfig.Ioc.ProcessorIsCompatibleWithTheseOtherProcessors attribute: the processors a processor may run beside.
using DentalData;

namespace DentalConfig.Ioc;

[AttributeUsage(AttributeTargets.Class)]
public class ProcessorIsCompatibleWithTheseOtherProcessors : Attribute
{
    public ProcessorIsCompatibleWithTheseOtherProcessors(params string[] processorTypeNames) => ProcessorTypeNames = processorTypeNames;

    public string[] ProcessorTypeNames { get; }

    public static bool IsDefinedForProcessor(Type processorType) =>
        processorType != null && IsDefined(processorType, typeof(ProcessorIsCompatibleWithTheseOtherProcessors), true);

    // True when the running processor names the processors it may run beside and the new one is not among them;
    // null when the running processor names none.
    public static bool? CheckProcessorMustNotRunParallelToThisProcessor(Type newProcessorType, List<Tooth> newProcessorTeeth,
        Type runningProcessorType, List<Tooth> runningProcessorTeeth, bool checkBothDirections)
    {
        if (!IsDefinedForProcessor(runningProcessorType))
            return null;
        var compatible = (ProcessorIsCompatibleWithTheseOtherProcessors)GetCustomAttribute(runningProcessorType, typeof(ProcessorIsCompatibleWithTheseOtherProcessors), true);
        return !compatible.ProcessorTypeNames.Contains(newProcessorType.FullName);
    }
}
