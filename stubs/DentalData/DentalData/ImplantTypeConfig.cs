// Stand-in for the CAD host's DentalData.ImplantTypeConfig, a type within an implant library entry.
namespace DentalData;

public class ImplantTypeConfig
{
    public string Name { get; set; }
    public string DisplayInformation { get; set; }
}
