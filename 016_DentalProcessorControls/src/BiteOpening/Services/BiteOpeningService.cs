using DentalBaseDotNet;
using DentalData;
using DentalProcessorControls.BiteOpening.Models;

using EnumerableExtensions;

using System;
using System.Collections.Generic;

namespace DentalProcessorControls.BiteOpening.Services
{
    /// <summary>
    /// This object provides means to alter the state of a 3D-digital articulator using transformation (using Matrices).
    /// </summary>
    public class BiteOpeningService : IBiteOpeningService
    {
        /// <summary>
        /// Opens the bite by rotating around the rotation axis.
        /// Method returns the current <paramref name="newRotationValue"/>.
        /// </summary>
        public double OpenBiteWithRotation(List<ToothPart> parts, Vec3 occlusalPlaneNormal, RotationAxisModel rotationAxis, double newRotationValue, double currentRotationValue, double translationValue, bool upperElseLower)
        {
            // Only the change is applied, with the sign flipped for the lower jaw. Going from 2 to
            // 5 rotates the upper jaw by +3° and the lower by -3°. The caller keeps the returned
            // value as the next current value.
            var angle = (upperElseLower) ? (newRotationValue - currentRotationValue) : (currentRotationValue - newRotationValue);
            this.OpenBiteWithRotation(parts, angle, translationValue, occlusalPlaneNormal, rotationAxis);
            return newRotationValue;
        }

        /// <summary>
        /// Opens the bite by translation.
        /// Method returns the current <paramref name="newValue"/>.
        /// </summary>
        public double OpenBiteWithTranslation(List<ToothPart> toothParts, Vec3 occlusalPlaneNormal, double newValue, double currentValue, bool upperElseLower)
        {
            // The same sign rule applies. Going from 1 to 0.5 moves the upper jaw by -0.5 and the
            // lower by +0.5.
            var offset = (upperElseLower) ? (newValue - currentValue) : (currentValue - newValue);
            this.OpenBiteWithTranslation(toothParts, occlusalPlaneNormal, offset);
            return newValue;
        }

        /// <summary>
        /// Opens the bite with rotation.
        /// </summary>
        /// <param name="parts">list of the tooth parts on which the transformation should be applied (typically those of one jaw).</param>
        /// <param name="angleInDeg">The angle in degrees.</param>
        /// <param name="currentTranslation">The current translation.</param>
        /// <param name="occlusalPlaneNormal">The occlusal plane normal.</param>
        /// <param name="rotationAxis">The rotation axis.</param>
        private void OpenBiteWithRotation(List<ToothPart> parts, double angleInDeg, double currentTranslation, Vec3 occlusalPlaneNormal, RotationAxisModel rotationAxis)
        {
            // A null or empty list is a no-op before any argument checks, so a null axis does not
            // throw then.
            if (parts.IsNullOrEmpty())
            {
                return;
            }

            System.ArgumentNullException.ThrowIfNull(rotationAxis, nameof(rotationAxis));

            if (double.IsNaN(angleInDeg) || double.IsInfinity(angleInDeg))
            {
                throw new ArgumentException("Invalid Arguments in OpenBiteWithRotation");
            }

            // The pivot is the axis location shifted back along the occlusal normal by the current
            // translation. With a translation of 2 and a normal of (0, 0, 1), it sits 2 units
            // lower in Z.
            var rot = Matrix4.Rotation(rotationAxis.Direction, Conversions.DegToRad(angleInDeg),
                (rotationAxis.Location - occlusalPlaneNormal * currentTranslation)
                );

            // The transform is appended to each part's existing matrix, so calls accumulate on top
            // of earlier openings.
            parts.ForEach(tp => tp.MatrixToWorld *= rot);
        }

        /// <summary>
        /// Opens the bite with a simple translation.
        /// </summary>
        /// <param name="parts">parts the to translate (know: most likely identical to the given jaw of origin).</param>
        /// <param name="occlusalPlaneNormal">The occlusal plane normal.</param>
        /// <param name="offset">The offset.</param>
        private void OpenBiteWithTranslation(List<ToothPart> parts, Vec3 occlusalPlaneNormal, double offset)
        {
            if (parts.IsNullOrEmpty())
            {
                return;
            }
            if (double.IsNaN(offset) || double.IsInfinity(offset))
            {
                throw new ArgumentException("Invalid Arguments in OpenBiteWithTranslation");
            }

            // The distance scales with the normal's length, so it equals the offset only for a
            // unit normal.
            var translation = Matrix4.Translation(occlusalPlaneNormal * offset);

            parts.ForEach(tp => tp.MatrixToWorld *= translation);
        }
    }
}
