/*
 * Immutable record of a marker click: the hit point, the surface normal there and the viewer
 * object that was hit.
 */
#nullable enable
using DentalBaseDotNet;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models
{
    public record MarkerClickModel(Vec3 ClickLocation,
                                   Vec3 ClickNormal,
                                   ViewerObject ClickedObject);
}
