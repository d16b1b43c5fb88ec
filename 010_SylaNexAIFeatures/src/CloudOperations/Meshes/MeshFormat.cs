/*
 * Maps a file extension, in any case, to a mesh format name. .dcm counts only when the
 * AIDesignAllowForeignDataType1 setting is on, and any other extension gives null.
 */
using static SylaNex.Config;

namespace SylaNex.AIFeatures.CloudOperations.Meshes;

internal static class MeshFormat
{
    public const string Ply = "ply";
    public const string Obj = "obj";
    public const string Stl = "stl";
    public const string Dcm = "dcm";

    public static string? Deduce(string filePath) => Path.GetExtension(filePath)?.ToLowerInvariant() switch
    {
        ".ply" => Ply,
        ".obj" => Obj,
        ".stl" => Stl,
        ".dcm" when ApplicationSettings.AIDesignAllowForeignDataType1 => Dcm,
        _ => null,
    };
}
