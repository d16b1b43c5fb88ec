// Stand-in for the CAD host's request-to-close delegate of tool window content (DentalConfig.RequestClosingEvent).
namespace DentalConfig
{
    public delegate void RequestClosingEvent(object sender);
}
