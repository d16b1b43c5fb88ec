// Stand-in for the CAD host's DentalData.LibraryPartInfoNS.PartInfo, the catalogue data of one library part.
namespace DentalData.LibraryPartInfoNS;

public class PartInfo
{
    public string Manufacturer { get; set; }
    public string PartName { get; set; }
    public string PartNumber { get; set; }
    public string Url { get; set; }
    public string PartComment { get; set; }
}
