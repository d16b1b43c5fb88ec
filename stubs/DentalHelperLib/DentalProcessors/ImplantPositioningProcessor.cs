// Stand-in for the CAD host's DentalProcessors.ImplantPositioningProcessor: the collision test of the implant planning.
using DentalData;
namespace DentalProcessors
{
    public class ImplantPositioningProcessor
    {
        // Collision detection is the geometry kernel's: the stand-in finds no colliding parts.
        public static IEnumerable<ToothPart> RunCollisionDetectionAndColorToothPartsAccordingly(ToothPartTypeCollection partTypes, Jaw jaw) => new List<ToothPart>();
    }
}
