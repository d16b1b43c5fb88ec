// Stand-in for the CAD host's data model of a case as the processors see it: the jaw configuration with its teeth.
using DentalData;

namespace DentalProcessors
{
    public class DentalDataModel
    {
        public JawConfigurationData JawConfiguration { get; set; } = new();

        public class JawConfigurationData
        {
            public List<Tooth> ToothList { get; set; } = new();
        }
    }
}
