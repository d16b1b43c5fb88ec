// Stand-in for the CAD host's DentalConfig.ISelfTest, the marker of a control the host's self test can run.
namespace DentalConfig
{
    public interface ISelfTest
    {
    }
}
