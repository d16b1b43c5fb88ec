// Stand-in for the CAD host's DentalConfig.ButtonConstants: which buttons a notification or message offers.
namespace DentalConfig
{
    public enum ButtonConstants
    {
        Ok,
        YesCancel,
    }
}
