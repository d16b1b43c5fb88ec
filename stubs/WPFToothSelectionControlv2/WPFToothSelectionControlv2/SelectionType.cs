// Stand-in for the CAD host's WPFToothSelectionControlv2.SelectionType, how the chart lets teeth be picked.
namespace WPFToothSelectionControlv2
{
    public enum SelectionType
    {
        ReadOnly
    }
}
