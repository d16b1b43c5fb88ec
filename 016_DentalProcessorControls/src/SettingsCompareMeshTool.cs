using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    /// <summary>
    /// Enthält alle Einstellungen für das Werkzeug Meshvergleich. Die Klasse wird auch serialisiert (INotifyPropertyChanged) für die grafische Oberfläche.
    /// </summary>
    [Serializable]
    public class SettingsCompareMeshTool : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts empty rather than null. The setter stores whatever it is given, null included,
        /// without checks.
        /// </summary>
        private string _pathOfProtocol = string.Empty;
        /// <summary>
        /// Visualising the copy and using false colours are both on by default.
        /// </summary>
        private bool _visualizeViewerObjectCopy = true;
        private bool _visualizeFalseColors = true;

        /// <summary>
        /// These four visualisation and display options start off, as does the maximum moving
        /// average.
        /// </summary>
        private bool _visualizeRotation;
        private bool _visualizeTranslation;
        private bool _visualizeScaling;
        private bool _showDistanceSlider;
        private bool _useMaximumMovingAverage;
        /// <summary>
        /// Normal-distributed weights, the vertex neighbourhood and the median distance are enabled
        /// by default.
        /// </summary>
        private bool _useNormalDistributedWeights = true;
        private bool _useVertexNeighbourhood = true;
        private bool _calculateMedianDistance = true;

        /// <summary>
        /// Only the wrapping properties raise this event. ThresholdForInvestigation,
        /// RadiusNeighbourhood and TypeofDistanceCalculation are auto-properties and never raise
        /// it, so bound views do not see changes made to them in code.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Übermittelt die Änderung einer Property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            // With no subscribers the null-conditional call does nothing, so settings can be
            // changed before any view binds.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Der Pfad, wo nach der Analyse eine Datei mit der Analyse plus einige visuelle Darstellung (sofern die Option <see cref="VisualizeViewerObjectCopy"/> aktiviert ist) gespeichert wird.
        /// </summary>
        public string PathOfProtocol
        {
            get { return _pathOfProtocol; }
            set
            {
                _pathOfProtocol = value;
                // The name is passed explicitly through nameof, so the CallerMemberName default is
                // not used. Every setter raises the event even when the value is unchanged.
                OnPropertyChanged(nameof(PathOfProtocol));
            }
        }

        /// <summary>
        /// Soll die Darstellung der Fehler (x,y,z) sichtbar gemacht werden? D.h. from  viewerObject wird eine Kopie erstellt mit den angepassten vertices.
        /// </summary>
        public bool VisualizeViewerObjectCopy
        {
            get { return _visualizeViewerObjectCopy; }
            set
            {
                _visualizeViewerObjectCopy = value;
                OnPropertyChanged(nameof(VisualizeViewerObjectCopy));
            }
        }

        /// <summary>
        /// Mit Falschfarben (rot=Fehler, grün=kein Fehler) die Abweichungen visualisieren oder
        /// die Tauglichkeit der Methode testen indem der erste Mesh mit seiner versehrten (einer Translation, Rotation, Skalierung unterworfene) Kopie verglichen wird.
        /// </summary>
        public bool VisualizeFalseColors
        {
            get { return _visualizeFalseColors; }
            set
            {
                _visualizeFalseColors = value;
                OnPropertyChanged(nameof(VisualizeFalseColors));
            }
        }

        /// <summary>
        /// Sollen die Rotationsfehler sichtbar gemacht werden? Die Option ist nur aktivierbar, wenn eine UI vorhanden ist und falsecolors aktiv ist.
        /// </summary>
        public bool VisualizeRotation
        {
            get { return _visualizeRotation; }
            set
            {
                _visualizeRotation = value;
                OnPropertyChanged(nameof(VisualizeRotation));
            }
        }

        /// <summary>
        /// Sollen die Translationsfehler sichtbar gemacht werden? Die Option ist nur aktivierbar, wenn eine UI vorhanden ist und falsecolors aktiv ist.
        /// </summary>
        public bool VisualizeTranslation
        {
            get { return _visualizeTranslation; }
            set
            {
                _visualizeTranslation = value;
                OnPropertyChanged(nameof(VisualizeTranslation));
            }
        }

        /// <summary>
        /// Sollen die Skalierungsfehler sichtbar gemacht werden? Die Option ist nur aktivierbar, wenn eine UI vorhanden ist.
        /// </summary>
        public bool VisualizeScaling
        {
            get { return _visualizeScaling; }
            set
            {
                _visualizeScaling = value;
                OnPropertyChanged(nameof(VisualizeScaling));
            }
        }

        /// <summary>
        /// Nur über die GUI-Maschinerie auf true setzbar.
        /// Die Option ist nur aktivierbar, wenn eine UI vorhanden ist.
        /// </summary>
        public bool ShowDistanceSlider
        {
            get { return _showDistanceSlider; }
            set
            {
                _showDistanceSlider = value;
                OnPropertyChanged(nameof(ShowDistanceSlider));
            }
        }

        /// <summary>
        /// Was soll verwendet werden? Mittelwert oder Maximum des gleitenden Mittelwertes.
        /// </summary>
        public bool UseMaximumMovingAverage
        {
            get { return _useMaximumMovingAverage; }
            set
            {
                _useMaximumMovingAverage = value;
                OnPropertyChanged(nameof(UseMaximumMovingAverage));
            }
        }

        /// <summary>
        /// Der Grenzwert eines Fehlers, ab dem ein Vertex näher untersucht wird.
        /// </summary>
        public double ThresholdForInvestigation { get; set; } = 0;

        /// <summary>
        /// Im welchem Bereich werden die Fehler für jeden Vertex über die Vertex-Umgebung gemittelt.
        /// </summary>
        public double RadiusNeighbourhood { get; set; } = 0.5d;

        public bool UseNormalDistributedWeights
        {
            get { return _useNormalDistributedWeights; }
            set
            {
                _useNormalDistributedWeights = value;
                OnPropertyChanged(nameof(UseNormalDistributedWeights));
            }
        }

        /// <summary>
        /// §TypeofDistanceCalculation;ToolTop
        /// </summary>
        public int TypeofDistanceCalculation { get; set; } = 0;

        public bool UseVertexNeighbourhood
        {
            get { return _useVertexNeighbourhood; }
            set
            {
                _useVertexNeighbourhood = value;
                OnPropertyChanged(nameof(UseVertexNeighbourhood));
            }
        }

        public bool CalculateMedianDistance
        {
            get { return _calculateMedianDistance; }
            set
            {
                _calculateMedianDistance = value;
                OnPropertyChanged(nameof(CalculateMedianDistance));
            }
        }
    }
}
