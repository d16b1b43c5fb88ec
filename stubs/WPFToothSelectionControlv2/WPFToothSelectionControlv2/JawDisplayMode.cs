// Stand-in for the CAD host's WPFToothSelectionControlv2.JawDisplayMode, which jaws the tooth chart shows.
namespace WPFToothSelectionControlv2
{
    public enum JawDisplayMode
    {
        Both,
        UpperOnly,
        LowerOnly,
        Upper = UpperOnly,
        Lower = LowerOnly
    }
}
