// Stand-in for the CAD host's DentalBaseDotNet.RetValDotNetException, a geometry kernel failure with its return value.
namespace DentalBaseDotNet;

public class RetValDotNetException : Exception
{
    public RetValDotNetException(RetVal retVal) : base(retVal.ToString())
    {
        RetVal = retVal;
    }

    public RetVal RetVal { get; }
}
