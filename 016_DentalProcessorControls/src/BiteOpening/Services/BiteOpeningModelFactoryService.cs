/*
 * Builds the working BiteOpeningModel for a jaw. It takes the denture placement coordinates from
 * the first part that has them, which are required, and the bite-opening metadata from the first
 * part where LoadData succeeds. If the stored placement backup still matches the current placement
 * within single precision and the stored axis is valid, it restores the stored axis and opening
 * values. Otherwise it builds the articulator's model, flips the placement's median normal and
 * maps the articulator's rotation axis from the articulator frame into the placement frame, and
 * the opening starts without the stored values. Dependencies come from the constructor or fall
 * back to each service's DefaultInstance.
 */
using System;
using System.Linq;

using DentalBaseDotNet;
using DentalConfig;

using DentalData.Services;

using DentalProcessorControls.BiteOpening.Models;

namespace DentalProcessorControls.BiteOpening.Services
{
    /// <summary>
    /// This object hold methods to create a working model for the opening of the bite between a pair of plaster models (one for the maxilla, and one for the mandibula jaw) on the 3D-dental digital articulator.
    /// </summary>
    public class BiteOpeningModelFactoryService : IBiteOpeningModelFactoryService
    {
        /// <summary>
        /// Set once in the constructor, either to the injected instances or to the shared defaults.
        /// </summary>
        internal IDenturePlacementCoordinatesMetaDataService DenturePlacementCoordinatesMetaDataService { get; }
        internal IArticulationModelFactoryService ArticulationModelFactoryService { get; }
        internal IBiteOpeningMetaDataService BiteOpeningMetaDataService { get; }

        /// <summary>
        /// Ctor for dependency injection.
        /// </summary>
        /// <param name="denturePlacementCoordinatesMetaDataServiceInstance">(optional) dependency injection (nominally Null).</param>
        /// <param name="articulationModelFactoryService">(optional) dependency injection (nominally Null).</param>
        /// <param name="biteOpeningMetaDataService">(optional) dependency injection (nominally Null).</param>
        public BiteOpeningModelFactoryService(
            IDenturePlacementCoordinatesMetaDataService denturePlacementCoordinatesMetaDataServiceInstance = null,
            IArticulationModelFactoryService articulationModelFactoryService = null,
            IBiteOpeningMetaDataService biteOpeningMetaDataService = null)
        {
            DenturePlacementCoordinatesMetaDataService = denturePlacementCoordinatesMetaDataServiceInstance ??
                                                         DentalData.Services.DenturePlacementCoordinatesMetaDataService.DefaultInstance;
            ArticulationModelFactoryService = articulationModelFactoryService ??
                                              DentalProcessorControls.BiteOpening.Services.ArticulationModelFactoryService.DefaultInstance;
            BiteOpeningMetaDataService = biteOpeningMetaDataService ?? 
                                         DentalProcessorControls.BiteOpening.Services.BiteOpeningMetaDataService.DefaultInstance;
        }

        /// <inheritdoc cref="IBiteOpeningModelFactoryService.Create"/>
        public BiteOpeningModel Create(DentalData.IJaw jaw)
        {
            // Select with FirstOrDefault is evaluated lazily, so Load is called on the parts in
            // order and stops at the first non-null result.
            var denturePlacementCoordinateSystem = jaw.AllParts.Select(tp =>
                    this.DenturePlacementCoordinatesMetaDataService.Load(tp)
                ).FirstOrDefault(m => m != null);
            // Throws ArgumentNullException named "targetCoordinateSystem" when no part carries
            // placement coordinates.
            System.ArgumentNullException.ThrowIfNull(denturePlacementCoordinateSystem, "targetCoordinateSystem");

            // LoadData returns null for missing or incomplete state, so this picks the first part
            // with complete metadata, or null.
            var meta = jaw.AllParts.Select(tp => this.BiteOpeningMetaDataService.LoadData(tp)).FirstOrDefault(m => m != null);

            if(meta != null && meta.DenturePlacementBackup != null)
            {
                // The stored state is reused only if the placement has not moved since it was
                // saved. If any of the three placement values differs, the stored axis and opening
                // values are discarded and the model is rebuilt.
                if
                    (
                        denturePlacementCoordinateSystem.IncisalPoint.isAlmostEqual_SinglePrecision(meta.DenturePlacementBackup.IncisalPoint)
                        && denturePlacementCoordinateSystem.OcclusalPlaneNormal.isAlmostEqual_SinglePrecision(meta.DenturePlacementBackup.OcclusalPlaneNormal)
                        && denturePlacementCoordinateSystem.MedianPlaneNormal.isAlmostEqual_SinglePrecision(meta.DenturePlacementBackup.MedianPlaneNormal)
                    
                        && ! meta.RotationAxisDirection.isNaN_Or_Infinity 
                        && ! meta.RotationAxisDirection.isZeroVector

                        && ! meta.RotationAxisPoint.isNaN_Or_Infinity
                    )
                {
                    // The stored axis is used as saved, with no transformation.
                    var articulationModel = new RotationAxisModel(meta.RotationAxisPoint, meta.RotationAxisDirection);

                    // Restores the saved opening values and mode along with the axis.
                    return new BiteOpeningModel(jaw,
                        denturePlacementCoordinateSystem,
                        articulationModel,
                        meta.CurrentTranslationValueLower,
                        meta.CurrentTranslationValueUpper,
                        meta.CurrentRotationValueLower,
                        meta.CurrentRotationValueUpper,
                        meta.SelectionMode
                    );
                }
            }


            // This call may fall back to the default articulator model or throw when the
            // articulator defines no occlusal plane.
            var referenceArticulationModel = this.ArticulationModelFactoryService.CreateArticulationModel(
                denturePlacementCoordinateSystem.ArticulatorFolderName
                , jaw
            );
            // Negates the median normal on the loaded metadata object itself before it is used as
            // the target X axis. This happens only on this path, not when stored state is
            // restored.
            denturePlacementCoordinateSystem.MedianPlaneNormal *= -1;
            // Maps the articulator's rotation axis into the placement frame.
            var targetArticulationModel = TransformReferenceRotationAxisToTargetCoordinateSystem(referenceArticulationModel, denturePlacementCoordinateSystem);
            // This overload receives no opening values or selection mode.
            return new BiteOpeningModel(jaw, denturePlacementCoordinateSystem, targetArticulationModel);
        }
    
        /// <summary>
        /// Builds a frame for the articulator (X = median normal, Z = occlusal normal, Y = Z×X
        /// normalized, origin at the incisal point) and a frame for the placement in the same way.
        /// It then multiplies the articulator's "from" matrix by the placement's "to" matrix and
        /// applies the product to the articulator's rotation axis.
        /// </summary>
        private static RotationAxisModel TransformReferenceRotationAxisToTargetCoordinateSystem(BiteOpeningArticulationModel referenceArticulationModel, DenturePlacementCoordinatesMetaData targetCoordinateSystem)
        {
            // 1) The input reference coordinate system definition
            var referenceSystemOriginPoint = referenceArticulationModel.IncisalPoint;
            // X and Z are used as given and are not normalized, so the frame is only orthonormal
            // if the inputs are unit vectors and perpendicular to each other.
            var referenceSystemX_NormalDir = referenceArticulationModel.MedianPlaneNormal;
            var referenceSystemZ_NormalDir = referenceArticulationModel.OcclusalPlaneNormal;
            // Y = Z×X. For X = (1,0,0) and Z = (0,0,1) this gives (0,1,0), which keeps the frame
            // right-handed.
            Vec3 referenceSystemY_NormalDir = referenceArticulationModel.OcclusalPlaneNormal; // init of a new Vec3
                referenceSystemY_NormalDir = referenceSystemY_NormalDir.Cross(referenceArticulationModel.MedianPlaneNormal);


            // 1.1) Make LCS for the incisal point which is the origin to define a coordinate system of the reference model
            Matrix4 referenceLCSmatrix
                = Matrix4.TransformationFromCoordinateSystem(
                    referenceSystemX_NormalDir
                    , referenceSystemY_NormalDir.GetNormalized()
                    , referenceSystemZ_NormalDir
                    , referenceSystemOriginPoint
                    );

            //2) The output target coordinate system definition
            var targetSystemX_NormalDir = targetCoordinateSystem.MedianPlaneNormal;
            // Same construction as the reference frame, but using the placement coordinates that
            // Create has just flipped.
            var targetSystemZ_NormalDir = targetCoordinateSystem.OcclusalPlaneNormal;
            Vec3 targetSystemY_NormalDir = targetCoordinateSystem.OcclusalPlaneNormal;
        
            // Y = Z×X as in the reference frame, so both frames have the same handedness.
            targetSystemY_NormalDir = targetSystemY_NormalDir.Cross(targetCoordinateSystem.MedianPlaneNormal);
            // The placement's incisal point becomes the origin of the target frame.
            var targetSystemOriginPoint = targetCoordinateSystem.IncisalPoint; // Incisal (point)

            // 2.1) Make LCS for the incisal point which is the origin to define a coordinate system of the target model
            Matrix4 targetLCSmatrix
                = Matrix4.TransformationToCoordinateSystem(
                    targetSystemX_NormalDir
                    , targetSystemY_NormalDir.GetNormalized()
                    , targetSystemZ_NormalDir
                    , targetSystemOriginPoint
                );


            // 3) Transform the rotation axis (referenced) to a target coordinate system
            Matrix4 overlayOfTargetOnSourceLCS = referenceLCSmatrix * targetLCSmatrix;
            // Matrix multiplication is not commutative, so swapping the two factors would place
            // the axis differently.
            return referenceArticulationModel.RotationAxis.CloneTransformed(overlayOfTargetOnSourceLCS);
        }
    }
}
