// Stand-in for the CAD host's DentalProcessors.ConnectorEditInterface: the edit handles and thickness text of a connector
// (nothing is drawn here).
using DentalData;

namespace DentalProcessors
{
    public class ConnectorEditInterface : ToothPart
    {
        [Flags]
        public enum Modes
        {
            None = 0,
            Width = 1,
            Height = 2,
            ShowTextOnDirectSelection = 4,
            All = Width | Height | ShowTextOnDirectSelection,
        }

        public ConnectorEditInterface(ConnectorPart connector) : base(ToothPartType.EditVisualization)
        {
            MyConnectorPart = connector;
            if (connector != null)
                connector.EditInterface = this;
        }

        public ConnectorPart MyConnectorPart { get; }
        public Modes ModeFlags { get; set; }
        public bool DrawTextInForeground { get; set; }
        public bool? VisualizeSizeByFont { get; set; }
        public bool OnlyShowThicknessTextOnMouseOver { get; set; }
        public System.Drawing.Color DefaultTextColor { get; set; } = System.Drawing.Color.Black;
        public System.Drawing.Color TextColor { get; set; } = System.Drawing.Color.Black;

        // Follows the connector's new shape; the handles are the host's rendering.
        public void UpdateToConnector(bool resetHandles, bool redraw)
        {
        }
    }
}
