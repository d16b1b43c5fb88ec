/*
 * Declares settings for automatic articulator registration: tooth bow file paths, fixed Matrix4
 * transforms into articulator space, part types for alignment, debug visualization switches,
 * regression plane options and limits for adjusting the anterior position.
 */
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors.Models.Interface.Articulator
{
    public interface IArticulatorAutoRegistrationConfigService
    {
        /// <summary>
        /// Being const on the interface, it is implicitly static and read as
        /// IArticulatorAutoRegistrationConfigService.LibraryPartMatrixMetaKey without any
        /// implementation.
        /// </summary>
        public const string LibraryPartMatrixMetaKey = "LoadSingleTooth_MatrixUsedForArticulator";

        string LowerToothBowFilePath { get; }
        string UpperToothBowFilePath { get; }
        Matrix4 UpperToothBowToArticulator { get; }
        /// <summary>
        /// Upper and lower transforms are separate values; nothing here requires them to be
        /// related.
        /// </summary>
        Matrix4 LowerToothBowToArticulator { get; }
        Matrix4 TransformationToArticulatorPlaneArtex { get; }
        ToothPartTypeCollection PartTypesToConsiderForAlignment { get; }
        bool AdjustAnteriorPositionCloselyToIncisalGuidePin { get; }
        bool ShowRegistrationDataDebugVisualization { get; }
        bool ShowToothBowDebugVisualization { get; }
        /// <summary>
        /// In milliseconds.
        /// </summary>
        int ToothBowDebugVisualizationTime { get; }
        bool ShowToothBowDebugVisualization_UpdateToothBowWithCalculatedValues { get; }

        bool UseRegressionPlane { get; }
        /// <summary>
        /// An int count; the type does not exclude zero or negative values.
        /// </summary>
        int UseOcclusalAxesAdditionallyFromCount { get; }
        bool UseRegressionPlane_OrthogonalizeMesialAxes { get; }


        Vec3 IncisalNeedleLocation { get; }

        double AdjustAnteriorPositionCloselyToIncisalGuidePin_MaxRayDistance { get; }

        /// <summary>
        /// Neither distance states a unit; the only unit given in this interface is the
        /// milliseconds on ToothBowDebugVisualizationTime.
        /// </summary>
        double AdjustAnteriorPositionCloselyToIncisalGuidePin_MaxDistance { get; }
    }
}
