// Stand-in for the CAD host's ConstructionInfoFileXML.ConstuctionInfo, a construction info file: the construction files
// written for a project with their teeth and matrices.
using System.IO;
using DentalBaseDotNet;

namespace ConstructionInfoFileXML;

public class ConstuctionInfo
{
    public List<ConstructionFile> ConstructionFiles { get; set; } = new List<ConstructionFile>();

    public int ConstructionFileCount => ConstructionFiles.Count;

    public List<Tooth> Teeth { get; set; } = new List<Tooth>();

    public Matrix4 MatrixToScanDataFiles { get; set; } = Matrix4.Identity;

    // The entry of the file with the given name (compared without folder), null when none.
    public ConstructionFile FindConstructionFileListEntry(string filename)
        => ConstructionFiles.FirstOrDefault(f => string.Equals(Path.GetFileName(f.FileName), Path.GetFileName(filename), StringComparison.OrdinalIgnoreCase));
}
