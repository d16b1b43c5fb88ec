// Stand-in for the CAD host's DentalData.ImplantConfigSet: the configuration a library part was loaded with.
namespace DentalData;

public class ImplantConfigSet
{
    public ImplantConfig ImplantConfig { get; set; }
}
