// Stand-in for the CAD host's DentalData.Scene: the loaded jaws.
namespace DentalData
{
    public class Scene
    {
        public List<Jaw> Jaws { get; } = new List<Jaw>();
    }
}
