// Stand-in for the CAD host's DentalHelperLib.Registration3DToolIsCompatibleWithTheseOtherProcessorsAttribute: the processors a registration tool may stay open with.
namespace DentalHelperLib;

[AttributeUsage(AttributeTargets.Class)]
public class Registration3DToolIsCompatibleWithTheseOtherProcessorsAttribute : Attribute
{
    public Registration3DToolIsCompatibleWithTheseOtherProcessorsAttribute(params Type[] processorTypes) => ProcessorTypes = processorTypes;

    public Type[] ProcessorTypes { get; }
}
