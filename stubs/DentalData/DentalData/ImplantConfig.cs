// Stand-in for the CAD host's DentalData.ImplantConfig (one configuration of an implant library entry).
namespace DentalData;

public class ImplantConfig
{
    public bool SelectedIsWithRotationLock { get; set; }
}
