// Stand-in for the CAD host's DentalData.IJawMovementControl, the base of the controls that move a jaw along its motion data.
using DentalBaseDotNet;

namespace DentalData
{
    public class IJawMovementControl : System.Windows.Controls.UserControl, IDisposable
    {
        public IJawMovementControl() { }

        public IJawMovementControl(Jaw jaw, Scene scene)
        {
            Jaw = jaw;
            Scene = scene;
        }

        public Jaw Jaw { get; set; }

        public Scene Scene { get; set; }

        // When set, only the upper (true) or the lower (false) jaw is moved.
        public bool? RestrictMoveToUpperOrLower { get; set; }

        // Set while some processor holds the jaw in place.
        public static bool IsJawMovementLocked { get; set; }

        // The control that is moving the jaw now; null while none is.
        public static IJawMovementControl JawMovementActive { get; set; }

        public int CurrentJawMovementStep { get; set; } = -1;

        public virtual JawMovementPath CurrentPath { get; set; }

        protected virtual void OnJawMovementLockChanged(bool lockEnabled, int old_jaw_movement_step) { }

        // Records the step; the host's renderer moves the jaw by GetTransformationMatrixForStepPosition.
        public virtual void ApplyJawMovementStep(int targetPosition) => CurrentJawMovementStep = targetPosition;

        public virtual Matrix4 GetTransformationMatrixForStepPosition(int targetStepPosition, bool lowerJaw) => Matrix4.Identity;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}
