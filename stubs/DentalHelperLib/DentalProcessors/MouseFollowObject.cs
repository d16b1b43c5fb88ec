// Stand-in for the CAD host's DentalProcessors.MouseFollowObject, a part that follows the mouse in the viewer until it is placed.
using DentalData;

namespace DentalProcessors
{
    public class MouseFollowObject
    {
        public ToothPart Part { get; set; }

        public bool IsActive { get; set; }

        public bool MirrorMode { get; set; }

        // Stops following; the host also puts the part back where it was, which is geometry work not done here.
        public void Reset(bool restorePosition)
        {
            IsActive = false;
        }
    }
}
