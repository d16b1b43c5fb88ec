// Stand-in for the CAD host's DentalServices.Data.ErrorMessageParser, the parser of the cloud backend's error messages.
namespace DentalServices.Data;

public class ErrorMessageParser : IErrorMessageParser
{
}
