// Stand-in for the CAD host's DentalConfig.IIconProvider (the source of launcher button images).
namespace DentalConfig
{
    public interface IIconProvider
    {
    }
}
