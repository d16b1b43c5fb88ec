using DentalBaseDotNet;

namespace DentalProcessorControls.SmileDesign.Utils
{
    /// <summary>
    /// The face features found on a registration image.
    /// </summary>
    public class DetectionContext
    {
        /// <summary>
        /// The two mouth corners of a detected mouth.
        /// </summary>
        public class Mouth
        {
            public Vec3 LeftMouthCorner { get; set; }

            public Vec3 RightMouthCorner { get; set; }
        }
    }
}
