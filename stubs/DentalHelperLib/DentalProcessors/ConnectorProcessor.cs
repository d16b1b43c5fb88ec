// Stand-in for the CAD host's DentalProcessors.ConnectorProcessor: shapes the bridge connectors; the connector geometry is
// the host's kernel.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ConnectorProcessor : IProcessor
    {
        public class BridgeWithLength
        {
        }

        public class BridgeSampleError
        {
        }
    }
}
