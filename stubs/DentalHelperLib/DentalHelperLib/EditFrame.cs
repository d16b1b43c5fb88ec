// Stand-in for the CAD host's DentalHelperLib.EditFrame: the frame around parts the user drags to move and scale them.
namespace DentalHelperLib
{
    public class EditFrame
    {
        public int FrameIndex { get; set; }
        public DentalBaseDotNet.Matrix4 EditableViewOrientation { get; set; }
        public List<DentalData.ToothPart> Parts { get; set; } = new();
    }
}
