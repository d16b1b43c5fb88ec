// Stand-in for the CAD host's file extension registry (DentalConfig.ExtensionManager).
namespace DentalConfig
{
    public static class ExtensionManager
    {
        /// <summary>The extensions of the scan mesh files the program reads.</summary>
        public static IReadOnlyList<string> GetExtensionsForScanMeshes() => [".stl", ".ply", ".obj", ".dcm"];

        /// <summary>The extensions of the picture files the program reads.</summary>
        public static IReadOnlyList<string> GetExtensionsForPictures() => [".jpg", ".jpeg", ".png", ".bmp", ".tif", ".tiff"];
    }
}
