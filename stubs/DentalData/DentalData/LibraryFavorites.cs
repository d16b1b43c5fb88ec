// Stand-in for the CAD host's DentalData.LibraryFavorites<T>, favourites kept as an XML file per key.
using System.IO;
using System.Xml.Serialization;
using ProjectFileXML;

namespace DentalData;

public abstract class LibraryFavorites<T> where T : LibraryFavourites, new()
{
    /// <summary>The folder the favourites files are kept in.</summary>
    public static string Directory { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DentalCAD", "Favourites");

    protected abstract string FileName { get; }
    protected abstract string XMLRoot { get; }

    private T xmlFavorites;

    /// <summary>The favourites; read from the file on first use.</summary>
    public T XMLFavorites
    {
        get
        {
            if (xmlFavorites is null) LoadLibraryFavorites();
            return xmlFavorites;
        }
    }

    private string FilePath => Path.Combine(Directory, FileName);
    private XmlSerializer Serializer => new(typeof(T), new XmlRootAttribute(XMLRoot));

    /// <summary>Reads the file; with no file there are no favourites yet.</summary>
    public void LoadLibraryFavorites()
    {
        if (!File.Exists(FilePath))
        {
            xmlFavorites = new T();
            return;
        }
        using var stream = File.OpenRead(FilePath);
        xmlFavorites = (T)Serializer.Deserialize(stream);
    }

    public void SaveLibraryFavorites()
    {
        System.IO.Directory.CreateDirectory(Directory);
        using var stream = File.Create(FilePath);
        Serializer.Serialize(stream, XMLFavorites);
    }
}
