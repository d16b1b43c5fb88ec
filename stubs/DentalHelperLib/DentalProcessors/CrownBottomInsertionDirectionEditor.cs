// Stand-in for the CAD host's DentalProcessors.CrownBottomInsertionDirectionEditor: the arrows with which the insertion direction of crown bottoms is dragged in the viewer (drawing and dragging are the host's).
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class CrownBottomInsertionDirectionEditor
    {
        public CrownBottomInsertionDirectionEditor(IAngleEditToothPartCreator creator, ToothPartType crownBottomType)
        {
            Creator = creator;
            CrownBottomType = crownBottomType;
        }

        public IAngleEditToothPartCreator Creator { get; }

        public ToothPartType CrownBottomType { get; }

        public bool ColorizeProblematicInsertion { get; set; }

        public bool UnobstructedViewDuringCameraMovement { get; set; }

        public bool ShowSecondaryArrows { get; set; }

        // The arrow objects the editor shows; a click on one of them starts dragging.
        public List<ViewerObject> AngleObjects { get; } = new List<ViewerObject>();

        public bool IsAngleObject(ViewerObject obj) => obj != null && AngleObjects.Contains(obj);
    }
}
