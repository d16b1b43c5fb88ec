// Stand-in for the CAD host's DentalData.BarProfileConfigurable: a bar profile whose parameters the configurator changes.
namespace DentalData
{
    public class BarProfileConfigurable : BarProfile
    {
        // One changeable parameter of the profile.
        public class BarProfileParameter
        {
        }
    }
}
