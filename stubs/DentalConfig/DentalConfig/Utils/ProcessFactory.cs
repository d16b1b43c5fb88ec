// Stand-in for the CAD host's process starter (DentalConfig.Utils.ProcessFactory): opens a file or URL through the shell.
using System.Diagnostics;

namespace DentalConfig.Utils
{
    public static class ProcessFactory
    {
        public static Process Start(string fileNameOrUrl)
        {
            return Process.Start(new ProcessStartInfo(fileNameOrUrl) { UseShellExecute = true });
        }
    }
}
