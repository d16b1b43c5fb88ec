// Stand-in for the CAD host's DentalServices.ToothPartMesh: the mesh of a tooth part as sent to an online service.
using DentalData;

namespace DentalServices;

public class ToothPartMesh
{
    public ToothPart Part { get; private set; }

    // The part's mesh for a request; null for no part.
    public static ToothPartMesh FromToothPart(ToothPart part) => part == null ? null : new ToothPartMesh { Part = part };
}
