namespace DentalProcessorControls.BiteOpening.Services
{
    using DentalBaseDotNet;
    using DentalData;
    using DentalProcessorControls.BiteOpening.Models;
    using System.Collections.Generic;

    /// <summary>
    /// Service interface for bite-opening operations.
    /// </summary>
    public interface IBiteOpeningService
    {
        /// <summary>
        /// Opens the bite using translation (closing the gap between upper and lower models with the given <paramref name="occlusalPlaneNormal"/> as direction).
        /// </summary>
        /// <param name="toothParts">The tooth parts to transform (typically the active jaw)</param>
        /// <param name="occlusalPlaneNormal">The direction vector along which the translation is applied</param>
        /// <param name="newValue">The new value for translation in millimeters</param>
        /// <param name="currentValue">The current value for translation in millimeters</param>
        /// <param name="upperElseLower">True to adapt the upper jaw if it moves (in the articulator local coordinate system), false for the lower jaw respectively</param>
        /// <returns>The applied translation delta in millimeters</returns>
        double OpenBiteWithTranslation(
            List<ToothPart> toothParts,
            Vec3 occlusalPlaneNormal,
            double newValue,
            double currentValue,
            bool upperElseLower);

        /// <summary>
        /// Opens the bite using rotation around the specified axis (the axis is supposed to originate from the hard needle retrieved from the MetaData of the
        /// opposite jaw).
        /// </summary>
        /// <param name="parts">The tooth parts to transform (typically the active jaw)</param>
        /// <param name="occlusalPlaneNormal">The occlusal plane normal in the articulator coordinate system</param>
        /// <param name="rotationAxis">The rotation axis model</param>
        /// <param name="newRotationValue">The new rotation value (in the same units as the rotation value (for example, degrees or radians))</param>
        /// <param name="currentRotationValue">The current rotation value (in the same units as displayed in the gui)</param>
        /// <param name="translationValue">The current translation value in millimeters</param>
        /// <param name="upperElseLower">True to adapt the upper jaw if it moves (in the articulator local coordinate system), false for the lower jaw respectively</param>
        /// <returns>The applied rotation delta angle</returns>
        double OpenBiteWithRotation(
            List<ToothPart> parts,
            Vec3 occlusalPlaneNormal,
            RotationAxisModel rotationAxis,
            double newRotationValue,
            double currentRotationValue,
            double translationValue,
            bool upperElseLower);
    }
}
