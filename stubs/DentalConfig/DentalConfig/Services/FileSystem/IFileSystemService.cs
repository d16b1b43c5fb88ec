// Stand-in for the CAD host's DentalConfig.Services.FileSystem.IFileSystemService.
namespace DentalConfig.Services.FileSystem;

public interface IFileSystemService
{
}
