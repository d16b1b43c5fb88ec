// Stand-in for the CAD host's DentalServices.Data.IErrorMessageParser: reads the error messages of the cloud backend.
namespace DentalServices.Data;

public interface IErrorMessageParser
{
}
