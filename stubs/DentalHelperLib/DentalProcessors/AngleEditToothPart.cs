// Stand-in for the CAD host's DentalProcessors.AngleEditToothPart, the arrows with which an axis of a tooth is angled in
// the scene; dragging them is the host's viewer, so here they hold their axes and state only.
using DentalData;

namespace DentalProcessors
{
    public class AngleEditToothPart : ToothPart
    {
        public delegate void AngleEditActionEventHandler(object sender, EventArgs e);

        public event AngleEditActionEventHandler AngleEditActionFinishedEvent;

        public AngleEditToothPart(IAngleEditToothPartCreator creator, Scene scene, AxisEditInfo3D editAxis, AxisInfo3D referenceAxis, bool lockedToPlane, bool hideAngleNumberOnMouseOver)
            : base(ToothPartType.AngleEdit, scene)
        {
            Creator = creator;
            EditAxis = editAxis;
            ReferenceAxis = referenceAxis;
            IsLockedToPlane = lockedToPlane;
            RotationAxis = editAxis?.InitialPlaneNormal ?? DentalBaseDotNet.Vec3.NaN;
        }

        public IAngleEditToothPartCreator Creator { get; }

        public AxisEditInfo3D EditAxis { get; }

        public AxisInfo3D ReferenceAxis { get; }

        public bool IsDragging { get; set; }

        public bool IsLockedToPlane { get; set; }

        // The axis the arrows turn about.
        public DentalBaseDotNet.Vec3 RotationAxis { get; set; }
    }
}
