// Stand-in for the CAD host's DentalConfig.Services.FileSystem.IDirectoryInfo.
namespace DentalConfig.Services.FileSystem;

public interface IDirectoryInfo
{
    string FullName { get; }
    string DirectoryName { get; }
}
