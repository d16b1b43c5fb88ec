// Stand-in for the CAD host's DentalData.BarProfile: a bar (or attachment) profile from the profile library.
namespace DentalData
{
    public class BarProfile
    {
        public string Name { get; set; }
    }
}
