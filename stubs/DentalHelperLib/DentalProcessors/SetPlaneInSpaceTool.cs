// Stand-in for the CAD host's DentalProcessors.SetPlaneInSpaceTool: the tool window content with which the user places a
// plane in the scene (no renderer here, so the user places none and the apply delegate is not raised).
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class SetPlaneInSpaceTool : System.Windows.Controls.UserControl
    {
        public delegate bool ApplyPlaneDelegate(SetPlaneInSpaceTool tool, Vec3 normalVector, Vec3 centerPoint);

        public event ApplyPlaneDelegate OnApplyPlaneDelegate;

        public SetPlaneInSpaceTool(Scene scene, Vec3 initialNormal, DefinePlaneInSpaceInformation information)
        {
            DefinePlaneInSpaceInformation = information;
        }

        public DefinePlaneInSpaceInformation DefinePlaneInSpaceInformation { get; set; }

        // The point the user placed with the given index, moved by the plane's offset; the user places none here.
        public Vec3 GetPointWithOffset(int index) => Vec3.NaN;
    }
}
