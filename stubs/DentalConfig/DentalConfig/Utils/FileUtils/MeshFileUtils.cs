// Stand-in for the CAD host's mesh file helpers (DentalConfig.Utils.FileUtils.MeshFileUtils).
using System.IO;

namespace DentalConfig.Utils.FileUtils
{
    public static class MeshFileUtils
    {
        /// <summary>The texture files an OBJ mesh names through its material library (map_Kd lines); other formats have none.</summary>
        public static IReadOnlyList<string> GetTextureFileNamesOfMeshFileName(string meshPath)
        {
            if (!".obj".Equals(Path.GetExtension(meshPath), StringComparison.OrdinalIgnoreCase) || !File.Exists(meshPath))
                return [];
            var folder = Path.GetDirectoryName(meshPath);
            return File.ReadLines(meshPath)
                .Where(line => line.StartsWith("mtllib "))
                .Select(line => Path.Combine(folder, line[7..].Trim()))
                .Where(File.Exists)
                .SelectMany(File.ReadLines)
                .Where(line => line.TrimStart().StartsWith("map_Kd "))
                .Select(line => Path.Combine(folder, line.TrimStart()[7..].Trim()))
                .ToList();
        }
    }
}
