// Stand-in for the CAD host's DentalData.LibraryServices.IProstheticComponentTypeService.
namespace DentalData.LibraryServices;

public interface IProstheticComponentTypeService
{
    ProstheticComponentType? Categorize(ImplantConfig config);
    ConnectionGeometryType? GetConnectionGeometryType(ImplantConfig config);
    bool? IsDirectToImplantUsingBlanksWithPremilledConnection(ImplantConfig config);
    bool? IsAngledProstheticComponent(ImplantConfig config);
    ScrewChannelAngulationType? DetermineScrewChannelAngulationTypeForCADProsthetic(ImplantConfig config);
}
