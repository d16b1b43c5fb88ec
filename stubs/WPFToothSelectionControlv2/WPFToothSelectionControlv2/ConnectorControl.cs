// Stand-in for the CAD host's WPFToothSelectionControlv2.ConnectorControl, the connector between two teeth of the chart.
namespace WPFToothSelectionControlv2
{
    public class ConnectorControl
    {
        // The state name handed to ToothSelectionControl.SetConnectorColorLockedState.
        public const string COLOR_LOCK_STATE = nameof(COLOR_LOCK_STATE);
    }
}
