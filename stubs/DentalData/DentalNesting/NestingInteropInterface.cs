// Stand-in for the CAD host's DentalNesting.NestingInteropInterface: a machine's CAM interface and its simulation file precisions.
using System.Collections.Generic;

namespace DentalNesting
{
    public class NestingInteropInterface
    {
        public List<double> SimulationFileGeneratorPrecisions { get; set; }

        public double SimulationFileGeneratorPrecision { get; set; }
    }
}
