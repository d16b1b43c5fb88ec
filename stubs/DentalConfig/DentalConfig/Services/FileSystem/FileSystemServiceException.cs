// Stand-in for the CAD host's DentalConfig.Services.FileSystem.FileSystemServiceException, thrown when a path cannot be handled.
namespace DentalConfig.Services.FileSystem;

public class FileSystemServiceException : Exception
{
}
