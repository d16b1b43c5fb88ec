using System;
using System.Linq;
using DentalBaseDotNet;
using DentalData;
using DentalData.SmileDesign.Helpers;
using DentalProcessors.Models.Interface.Articulator;
using EnumerableExtensions;

namespace DentalProcessors.Models.Articulator
{
    /// <summary>
    /// Moves a jaw into the articulator using an aligned 2D smile image. Parts and smile design
    /// helpers are transformed in place, and the applied matrix is returned so it can be reused.
    /// </summary>
    internal class Articulator2DImageRegistrationService : IArticulator2DImageRegistrationService
    {
        /// <summary>
        /// Shift along the image's upward axis. It is added to the proportion guide center before
        /// the nearest jaw point is searched.
        /// </summary>
        private const double HelperGuideCenterZOffset = 10.0;
        /// <summary>
        /// Shift along the backwards axis, opposite the view direction. It is added to the mouth
        /// cutout center instead.
        /// </summary>
        private const double MouthCutOutImageYOffset = 100.0;

        public Articulator2DImageRegistrationService()
        {

        }

        #region Interface of IArticulator2DImageRegistrationService

        /// <summary>
        /// Depends only on the application setting; jaw and scene are ignored.
        /// </summary>
        public bool Is2DImageArticulationAllowed(IJaw jaw, IScene scene)
        {
            return Config.ApplicationSettings.ArticulatorJawCorrectionSmileCreator2DImageBasedAlignmentEnabled;
        }

        public bool Is2DImageArticulationPossible(IJaw jaw, IScene scene)
        {
            // Null inputs yield false instead of throwing.
            if (scene?.ViewerObjects is null || jaw is null || !Is2DImageArticulationAllowed(jaw, scene))
            {
                return false;
            }

            //at least one aligned 2D image (smile design) and a mouth cut out image or a proportion guide has to exist
            return (Aligned2DImageExists(jaw)) && (MouthCutOutImageExists(jaw) || HelperProportionGuideExists(scene));
        }

        public bool Aligned2DImageExists(IJaw jaw)
        {
            if (jaw is null)
            {
                return false;
            }
            return jaw.AllParts.Any(tp =>
            {
                if (tp.PartType == ToothPartType.Image2D)
                {
                    var image2DPart = (Image2DPart)tp;
                    // Both stored directions must be present, since registration builds its local
                    // frame from them.
                    if(image2DPart.AlignedToGeometry == true && tp.GetMeshData_Direction("SmileDesign.ViewAxisY", true) != null && tp.GetMeshData_Direction("SmileDesign.ViewDirection", true) != null)
                    {
                        return true;
                    }
                }
                return false;
            });
        }

        public bool HelperProportionGuideExists(IScene scene)
        {
            if (scene?.ViewerObjects is null)
            {
                return false;
            }
            return scene.ViewerObjects.Any(vobj => vobj is HelperProportionGuide);
        }

        /// <summary>
        /// This function finds out if a mouth cutout image exist
        /// </summary>
        /// <param name="jaw">Used as a starting point for the used functions</param>
        /// <returns>true on success, otherwise false</returns>
        public bool MouthCutOutImageExists(IJaw jaw)
        {
            if (jaw is null)
            {
                return false;
            }
            // Only the first part flagged as a smile image is checked. If that part is not an
            // Image2DPart, the result is false even when another flagged part would qualify.
            var mouthCutOutImage = jaw.AllParts.FirstOrDefault(x => x.GetMeshData_Int("SmileDesign.SmileImage") == 1) as Image2DPart;
            var mouthCutOutImageClipped = mouthCutOutImage?.ClippedParts?.FirstOrDefault();

            return mouthCutOutImageClipped != null;
        }


        /// <summary>
        /// Returns null when registration is not possible; otherwise every top-level part of the
        /// jaw is changed. rotationAngle is in degrees, about X through targetIncisalPoint.
        /// </summary>
        public Matrix4? Perform2DImageBasedRegistration(IJaw jaw, IScene scene, double rotationAngle, Vec3 targetIncisalPoint, Vec3? userSelectedIncisalPoint)
        {
            if(!Is2DImageArticulationPossible(jaw, scene))
            {
                return null;
            }

            //Find approximated incisal point on image or proporation guides based on user selection. At the moment proporation guide points are calculated with aim for middle maxilaries.
            var approximatedIncisalPointOn2DImage = userSelectedIncisalPoint != null ? userSelectedIncisalPoint.Value : DetectApproximatedIncisalPoint(jaw, scene);

            //calculate local 2D-Image-Coordinate system transformation matrix
            var transformationToLocal = Matrix4.Zero;
            var transformationToArtex = Matrix4.Zero; //needed to calculate the y,z offset between lower jaw registration circle and upper jaw incisal guide pin
            var backwardsVectorNormalized = Vec3.Zero;
            var upwardsVectorNormalized = Vec3.Zero;

            var image2DParts = jaw.AllPartsOfType(ToothPartType.Image2D);

            foreach(Image2DPart image2DPart in image2DParts)
            {
                // Stricter than Aligned2DImageExists: only images without a parent image count,
                // and the first match wins.
                if(image2DPart.AlignedToGeometry==true && image2DPart.ParentImage==null && image2DPart.GetMeshData_Direction("SmileDesign.ViewAxisY", true) is Vec3 upwardsVector && image2DPart.GetMeshData_Direction("SmileDesign.ViewDirection", true) is Vec3 forwardsVector)
                {
                    backwardsVectorNormalized = -forwardsVector;
                    backwardsVectorNormalized.Normalize();

                    //additionally calculate normalized Y for Image Local Coordinate System
                    upwardsVectorNormalized = upwardsVector;
                    upwardsVectorNormalized.Normalize();

                    // The view direction and Y axis need not be exactly perpendicular, so the
                    // frame is snapped to the nearest orthogonal matrix.
                    transformationToLocal = Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, backwardsVectorNormalized, upwardsVectorNormalized, approximatedIncisalPointOn2DImage).GetNearestOrthogonalMatrix3(false);
                    break;
                }
            }
            // Reached when the only aligned images have a parent image, which the possibility
            // check does not exclude.
            if(transformationToLocal.isZero)
            {
                throw new ArgumentException("Articulator2DImageArticulationService_2DImageLocalCoordinateSystemIsZero");
            }
            //apply translation to transformationToLocal (Image-Local-Coordinate-System transformation matrix to Artex-Coordinate-System) to incisal:

            //if articulation performed after revert to original transformation matrix or user selected a point in a 3D view, the translation matrix is not needed - since we have the incisal point already in the artex coordinate system. 
            //However to perform articulation after a fresh import or changing the articulation angle (with 2d image based articulation active), we set the original transformation matrix to local coordinate system and need to apply a translation matrix to the incisal point.
            if (userSelectedIncisalPoint!=null)
            {
                // The selected point is already in articulator coordinates, so moving straight to
                // the target is enough.
                transformationToArtex = Matrix4.Translation(targetIncisalPoint);
            }
            else
            {
                var y_z_offsetToCenterOfProportionGuideOrImageClippedPart = Vec3.Zero;
                if (MouthCutOutImageExists(jaw))
                {
                    y_z_offsetToCenterOfProportionGuideOrImageClippedPart = backwardsVectorNormalized * MouthCutOutImageYOffset;
                }
                else
                {
                    //helper guide center with z offset from local calculations
                    y_z_offsetToCenterOfProportionGuideOrImageClippedPart = upwardsVectorNormalized * HelperGuideCenterZOffset;
                }

                // The offset is added before the nearest-point search, so it changes which jaw
                // point is found.
                approximatedIncisalPointOn2DImage += y_z_offsetToCenterOfProportionGuideOrImageClippedPart;
                // The search runs in current coordinates; the hit is then expressed in the local
                // image frame.
                var closestPointOnLowerJawToApproximatedIncisalPointOn2DImage = transformationToLocal * CalcClosestPointOnLowerJawToApproximatedIncisalPointOn2DImage(jaw, approximatedIncisalPointOn2DImage);

                //z offset from local image back to original position backwards
                //x offset zero
                var registrationPointZOffset = new Vec3(0.0, closestPointOnLowerJawToApproximatedIncisalPointOn2DImage.y, closestPointOnLowerJawToApproximatedIncisalPointOn2DImage.z);

                // x is dropped, so only height and depth shift. Example: a local hit of (2, -3, 4)
                // and a target of (30, 5, 19) give a translation of (30, 8, 15).
                transformationToArtex = Matrix4.Translation(targetIncisalPoint - registrationPointZOffset);
            }

            //matrix that rotates object about the user configurated articulation angle
            Matrix4 rotationMatrix = Matrix4.Rotation(Vec3.AxisX, Conversions.DegToRad(rotationAngle), targetIncisalPoint);

            //calculate transformation matrix to articulator
            var transToArti = transformationToLocal * transformationToArtex * rotationMatrix;

            //translate & rotate parts
            jaw.AllParts.Where(tp => tp.ChildObjectParent == null).ForEach(tp => tp.MatrixToWorld *= transToArti);
            //translate & rotate smile design helpers
            jaw.SmileDesignHelpersTransformAllToothRelated(transToArti, true);

            return transToArti;
        }


        /// <summary>
        /// adjusts the previously transformed viewerobject by matrix based on the 2d image based articulation
        /// </summary>
        /// <param name="jaw">jaw to align</param>
        /// <param name="incisalPoint">importat for x adjustment and the rotation axis</param>
        /// <param name="heightOffset">height offset based on forward- and upward view directions independently from articulation rotation angle</param>
        public Matrix4 AdditionalPlaneAdjustment(IJaw jaw, Vec3 incisalPoint, Vec3 heightOffset, double sagittalAngleInDegOffset, double frontalAngleInDegOffset)
        {
            //matrices that rotate object about the sagittal and frontal angle offsets
            var rotMatrixSagittalPlane = Matrix4.Rotation(Vec3.AxisX, Conversions.DegToRad(sagittalAngleInDegOffset), incisalPoint);
            // The product applies left to right: both rotations pivot on incisalPoint before the
            // height shift moves the jaw away from it.
            var rotMatrixFrontalPlane = Matrix4.Rotation(Vec3.AxisY, Conversions.DegToRad(frontalAngleInDegOffset), incisalPoint);
            //matrix that translates object about the additional calculated height offset
            var transMatrixHeight = Matrix4.Translation(heightOffset);
            //matrix that first rotates and than translates the object
            var adjustmentTrans = rotMatrixSagittalPlane * rotMatrixFrontalPlane * transMatrixHeight;

            //translate & rotate parts
            jaw.AllParts.Where(tp => tp.ChildObjectParent == null).ForEach(tp => tp.MatrixToWorld *= adjustmentTrans);
            // Helpers are moved too so they stay registered to the jaw.
            jaw.SmileDesignHelpersTransformAllToothRelated(adjustmentTrans, true);

            //return extra transformation, so it can be used later after returning from user selected view to service view
            return adjustmentTrans;
        }

        /// <summary>
        /// Only dentine, enamel, gum, restoration and surface parts are searched. If none returns a
        /// nearest point, Vec3.Zero comes back instead of an error.
        /// </summary>
        private Vec3 CalcClosestPointOnLowerJawToApproximatedIncisalPointOn2DImage(IJaw jaw, Vec3 referencePoint)
        {
            Vec3 closestPointOnLowerJawToApproximatedIncisalPointOn2DImage = Vec3.Zero;
            var currentClosestRayDistance = double.MaxValue;

            foreach (var toothPart in jaw.AllPartsOfOneJaw(false).Where(tp => new ToothPartTypeCollection(ToothPartType.Dentine, ToothPartType.Enamel, ToothPartType.Gum, ToothPartType.RestorationPart, ToothPartType.Surface).Contains(tp.PartType)))
            {
                var objectPartInfo = toothPart.findNearestPoint(referencePoint);
                if (objectPartInfo != null)
                {
                    double currentRayDistance = referencePoint.distanceTo(objectPartInfo.LocationGlobal);

                    // The strict comparison keeps the earlier part when distances are equal.
                    if (currentRayDistance < currentClosestRayDistance)
                    {
                        closestPointOnLowerJawToApproximatedIncisalPointOn2DImage = objectPartInfo.LocationGlobal;
                        currentClosestRayDistance = currentRayDistance;
                    }
                }
            }
            return closestPointOnLowerJawToApproximatedIncisalPointOn2DImage;
        }
        /// <summary>
        /// Prefers the mouth cutout center and falls back to the proportion guide center. Returns
        /// NaN when neither exists.
        /// </summary>
        private Vec3 DetectApproximatedIncisalPoint(IJaw jaw, IScene scene)
        {
            Vec3 approximatedIncisalPointOn2DImages = Vec3.NaN;

            var mouthCutOutImage = jaw.AllParts.FirstOrDefault(x => x.GetMeshData_Int("SmileDesign.SmileImage") == 1) as Image2DPart;
            var mouthCutOutImageClippedPart = mouthCutOutImage?.ClippedParts?.FirstOrDefault();
            if (mouthCutOutImageClippedPart is not null)
            {
                //here we use only the mid point of the mounthcutoutimagepart = center of the boundingbox
                var boundingBox = mouthCutOutImageClippedPart.GetBoundingBoxO_XY(Image2DPart.Get2DImageAxesInWorldCoordinateSystem(mouthCutOutImageClippedPart)[2]);
                // Center of the clipped part's bounding box, taken relative to the image's third
                // axis in world coordinates.
                approximatedIncisalPointOn2DImages = boundingBox.Center;
            }

            // Also catches a bounding box whose center is not finite.
            if (approximatedIncisalPointOn2DImages.isNaN_Or_Infinity)
            {
                var proportionGuide = scene.ViewerObjects.Where(vobj => vobj is HelperProportionGuide).Cast<HelperProportionGuide>().FirstOrDefault();
                if (proportionGuide is not null)
                {
                    approximatedIncisalPointOn2DImages = proportionGuide.Center;
                }
            }

            return approximatedIncisalPointOn2DImages;
        }

        #endregion
    }
}
