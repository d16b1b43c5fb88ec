using DentalData;
using System.ComponentModel;

namespace DentalProcessorControls
{
    /// <summary>
    /// Kapselt alle Ergebnisse vom Werkzeug Meshvergleich.
    /// </summary>
    public class ResultOfCompareMeshTool
    {
        /// <summary>
        /// >= 0 bedeutet, dass der Meshvergleich durchgeführt wurde und die ID is.
        /// -1 bedeutet, dass der Meshvergleich noch nicht durchgeführt wurde
        /// </summary>
        [DefaultValue(-1)]
        public int TestID { get; init; }

        /// <summary>
        /// Datum und Uhrzeit der durchführung des Meshvergleich.
        /// </summary>
        [DefaultValue("")]
        public string DateAndTime { get; init; }

        /// <summary>
        /// Der Name des ersten Mesh.
        /// </summary>
        [DefaultValue("")]
        public string NameMesh1 { get; init; }

        /// <summary>
        /// Der <see cref="ToothPartType"/> des ersten Mesh.
        /// </summary>
        [DefaultValue(ToothPartType.None)]
        public ToothPartType? ToothPartTypeMesh1 { get; init; }

        /// <summary>
        /// Der Name des zweiten Mesh.
        /// </summary>
        [DefaultValue("")]
        public string NameMesh2 { get; init; }

        /// <summary>
        /// Der Pfad zum Verzeichnis der geladenen Mesh-Dateien.
        /// </summary>
        [DefaultValue("")]
        public string PathOfLoadedMesh { get; init; }

        /// <summary>
        /// Der <see cref="ToothPartType"/> des zweiten Mesh.
        /// </summary>
        [DefaultValue(ToothPartType.None)]
        public ToothPartType? ToothPartTypeMesh2 { get; init; }

        /// <summary>
        /// Die Projektionsrichtung für die Meshvergleichsberechnung.
        /// </summary>
        [DefaultValue("")]
        public string ProjectDirection { get; init; }

        /// <summary>
        /// Errechnete Durchschnittsabweichung des Meshvergleiches in Millimeter.
        /// </summary>
        [DefaultValue(-1d)]
        public double AverageDeviation { get; init; }

        /// <summary>
        /// Errechnete quadrierte Abweichung des Meshvergleiches in Millimeter für das arihmetische Mittel
        /// </summary>
        [DefaultValue(-1d)]
        public double SquaredError { get; init; }

        /// <summary>
        /// Maximale Abstand als ein sinnvolles Maxima
        /// -1 ungültiger Wert
        /// </summary>
        [DefaultValue(-1d)]
        public double MaximumDistance { get; init; }

        /// <summary>
        /// Maximaler Abstand als maximalen gleitenden Mittelwert aller Vertices
        /// -1 ungültiger Wert
        /// </summary>
        [DefaultValue(-1d)]
        public double MaximumMovingAverage { get; init; }

        /// <summary>
        /// Wurde das Mesh aus einer Datei geladen?
        /// </summary>
        [DefaultValue(false)]
        public bool MeshLoadedFromFile { get; init; }

        /// <summary>
        /// Der zu einer Erkundung führende Grenzwert eines Fehlers.
        /// </summary>
        [DefaultValue(-1d)]
        public double ThresholdForInvestigation { get; init; }

        /// <summary>
        /// Die Radius-Nachbarschaft über die die Fehler gemittelt werden.
        /// </summary>
        [DefaultValue(-1d)]
        public double RadiusNeighbourhood { get; init; }

        /// <summary>
        /// Normalenverteilung über die Nachbarschaft von Vertices angewendet.
        /// </summary>
        [DefaultValue(false)]
        public bool UseNormalDistributedWeights { get; init; }

        /// <summary>
        /// §TypeofDistanceCalculation;GUI
        /// </summary>
        [DefaultValue(-1)]
        public int TypeofDistanceCalculation { get; init; }

        /// <summary>
        /// Etwas mehr Kontext in die Vertex-Berechnung des Meshvergleichs hereinholen.
        /// </summary>
        [DefaultValue(false)]
        public bool UseVertexNeighbourhood { get; init; }

        /// <summary>
        /// Das Maximum der Vertex-Nachbarschaft ist der Fehler und nicht der der Durchschnitt der erkundeten Nachbarschaft eines Vertex. 
        /// </summary>
        [DefaultValue(false)]
        public bool UseMaximumMovingAverage { get; init; }

        /// <summary>
        /// Der Median vom Meshvergleich.
        /// </summary>
        [DefaultValue(-1)]
        public double MedianDistance { get; init; }
    }
}
