/*
 * Supplies fixed reference geometry for the articulation model. A global articulator coordinate
 * system is built from the unit X, Y and Z axes and a hard-coded origin. The median plane normal
 * and rotation axis direction are read from its row 0 and the rotation axis position from its row
 * 3. A fixed +Z default occlusal normal and a hard-coded default needle tip position serve as the
 * fallback model. The private constructor and the lazily created DefaultInstance keep a single
 * shared object.
 */
using DentalBaseDotNet;

namespace DentalProcessorControls.BiteOpening.Services
{
    /// <summary>
    /// This object holds limited, partly hard-coded, definitions of the canonical (default) architecture of the Welnodor CAD-world.
    /// </summary>
    public class BiteOpeningArticulationModelFactoryConfigService : IBiteOpeningArticulationModelFactoryConfigService
    {
        /// <summary>
        /// Ctor of a Singleton.
        /// </summary>
        private BiteOpeningArticulationModelFactoryConfigService() { }

        /// <summary>
        /// Created on the first DefaultInstance access and reused afterwards.
        /// </summary>
        private static BiteOpeningArticulationModelFactoryConfigService _defaultInstance;

        /// <inheritdoc cref="IBiteOpeningArticulationModelFactoryConfigService.DefaultInstance"/>
        public static BiteOpeningArticulationModelFactoryConfigService DefaultInstance
            => _defaultInstance ?? (_defaultInstance = new BiteOpeningArticulationModelFactoryConfigService());

        /// <inheritdoc cref="IBiteOpeningArticulationModelFactoryConfigService.GlobalArticulatorCoordinateSystem"/>
        public Matrix4 GlobalArticulatorCoordinateSystem
        {
            // The matrix is rebuilt on every access, and each derived property reads this getter
            // again, so nothing is cached.
            get
            {
                // ArticulatorMedianPlaneNormal and RotationAxisDirection both read row 0 of this
                // matrix, so they are always the same vector; changing the axes here changes both.
                return Matrix4.TransformationToCoordinateSystem(Vec3.AxisX, Vec3.AxisY, Vec3.AxisZ,
                    new Vec3(30, -80, 60));
            }
        }

        /// <inheritdoc cref="IBiteOpeningArticulationModelFactoryConfigService.ArticulatorMedianPlaneNormal"/>
        public Vec3 ArticulatorMedianPlaneNormal => GlobalArticulatorCoordinateSystem.GetRow3(0);

        /// <inheritdoc cref="IBiteOpeningArticulationModelFactoryConfigService.DefaultOcclusalPlaneNormal"/>
        public Vec3 DefaultOcclusalPlaneNormal => Vec3.AxisZ;

        /// <inheritdoc cref="IBiteOpeningArticulationModelFactoryConfigService.RotationAxisDirection"/>
        public Vec3 RotationAxisDirection => GlobalArticulatorCoordinateSystem.GetRow3(0);

        /// <inheritdoc cref="IBiteOpeningArticulationModelFactoryConfigService.RotationAxisPosition"/>
        public Vec3 RotationAxisPosition => GlobalArticulatorCoordinateSystem.GetRow3(3);

        /// <inheritdoc cref="IBiteOpeningArticulationModelFactoryConfigService.DefaultIncisalNeedleTipPosition"/>
        public Vec3 DefaultIncisalNeedleTipPosition => new Vec3(30, 13.5, 34.5);
    }
}
