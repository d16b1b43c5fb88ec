// Stand-in for the CAD host's DentalBaseDotNet.RetVal: the result code of a geometry operation.
namespace DentalBaseDotNet
{
    public enum RetVal
    {
        ok,
        kInvalidArguments,
        kFailed
    }
}
