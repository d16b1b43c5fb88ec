// Stand-in for the CAD host's DentalHelperLib.ProstheticReportingHelper: writes the denture report (a PDF renderer, absent here).
using DentalData;

namespace DentalHelperLib
{
    public static class ProstheticReportingHelper
    {
        public static Task CreateReport(Jaw jaw, List<System.Drawing.Image> images, bool multiplePages, AsyncAwaitHelper helper)
        {
            return Task.CompletedTask;
        }
    }
}
