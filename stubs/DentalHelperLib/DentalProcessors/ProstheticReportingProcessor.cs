// Stand-in for the CAD host's DentalProcessors.ProstheticReportingProcessor: gathers the report content of a denture design.
using DentalHelperLib;

namespace DentalProcessors
{
    public class ProstheticReportingProcessor : IProcessor
    {
        // One call per screenshot of a tooth set; the stand-in has no renderer, so there are none.
        public List<Func<System.Drawing.Image>> PrepareContentCalls(bool withImages)
        {
            return new List<Func<System.Drawing.Image>>();
        }

        // The watch dog the report runs under (held).
        public DentalBaseDotNet.AsyncOperationWatchDog WatchDog { get; set; }
    }
}
