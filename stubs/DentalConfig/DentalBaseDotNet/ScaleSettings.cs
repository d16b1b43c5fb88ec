// Stand-in for the host's viewer scale/grid settings.
namespace DentalBaseDotNet
{
    public class ScaleSettings
    {
    }
}
