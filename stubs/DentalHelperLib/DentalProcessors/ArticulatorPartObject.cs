// Stand-in for the CAD host's DentalProcessors.ArticulatorPartObject, a part of the virtual articulator shown in the scene.
using DentalBaseDotNet;

namespace DentalProcessors
{
    public class ArticulatorPartObject : ViewerObject
    {
    }
}
