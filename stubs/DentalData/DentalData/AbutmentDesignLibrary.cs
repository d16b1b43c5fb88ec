// Stand-in for the CAD host's DentalData.AbutmentDesignLibrary: stored abutment designs, held in memory and written to a folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace DentalData;

public class AbutmentDesignLibrary
{
    public static AbutmentDesignLibrary Instance { get; } = new AbutmentDesignLibrary();

    private readonly Dictionary<string, AbutmentDesign> _designs = new Dictionary<string, AbutmentDesign>();
    private readonly Dictionary<string, string> _files = new Dictionary<string, string>();

    // Folder of the user's own designs (*.abutmentDesign files).
    public string CustomDesignDir { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AbutmentDesigns");

    // The library is made once when the class is first used.
    public static void InitializeOnce()
    {
    }

    // The names of the held designs.
    public List<string> DesignNames => new List<string>(_designs.Keys);

    // The held design of that name; null when there is none.
    public AbutmentDesign LoadDesign(string name)
    {
        return name != null && _designs.TryGetValue(name, out var design) ? design : null;
    }

    public bool DesignExists(string name) => name != null && _designs.ContainsKey(name);

    // Holds the design under its name and writes its export text to <dir>/<fileName>.abutmentDesign.
    public bool StoreDesign(string name, AbutmentDesign design, string fileName, string dir)
    {
        if (name == null || design == null)
            return false;
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, fileName + ".abutmentDesign");
        File.WriteAllText(path, design.ExportToString());
        _designs[name] = design;
        _files[name] = path;
        return true;
    }

    public void DeleteDesign(string name)
    {
        if (name == null)
            return;
        if (_files.TryGetValue(name, out var path) && File.Exists(path))
            File.Delete(path);
        _designs.Remove(name);
        _files.Remove(name);
    }

    // The stored design of that name unless it is a custom one; null otherwise.
    public AbutmentDesign GetDefaultEntryByName(string name)
    {
        if (name != null && _designs.TryGetValue(name, out var design) && !design.IsCustomDesign)
            return design;
        return null;
    }
}
