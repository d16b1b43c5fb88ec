/*
 * Supplies the settings the automatic articulator alignment reads: debug switches and alignment
 * options taken from the CAD application settings, fixed distances, the incisal needle location,
 * three fixed placement matrices, and the upper and lower tooth bow XML paths. Each tooth bow path
 * prefers the AutoArticulator metadata file under the library directory and falls back to the
 * generic file when the first one is absent. Every property is computed when read, so settings
 * changes and files added or removed show up on the next access.
 */
using DentalConfig.Services.FileSystem;
using DentalData;
using DentalProcessors.Models.Interface.Articulator;

namespace DentalProcessors.Models.Articulator
{
    internal class ArticulatorAutoRegistrationConfigService : IArticulatorAutoRegistrationConfigService
    {
        private readonly IFileSystemService _fileSystemService;
        private readonly ApplicationSettingsProviderCAD _settings;

        /// <summary>
        /// The parameters have the same names as the fields, so the fields must be assigned through
        /// this; without it each parameter would be assigned to itself and the fields would stay
        /// null.
        /// </summary>
        public ArticulatorAutoRegistrationConfigService(IFileSystemService _fileSystemService, ApplicationSettingsProviderCAD _settings)
        {
            this._fileSystemService = _fileSystemService;
            this._settings = _settings;
        }

        /// <summary>
        /// Turns on when either the general auto articulator debug switch or the tooth bow switch
        /// is set.
        /// </summary>
        public bool ShowToothBowDebugVisualization => _settings.DebugAutoArticulator || _settings.DebugShowToothBowInAutoArticulator;
        public bool ShowToothBowDebugVisualization_UpdateToothBowWithCalculatedValues => _settings.DebugShowToothBowInAutoArticulator_UpdateValues;
        public int ToothBowDebugVisualizationTime => _settings.DebugShowToothBowInAutoArticulatorTime;
        public bool ShowRegistrationDataDebugVisualization => _settings.DebugAutoArticulator || _settings.DebugShowDataInAutoArticulator;
        public bool AdjustAnteriorPositionCloselyToIncisalGuidePin => _settings.AutoArticulatorAdjustAnteriorPositionCloselyToIncisalGuidePin;
        /// <summary>
        /// Fixed values that no setting can change.
        /// </summary>
        public double AdjustAnteriorPositionCloselyToIncisalGuidePin_MaxDistance => 10;
        public double AdjustAnteriorPositionCloselyToIncisalGuidePin_MaxRayDistance => 15;
        public ToothPartTypeCollection PartTypesToConsiderForAlignment => ToothPartTypeCollection.PartTypesToConsiderForArticulatorAutoAlignment;
        public DentalBaseDotNet.Matrix4 UpperToothBowToArticulator => _upperToothBowToArticulator;
        public DentalBaseDotNet.Matrix4 LowerToothBowToArticulator => _lowerToothBowToArticulator;
        public DentalBaseDotNet.Matrix4 TransformationToArticulatorPlaneArtex => _transformationToArticulatorPlaneArtex;
        /// <summary>
        /// Each read returns a new vector; x 30 and z 19 match the offset rows of the three
        /// matrices below.
        /// </summary>
        public DentalBaseDotNet.Vec3 IncisalNeedleLocation => new(30, 5, 19);
        public string UpperToothBowFilePath
        {
            get
            {
                // Exists is asked on every read and nothing is cached, so a file added or removed
                // at runtime changes the returned path.
                if (!_fileSystemService.Exists(AutoArticulatorUpperToothBowFilePath))
                {
                    return GenericUpperToothBowFilePath;
                }
                return AutoArticulatorUpperToothBowFilePath;
            }
        }    
        public string LowerToothBowFilePath
        {
            get
            {
                if (!_fileSystemService.Exists(AutoArticulatorLowerToothBowFilePath))
                {
                    return GenericLowerToothBowFilePath;
                }
                return AutoArticulatorLowerToothBowFilePath;
            }
        }
        /// <summary>
        /// Each relative path is joined onto LibDir again on every access.
        /// </summary>
        private string AutoArticulatorUpperToothBowFilePath => _fileSystemService.JoinPaths(_settings.LibDir, @"metadata\AutoArticulator\upperjaw.xml");
        private string AutoArticulatorLowerToothBowFilePath => _fileSystemService.JoinPaths(_settings.LibDir, @"metadata\AutoArticulator\lowerjaw.xml");
        private string GenericUpperToothBowFilePath => _fileSystemService.JoinPaths(_settings.LibDir, @"metadata\generic\upperjaw.xml");
        private string GenericLowerToothBowFilePath => _fileSystemService.JoinPaths(_settings.LibDir, @"metadata\generic\lowerjaw.xml");
        public bool UseRegressionPlane => _settings.ArticulatorAutoAlignmentUseRegressionPlane;
        public bool UseRegressionPlane_OrthogonalizeMesialAxes => _settings.ArticulatorAutoAlignmentUseRegressionPlane_OrthogonalizeMesialAxes;
        public int UseOcclusalAxesAdditionallyFromCount => _settings.ArticulatorAutoAlignment_UseOcclusalAxesAdditionallyFromCount;

        /// <summary>
        /// Negating x and z gives determinant 1, a 180 degree turn about the y axis, so the upper
        /// bow is flipped relative to the lower one; the last row holds the offset (30, -31, 19).
        /// </summary>
        private static readonly DentalBaseDotNet.Matrix4 _upperToothBowToArticulator = new(-1, 0, 0, 0,
                                                                                           0, 1, 0, 0,
                                                                                           0, 0, -1, 0,
                                                                                           30, -31, 19, 1);

        /// <summary>
        /// The rotation part is the identity and the last row is the same (30, -31, 19), so the
        /// upper and lower bows differ only by the flip above.
        /// </summary>
        private static readonly DentalBaseDotNet.Matrix4 _lowerToothBowToArticulator = new(1, 0, 0, 0,
                                                                                           0, 1, 0, 0,
                                                                                           0, 0, 1, 0,
                                                                                           30, -31, 19, 1);

        /// <summary>
        /// Also an identity rotation, but the y offset of -33.5 sits 2.5 below the -31 of the tooth
        /// bow matrices.
        /// </summary>
        private static readonly DentalBaseDotNet.Matrix4 _transformationToArticulatorPlaneArtex = new(1, 0, 0, 0,
                                                                                                      0, 1, 0, 0,
                                                                                                      0, 0, 1, 0,
                                                                                                      30, -33.5, 19, 1);         
    }
}
