// Stand-in for the CAD host's DentalData.DicomScan (a loaded DICOM series).
using DentalBaseDotNet;

namespace DentalData
{
    public class DicomScan : ViewerObject
    {
        public class Window
        {
            public double Min { get; set; }

            public double Max { get; set; }
        }

        public class Series
        {
            public Window FullRangeWindow { get; set; } = new Window();
        }

        public Series LoadedSeries { get; set; } = new Series();

        public Matrix4 MatrixFromWorld { get; set; } = Matrix4.Identity;

        // The voxels are not loaded by the stand-in, so no density is known.
        public float GetAverageDensityGreyValue(Vec3 voxelPosition, float radius)
        {
            return float.NaN;
        }
    }
}
