// Stand-in for the CAD host's DentalBaseDotNet.BooleanOperationType (host mesh kernel).
namespace DentalBaseDotNet;

public enum BooleanOperationType
{
    Join,
}
