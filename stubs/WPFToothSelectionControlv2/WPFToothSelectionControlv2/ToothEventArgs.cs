// Stand-in for the CAD host's WPFToothSelectionControlv2.ToothEventArgs, the tooth a chart event is about.
namespace WPFToothSelectionControlv2
{
    public class ToothEventArgs : EventArgs
    {
        public int ToothNumber { get; set; }
    }
}
