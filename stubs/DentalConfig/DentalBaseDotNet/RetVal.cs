// Stand-in for the CAD host's DentalBaseDotNet.RetVal: result codes of the geometry kernel's operations.
namespace DentalBaseDotNet
{
    public enum RetVal
    {
        OK,
        Partly,
        OperationCancelled,
        InvalidInputData
    }
}
