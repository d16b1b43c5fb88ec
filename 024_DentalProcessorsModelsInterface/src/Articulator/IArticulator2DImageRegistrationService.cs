using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors.Models.Interface.Articulator
{
    public interface IArticulator2DImageRegistrationService
    {
        /// <summary>
        /// Whether the 2D image based articulation is allowed for the jaw.
        /// </summary>
        bool Is2DImageArticulationAllowed(IJaw jaw, IScene scene);

        /// <summary>
        /// Whether the
        /// 2D image based registration is possible. To perform the 2D image based registration manually, call
        /// <see cref="Perform2DImageBasedRegistration"/>. To perform additional plane adjustments, call <see cref="AdditionalPlaneAdjustment"/>.
        /// </summary>
        bool Is2DImageArticulationPossible(IJaw jaw, IScene scene);

        /// <summary>
        /// Performs the 2D image based registration of the jaw and returns the registered <see cref="Matrix4"/>.
        /// </summary>
        /// <param name="targetIncisalPoint">In mm. Normally this is the target z height on pin1</param>
        /// <param name="userSelectedIncisalPoint">In mm. Normally this is the incisal point where the user has clicked on</param>
        Matrix4? Perform2DImageBasedRegistration(
            IJaw jaw,
            IScene scene,
            double rotationAngle,
            Vec3 targetIncisalPoint,
            Vec3? userSelectedIncisalPoint);

        /// <summary>
        /// Performs the additional adjustment of the articulator plane. Angles are applied in degrees.
        /// </summary>
        Matrix4 AdditionalPlaneAdjustment(IJaw jaw, Vec3 incisalPoint, Vec3 heightOffset, double sagittalAngleInDegOffset, double frontalAngleInDegOffset);

        /// <summary>
        /// Determines if the aligned 2d image of the jaw exists.
        /// </summary>
        bool Aligned2DImageExists(IJaw jaw);

        /// <summary>
        /// Determines if the helper proportion guide of the scene exists.
        /// </summary>
        bool HelperProportionGuideExists(IScene scene);

        /// <summary>
        /// Determines if the mouth cut-out image of the jaw exists.
        /// </summary>
        bool MouthCutOutImageExists(IJaw jaw);
    }
}
