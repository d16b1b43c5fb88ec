// Stand-in for the CAD host's DentalConfig.Services.FileSystem.FileSystemService, on the local file system.
using System.IO;

namespace DentalConfig.Services.FileSystem;

public class FileSystemService : IFileSystemService
{
    private record FileEntry(string FullName) : IFileInfo
    {
        public string FileName => Path.GetFileName(FullName);
        public string FileExtension => Path.GetExtension(FullName);
    }

    private record DirectoryEntry(string FullName) : IDirectoryInfo
    {
        public string DirectoryName => Path.GetFileName(Path.TrimEndingDirectorySeparator(FullName));
    }

    public bool Exists(string path) => File.Exists(path) || Directory.Exists(path);

    // The usual limit of one file name on common file systems.
    public int GetFileNameMaxLength() => 255;
    /// <summary>Joins the parts; backslashes in a part count as separators, as on the host.</summary>
    public string JoinPaths(params string[] parts) => Path.Combine(parts.Select(p => p.Replace('\\', Path.DirectorySeparatorChar)).ToArray());
    public IFileInfo ToFile(string path) => new FileEntry(path);
    public IDirectoryInfo ToDirectory(string path) => new DirectoryEntry(path);
    public IEnumerable<IFileInfo> GetFiles(IDirectoryInfo directory, string searchPattern, bool recursive)
        => Directory.GetFiles(directory.FullName, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).Select(f => new FileEntry(f));
}
