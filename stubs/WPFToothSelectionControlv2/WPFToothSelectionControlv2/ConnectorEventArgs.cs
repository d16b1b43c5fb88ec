// Stand-in for the CAD host's WPFToothSelectionControlv2.ConnectorEventArgs: a click on the connector between two teeth.
namespace WPFToothSelectionControlv2
{
    public class ConnectorEventArgs
    {
        public string DistalToothId { get; set; }

        public string MesialToothId { get; set; }

        // Whether the connector is selected after the click.
        public bool NewState { get; set; }
    }

    public delegate void ConnectorClickedEventHandler(ConnectorEventArgs e);
}
