// Stand-in for the CAD host's DentalData.DicomScan: a loaded DICOM volume and its clip planes (no volume data here).
using DentalBaseDotNet;

namespace DentalData;

public class DicomScan : DicomObject
{
    public class Window
    {
        public double Min { get; set; }
        public double Max { get; set; }
        public double Width => Max - Min;
    }

    public class Series
    {
        public Window FullRangeWindow { get; set; } = new();
    }

    public Series LoadedSeries { get; set; } = new();

    // Writes the corners of the scan's box to the log (world or local coordinates).
    public void PrintOBox3CornersOnConsole(bool local) => Viewer.LogPrintf(string.Join(" ", BoundingBoxO.Corners));
    public string LoadedSeriesUID { get; set; }

    // The voxels are not loaded by the stand-in, so no density is known.
    public float GetAverageDensityGreyValue(Vec3 voxelPosition, float radius) => float.NaN;
    public OBox3 BoundingBoxO { get; set; } = OBox3.EmptyBox;
    public ABox3 Bounds { get; set; } = new();
    public Dictionary<int, CPlane> ClipPlanes { get; } = new();
    public bool PreviewMode { get; private set; }

    public void SetClipPlane(int index, CPlane plane) => ClipPlanes[index] = plane;
    public void ResetClipPlane(int index) => ClipPlanes.Remove(index);
    public void SwitchPreviewMode(bool preview) => PreviewMode = preview;

    public bool FastPreview { get; set; }
    public VoxelationObject.VisualizationMode VisualizationType { get; set; }
    // No voxels are loaded, so there is no gradient map to build.
    public void InitGradientMap(bool force, object progress) { }
    // No voxels are loaded, so no surface is extracted.
    public ToothPart ExtractIsoSurface(double threshold) => null;

    // The display settings of the visualization modes (held; nothing is rendered).
    public Window CurrentWindow { get; set; }
    public double XRayDensity { get; set; }
    public float IsoInnerThreshold { get; set; }
    public double IsoOuterThreshold { get; set; }
    public double IsoOuterOpacity { get; set; }
    public bool StippleAlpha { get; set; }
    public double MediaThreshold { get; set; }
    public double MediaDenseThreshold { get; set; }
    public double MediaScale { get; set; }
    public double MediaExponent { get; set; }
    public double MediaDensity { get; set; }
    public bool SolidHighlighting { get; set; }
    public bool NearestMode { get; set; }
    public double SolidHighlightValue { get; set; }
    public double SolidHighlightWidth { get; set; }
    public double MediaCustomThreshold { get; set; }
    public double MediaCustomOpacity { get; set; }
    public string MediaCustomTransferFunction { get; set; }
    public double SolidFalseColorGradientContrast { get; set; }
    public MinMaxDouble XRayRange { get; set; } = new();
    public double XRayBlacklevel { get; set; }
    // Modes the loaded data cannot show; the host decides, none are disabled here.
    public bool IsModeDisabled(VoxelationObject.VisualizationMode mode) => false;

    // Raised when visualization parameters (mode, bounds) were changed, so the host redraws.
    public event Action ParametersChanged;

    public void NotifyParametersChanged() => ParametersChanged?.Invoke();

    public Tuple<double, double> SmallestIntervalContainingAllWindows => Tuple.Create(LoadedSeries.FullRangeWindow.Min, LoadedSeries.FullRangeWindow.Max);
}
