namespace DentalProcessorControls.GothicArchTracer.Services
{
    using DentalBaseDotNet;
    using DentalData;
    using DentalProcessorControls.GothicArchTracer.Models;
    using System.Collections.Generic;

    /// <summary>
    /// Service to save and load meta data for the Gothic Arch Tracer feature.
    /// Handles persistence of manually defined occlusal rim geometry and offset parameters.
    /// </summary>
    public interface IGothicArchTracerMetaDataService
    {
        /// <summary>
        /// These are the keys under which values sit in a tooth part's meta data. A renamed key no
        /// longer finds data saved under the old name. The height offset is in meters, so 0.5 mm is
        /// stored as 0.0005.
        /// </summary>
        string OcclusalRimHeightOffsetMetaDataName { get; }

        /// <summary>
        /// Key for the maximal horizontal offset. Its getter returns meters, or null when the value
        /// is not set.
        /// </summary>
        string MaximalHorizontalOffsetMetaDataName { get; }

        /// <summary>
        /// Key for the relative translation limit. Its getter returns meters, or null when the
        /// value is not set.
        /// </summary>
        string RelativeTranslationLimitMetaDataName { get; }

        /// <summary>
        /// Key for the rotation angle limit, kept in radians. For example, 0.1 rad is about 5.7
        /// degrees.
        /// </summary>
        string RotationAngleLimitMetaDataName { get; }

        /// <summary>
        /// The midline, outer and inner borders use three separate keys. Each getter returns an
        /// empty sequence when its entry is absent.
        /// </summary>
        string InitialOcclusalRimMidlineMetaDataName { get; }

        string InitialOcclusalRimOuterMetaDataName { get; }

        string InitialOcclusalRimInnerMetaDataName { get; }

        /// <summary>
        /// Key for the model file path. Its getter returns null when the value is not set.
        /// </summary>
        string ModelFilePathMetaDataName { get; }

        /// <summary>
        /// Key for the rotation center. It is stored in articulator coordinates and reused for
        /// every rotation during optimization.
        /// </summary>
        string RotationCenterMetaDataName { get; }

        /// <summary>
        /// Save Gothic Arch Tracer meta data to a tooth part.
        /// </summary>
        /// <param name="model">Gothic Arch Tracer model containing manually defined geometry.</param>
        /// <param name="toothPartForStorage">Tooth part to store meta data in.</param>
        void SaveToMetaData(GothicArchTracerModel model, ToothPart toothPartForStorage);

        /// <summary>
        /// Get the manually defined occlusal rim outer border in global world coordinates.
        /// </summary>
        /// <param name="toothPartForStorage">Tooth part containing meta data.</param>
        /// <param name="inGlobalWorldCoordinates">True to retrieve as global world coordinates, false for articulator coordinates.</param>
        /// <returns>List of 3D points defining the outer border, or empty if not available.</returns>
        IEnumerable<Vec3> GetInitialOcclusalRimOuter(ToothPart toothPartForStorage, bool inGlobalWorldCoordinates);

        /// <summary>
        /// Get the manually defined occlusal rim midline in global world coordinates.
        /// </summary>
        /// <param name="toothPartForStorage">Tooth part containing meta data.</param>
        /// <param name="inGlobalWorldCoordinates">True to retrieve as global world coordinates, false for articulator coordinates.</param>
        /// <returns>List of 3D points defining the midline, or empty if not available.</returns>
        IEnumerable<Vec3> GetInitialOcclusalRimMidline(ToothPart toothPartForStorage, bool inGlobalWorldCoordinates);

        /// <summary>
        /// Get the manually defined occlusal rim inner border in global world coordinates.
        /// </summary>
        /// <param name="toothPartForStorage">Tooth part containing meta data.</param>
        /// <param name="inGlobalWorldCoordinates">True to retrieve as global world coordinates, false for articulator coordinates.</param>
        /// <returns>List of 3D points defining the inner border, or empty if not available.</returns>
        IEnumerable<Vec3> GetInitialOcclusalRimInner(ToothPart toothPartForStorage, bool inGlobalWorldCoordinates);

        /// <summary>
        /// Get the occlusal rim height offset in meters.
        /// Applied after initial registration and optimization.
        /// </summary>
        /// <param name="toothPartForStorage">Tooth part containing meta data.</param>
        /// <returns>Offset value in meters, or null if not set.</returns>
        double? GetOcclusalRimHeightOffset(ToothPart toothPartForStorage);

        /// <summary>
        /// Get the maximal horizontal offset in meters.
        /// Applied after initial registration and optimization.
        /// </summary>
        /// <param name="toothPartForStorage">Tooth part containing meta data.</param>
        /// <returns>Offset value in meters, or null if not set.</returns>
        double? GetMaximalHorizontalOffset(ToothPart toothPartForStorage);

        /// <summary>
        /// Get the superimposition translation limit.
        /// </summary>
        /// <param name="toothPartForStorage">Tooth part containing meta data.</param>
        /// <returns>Translation limit in meters, or null if not set.</returns>
        double? GetGothicArchTracerRelativeTranslationLimit(ToothPart toothPartForStorage);

        /// <summary>
        /// Get the abosolute superimposition rotation angle limit.
        /// </summary>
        /// <param name="toothPartForStorage">Tooth part containing meta data.</param>
        /// <returns>Rotation angle limit in rad, or null if not set.</returns>
        double? GetGothicArchTracerAbsoluteRotationAngleLimit(ToothPart toothPartForStorage);

        /// <summary>
        /// Get the model's file path.
        /// </summary>
        /// <param name="toothPartForStorage">Tooth part containing meta data.</param>
        /// <returns>Model file path, or null if not set.</returns>
        string? GetModelFilePath(ToothPart toothPartForStorage);

        /// <summary>
        /// Get the center of rotation for the Gothic Arch Tracer mesh in articulator coordinates.
        /// This is the point about which the mesh should be rotated during optimization.
        /// The center of rotation is permanently stored and used for all rotation operations.
        /// </summary>
        /// <param name="toothPartForStorage">Tooth part containing meta data.</param>
        /// <returns>Center of rotation in 3D, or null if not set.</returns>
        Vec3? GetRotationCenter(ToothPart toothPartForStorage);
    }
}
