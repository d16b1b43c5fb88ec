// Stand-in for the CAD host's DentalGUIHelper.ToolTipImageType: the small icons of info balloons.
namespace DentalGUIHelper;

public enum ToolTipImageType
{
    Information_16x16,
}
