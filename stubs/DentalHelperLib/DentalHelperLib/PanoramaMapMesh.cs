// Stand-in for the CAD host's PanoramaMapMesh: maps objects between the 3D scene and a panoramic view of a DICOM scan
// (the mapping is the host's geometry).
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public static class PanoramaMapMesh
    {
        // The 3D transformation of a move made in the panoramic view; the stand-in has no mapping, so it is the move itself.
        public static Matrix4 GetPanoramaTransformationMatrix(DicomObject dicomObject, ViewerObject primary, Matrix4 relativeMatrix) => relativeMatrix;

        // The panoramic copy follows its primary object; the stand-in keeps its transformation in step.
        public static void UpdateTransformedMesh(DicomObject dicomObject, ViewerObject secondary, ViewerObject primary, bool updateNormals, bool forceUpdate = false)
        {
            if (secondary != null && primary != null)
                secondary.MatrixToWorld = primary.MatrixToWorld;
        }
    }
}
