// Stand-in for the CAD host's tooth selection control (WPFToothSelectionControlv2.ToothSelectionControl).
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFToothSelectionControlv2
{
    public class ToothSelectionControl : UserControl
    {
        private readonly Dictionary<string, ToothControl> _teeth = new Dictionary<string, ToothControl>();

        public static Dongle GetDongle() => new Dongle();

        public event ToothClickedEventHandler ToothClicked;

        public SelectionType SelectionMode { get; set; }

        public DentalConfig.DentalNotation DentalNotation { get; set; }

        public Dictionary<string, Color> Legends { get; } = new Dictionary<string, Color>();

        public bool AllConnectorsHidden { get; private set; }

        public void HideAllConnectors(bool hide)
        {
            AllConnectorsHidden = hide;
        }

        // The chart entry of a tooth number, made on first use.
        public ToothControl this[string toothNumber]
        {
            get
            {
                if (!_teeth.TryGetValue(toothNumber, out var tooth))
                    _teeth[toothNumber] = tooth = new ToothControl { ToothId = toothNumber };
                return tooth;
            }
        }

        public void UnselectAll()
        {
            foreach (var tooth in _teeth.Values)
                tooth.IsSelected = false;
        }

        // Every tooth shows no legend colour again.
        public void InitializeToothBackgroundColors()
        {
            foreach (var tooth in _teeth.Values)
                tooth.ColorKey = string.Empty;
        }

        // The legend entry that marks teeth with an unplausible result.
        public string UnplausibleColorKey { get; private set; }

        public void SetUnplaublibleColors(string colorKey) => UnplausibleColorKey = colorKey;

        public void AddLegend(string text, Color color)
        {
            Legends[text] = color;
        }

        public void AddLegendBunch(Dictionary<string, Color> legends)
        {
            foreach (var legend in legends)
                AddLegend(legend.Key, legend.Value);
        }

        // The colour of teeth whose colour key has no legend.
        public Color ColorForUnknownKey { get; set; }

        public bool ShowUnusedLegends { get; set; } = true;

        public JawDisplayMode DisplayMode { get; set; }

        public bool UpdateLegendOnColorChange { get; set; } = true;

        // The legend is drawn by the host's chart; the entries are kept in Legends.
        public void UpdateLegend()
        {
        }

        public string ConnectorColorLockedState { get; private set; }

        public void SetConnectorColorLockedState(string state)
        {
            ConnectorColorLockedState = state;
        }

        // FDI ids: the mesial neighbour of a central incisor is the central incisor across the midline.
        public string GetMesialToothIdForTooth(string toothId)
        {
            int quadrant = int.Parse(toothId) / 10, position = int.Parse(toothId) % 10;
            if (position > 1)
                return (quadrant * 10 + position - 1).ToString();
            return ((quadrant % 2 == 1 ? quadrant + 1 : quadrant - 1) * 10 + 1).ToString();
        }

        // FDI ids: a third molar has no distal neighbour (empty id).
        public string GetDistalToothIdForTooth(string toothId)
        {
            int quadrant = int.Parse(toothId) / 10, position = int.Parse(toothId) % 10;
            return position < 8 ? (quadrant * 10 + position + 1).ToString() : string.Empty;
        }

        public void RemoveLegend(string text)
        {
            Legends.Remove(text);
        }

        public event ConnectorClickedEventHandler ConnectorClicked;

        public bool ConnectorsEnabled { get; set; }

        // Takes every connector off the chart.
        public void HideAllConnectors()
        {
            foreach (var tooth in _teeth.Values)
            {
                tooth.ConnectorEnabled = false;
                tooth.ConnectorSelected = false;
            }
        }

        public void Dispose()
        {
            _teeth.Clear();
        }
    }
}
