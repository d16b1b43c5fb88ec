// Stand-in for the CAD host's DentalHelperLib.AlignmentEditInterface: the mouse edit interface (arrows) that moves and turns a group
// of parts. No mouse handling here: it keeps its children and its placement.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib;

public class AlignmentEditInterface : BasicEditInterface
{
    public AlignmentEditInterface(Scene scene, float arrowSize, float arrowThickness, float arrowDistance) : base(scene) { }

    public AlignmentEditInterface(Scene scene) : base(scene) { }

    // Raised when the mouse leaves or enters the interface's bounding sphere (the host's mouse handling raises them).
    public event Action<BasicEditInterface> BoundingSphereLeaveEvent;
    public event Action<BasicEditInterface> BoundingSphereEnterEvent;

    // Starts dragging with the mouse press that selected the parts; dragging is the host's mouse handling.
    public void ForceBeginDragging(ViewerMouseEventArgs args) { }

    public bool TranslationArrowsVisible { get; set; }
    public bool RotationArrowsVisible { get; set; }
    public bool SerializationDisabled { get; set; }
}
