// Stand-in for the CAD host's DentalConfig.Services.FileSystem.IFileInfo.
namespace DentalConfig.Services.FileSystem;

public interface IFileInfo
{
    string FullName { get; }
    string FileName { get; }
    string FileExtension { get; }
    string FileNameWithoutExtension => System.IO.Path.GetFileNameWithoutExtension(FullName);
}
