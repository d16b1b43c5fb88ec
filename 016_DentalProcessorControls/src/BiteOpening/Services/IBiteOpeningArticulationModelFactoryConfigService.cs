namespace DentalProcessorControls.BiteOpening.Services
{
    using DentalBaseDotNet;
    using DentalData;
    using DentalProcessorControls.BiteOpening.Models;

    /// <summary>
    /// Service interface for accessing configuration settings for the bite opening articulation model factory.
    /// </summary>
    public interface IBiteOpeningArticulationModelFactoryConfigService
    {
        /// <summary>
        /// Gets the articulator-to-global rotation matrix.
        /// This matrix has the form:
        /// (Z'-axis, Y'-axis, X'-axis)^T * Id_4x4,
        /// where
        /// Z'-axis is the forward direction of the articulator.
        /// Y'-axis the left direction of the articulator.
        /// X'-axis the upward direction of the articulator.
        /// Id_4x4 is the identity matrix.
        /// Example : Articulator points towards negative Z-direction
        ///           Articulator has x-axis pointing upwards.
        ///           Articulator has y-axis pointing left w.r.t. its base.
        /// Matrix = -z 0 0 0
        ///          0 y 0 0
        ///          0 0 x 0
        ///          0 0 0 1
        /// </summary>
        Matrix4 GlobalArticulatorCoordinateSystem { get; }

        /// <summary>
        /// Gets the normal vector of the median plane in the articulator coordinate system.
        /// </summary>
        Vec3 ArticulatorMedianPlaneNormal { get; }

        /// <summary>
        /// Gets the default occlusal plane normal (dynamic scanners are currently used).
        /// </summary>
        Vec3 DefaultOcclusalPlaneNormal { get; }

        /// <summary>
        /// Gets the direction of the rotation axis hosting the hard needle in the articulator coordinate system.
        /// </summary>
        Vec3 RotationAxisDirection { get; }

        /// <summary>
        /// Gets the position of the rotation axis hosting the hard needle in the articulator coordinate system.
        /// </summary>
        Vec3 RotationAxisPosition { get; }

        /// <summary>
        /// Gets the initial hard needle tip position in the articulator coordinate system.
        /// </summary>
        Vec3 DefaultIncisalNeedleTipPosition { get; }
    }
}
