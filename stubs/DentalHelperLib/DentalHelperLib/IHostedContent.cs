// Stand-in for the CAD host's IHostedContent contract: a host that exposes the element it shows.
namespace DentalHelperLib
{
    public interface IHostedContent
    {
        System.Windows.UIElement HostedContent { get; }
    }
}
