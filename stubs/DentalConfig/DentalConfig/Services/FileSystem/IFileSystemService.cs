// Stand-in for the CAD host's DentalConfig.Services.FileSystem.IFileSystemService.
namespace DentalConfig.Services.FileSystem;

public interface IFileSystemService
{
    bool Exists(string path);
    bool Exists(IFileInfo file) => Exists(file.FullName);
    string JoinPaths(params string[] parts);
    IFileInfo ToFile(string path);
    IDirectoryInfo ToDirectory(string path);
    IEnumerable<IFileInfo> GetFiles(IDirectoryInfo directory, string searchPattern, bool recursive);
    int GetFileNameMaxLength();
}
