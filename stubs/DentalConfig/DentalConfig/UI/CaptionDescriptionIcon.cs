// Stand-in for the CAD host's DentalConfig.UI.CaptionDescriptionIcon, one option of a message box with choices.
namespace DentalConfig.UI;

public class CaptionDescriptionIcon
{
    public string CaptionKeyword { get; set; }
    public string DescriptionKeyword { get; set; }
    public string IconKeyword { get; set; }
}
