// Stand-in for the CAD host's DentalGUIHelper.ToolTipImage: the large icons of message boxes.
namespace DentalGUIHelper;

public enum ToolTipImage
{
    Information_32x32,
}
