// Stand-in for the CAD host's file helpers (DentalConfig.Utils.FileUtils.FileUtil).
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
namespace DentalConfig.Utils.FileUtils
{
    public static class FileUtil
    {
        public static bool IsValidFileExtension(string extension) =>
            extension is { Length: > 1 } && extension[0] == '.' && !string.IsNullOrWhiteSpace(extension[1..]) &&
            extension.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;

        public static string JoinPaths(string path1, string path2) => Path.Combine(path1, path2);

        // Opens the path in the system file browser.
        public static void OpenInExplorer(string path) =>
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });

        // The folder is opened; the items are not selected in it.
        public static void OpenFolderInExplorerAndSelectItems(string folder, List<string> items) => OpenInExplorer(folder);
    }
}
