// Stand-in for the CAD host's BarProfileFileXML.BarLibraryEntry, the library information of an attachment file.
namespace BarProfileFileXML;

public class BarLibraryEntry
{
    public string Signature { get; set; }
    public int? AllowScaling { get; set; }
}
