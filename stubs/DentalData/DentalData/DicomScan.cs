// Stand-in for the CAD host's DentalData.DicomScan: a loaded DICOM volume and its clip planes (no volume data here).
using DentalBaseDotNet;

namespace DentalData;

public class DicomScan : DicomObject
{
    public class Window
    {
        public double Min { get; set; }
        public double Max { get; set; }
    }

    public class Series
    {
        public Window FullRangeWindow { get; set; } = new();
    }

    public Series LoadedSeries { get; set; } = new();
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
}
