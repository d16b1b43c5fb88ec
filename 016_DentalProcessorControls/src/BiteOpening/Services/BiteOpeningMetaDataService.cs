/*
 * Stores bite-opening state as named mesh data entries on a ToothPart and reads it back. SaveData
 * checks the whole state first and then writes the jaw selection mode, the lower and upper
 * translation and rotation values, the denture placement backup and the rotation axis. LoadData
 * reads the same keys and returns null, rather than throwing, whenever the entries are missing,
 * undefined or invalid. The key strings are the only link between saving and loading, so both
 * methods must use the same names and the same flags. One shared instance is reached through
 * DefaultInstance.
 */
using System;

using DentalBaseDotNet;
using DentalConfig;

using DentalData;
using DentalData.Services;

namespace DentalProcessorControls.BiteOpening.Services
{
    /// <summary>
    /// This object provides means to manage BiteOpening Meta Data encoded in a <see cref="ToothPart"/> object.
    /// </summary>
    public class BiteOpeningMetaDataService : IBiteOpeningMetaDataService
    {
        /// <inheritdoc cref="IBiteOpeningMetaDataService.DefaultInstance"/>
        public static BiteOpeningMetaDataService DefaultInstance => m_DefaultInstance;
        // ReSharper disable once InconsistentNaming
        private static readonly BiteOpeningMetaDataService m_DefaultInstance = new BiteOpeningMetaDataService();

        static BiteOpeningMetaDataService()
        {
            m_DefaultInstance = new BiteOpeningMetaDataService();
        }

        /// <summary>
        /// Keys are the class name followed by a suffix, e.g.
        /// "BiteOpeningMetaDataServiceCurrentTranslationValueLower". Because nameof is used,
        /// renaming the class changes every key, and values stored under the old names would no
        /// longer be found.
        /// </summary>
        private readonly string _Name_CurrentTranslationValueLower = $"{nameof(BiteOpeningMetaDataService)}CurrentTranslationValueLower";

        private readonly string _Name_CurrentTranslationValueUpper = $"{nameof(BiteOpeningMetaDataService)}CurrentTranslationValueUpper";
        private readonly string _Name_CurrentRotationValueLower = $"{nameof(BiteOpeningMetaDataService)}CurrentRotationValueLower";
        private readonly string _Name_CurrentRotationValueUpper = $"{nameof(BiteOpeningMetaDataService)}CurrentRotationValueUpper";

        private readonly string _Name_JawSelectionMode =    $"{nameof(BiteOpeningMetaDataService)}JawSelectionMode";
        /// <summary>
        /// Placement keys also embed the metadata type name, e.g.
        /// "BiteOpeningMetaDataServiceDenturePlacementCoordinatesMetaDataIncisal".
        /// </summary>
        private readonly string _Name_Incisal =             $"{nameof(BiteOpeningMetaDataService)}{nameof(DenturePlacementCoordinatesMetaData)}Incisal";
        private readonly string _Name_OccPlaneNormal =      $"{nameof(BiteOpeningMetaDataService)}{nameof(DenturePlacementCoordinatesMetaData)}OccPlaneNormal";
        private readonly string _Name_MedianPlaneNormal =   $"{nameof(BiteOpeningMetaDataService)}{nameof(DenturePlacementCoordinatesMetaData)}MedianPlaneNormal";
        private readonly string _Name_ArticulatorName =     $"{nameof(BiteOpeningMetaDataService)}{nameof(DenturePlacementCoordinatesMetaData)}ArticulatorName";
        
        /// <summary>
        /// The stored suffix is "RotationAxisNormal" even though the value is the axis direction;
        /// changing the suffix would leave previously stored axes unreadable.
        /// </summary>
        private readonly string _Name_RotationAxisDirection = $"{nameof(BiteOpeningMetaDataService)}{nameof(DenturePlacementCoordinatesMetaData)}RotationAxisNormal";
        private readonly string _Name_RotationAxisPoint = $"{nameof(BiteOpeningMetaDataService)}{nameof(DenturePlacementCoordinatesMetaData)}RotationAxisPoint";

        /// <summary>
        /// Ctor of a Singleton.
        /// </summary>
        private BiteOpeningMetaDataService()
        { }

        /// <inheritdoc cref="IBiteOpeningMetaDataService.LoadData"/>
        public BiteOpeningMetaData LoadData(ToothPart toothPartForStorage)
        {
            // A null tooth part throws; missing entries on a valid part only lead to a null
            // result.
            System.ArgumentNullException.ThrowIfNull(toothPartForStorage, nameof(toothPartForStorage));

            // Each getter returns a nullable value, and a null here is treated as "not stored".
            double? localCurrentTranslationValueLower = toothPartForStorage.GetMeshData_Double(_Name_CurrentTranslationValueLower);
            double? localCurrentTranslationValueUpper = toothPartForStorage.GetMeshData_Double(_Name_CurrentTranslationValueUpper);

            double? localCurrentRotationValueLower = toothPartForStorage.GetMeshData_Double(_Name_CurrentRotationValueLower);
            double? localCurrentRotationValueUpper = toothPartForStorage.GetMeshData_Double(_Name_CurrentRotationValueUpper);


            int? localJawSelectionMode = toothPartForStorage.GetMeshData_Int(_Name_JawSelectionMode);

            // The boolean arguments match those passed to the matching setters in SaveData, and
            // the two must be kept in sync.
            Vec3? localIncisal = toothPartForStorage.GetMeshData_Point(_Name_Incisal, true);
            Vec3? localOccPlaneNormal = toothPartForStorage.GetMeshData_Direction(_Name_OccPlaneNormal, true);
            Vec3? localMedianPlaneNormal = toothPartForStorage.GetMeshData_Direction(_Name_MedianPlaneNormal, true);
            string localArticulatorName = toothPartForStorage.GetMeshData_String(_Name_ArticulatorName);

            Vec3? localRotationAxisPoint = toothPartForStorage.GetMeshData_Point(_Name_RotationAxisPoint, true);
            Vec3? localRotationAxisDirection = toothPartForStorage.GetMeshData_Direction(_Name_RotationAxisDirection, true);




            // Returns null when the mode is absent or not a defined JawSelectionMode, or when the
            // axis direction or point is absent, NaN, infinite or (for the direction) zero. Absent
            // vectors default to Vec3.NaN, so they fail the same check as stored NaN values.
            if (localJawSelectionMode is not int i_localJawSelectionMode
                || !Enum.IsDefined(typeof(JawSelectionMode),
                    i_localJawSelectionMode)
                || localRotationAxisDirection.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity
                || localRotationAxisDirection.GetValueOrDefault(Vec3.NaN).isZeroVector
                || localRotationAxisPoint.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity
                )
                return null;


            // None is a defined enum value, but it carries no opening state.
            var mode = (JawSelectionMode)i_localJawSelectionMode;
            // A stored None passes the enum check but still yields null.
            if (mode == JawSelectionMode.None)
                return null;

            // The placement values are not checked here: missing vectors become Vec3.NaN and the
            // name may be null. BiteOpeningModelFactoryService compares them against the current
            // placement before reusing the data.
            var meta = new DenturePlacementCoordinatesMetaData(
                localIncisal.GetValueOrDefault(Vec3.NaN),
                localOccPlaneNormal.GetValueOrDefault(Vec3.NaN),
                localMedianPlaneNormal.GetValueOrDefault(Vec3.NaN),
                localArticulatorName
                );

            // Lower needs only the lower values, Upper only the upper ones, and Both needs all
            // four. For example, Upper with an upper translation of 2.5 and an upper rotation of 3
            // but no lower entries still loads, with the lower values reported as 0.
            bool loadedValuesForLowerOnly = mode == JawSelectionMode.Lower && localCurrentRotationValueLower.HasValue && localCurrentTranslationValueLower.HasValue;
            bool loadedValuesForUpperOnly = mode == JawSelectionMode.Upper && localCurrentRotationValueUpper.HasValue && localCurrentTranslationValueUpper.HasValue;
            bool loadedValuesForBoth = mode == JawSelectionMode.Both &&
                                        localCurrentRotationValueLower.HasValue && localCurrentRotationValueUpper.HasValue &&
                                        localCurrentTranslationValueLower.HasValue && localCurrentTranslationValueUpper.HasValue;
            if (loadedValuesForLowerOnly || loadedValuesForUpperOnly || loadedValuesForBoth)
            {
                return new BiteOpeningMetaData(mode,
                    localCurrentTranslationValueLower.GetValueOrDefault(0d),
                    localCurrentTranslationValueUpper.GetValueOrDefault(0d),
                    localCurrentRotationValueLower.GetValueOrDefault(0d),
                    localCurrentRotationValueUpper.GetValueOrDefault(0d),
                    meta,
                    localRotationAxisDirection.GetValueOrDefault(Vec3.NaN),
                    localRotationAxisPoint.GetValueOrDefault(Vec3.NaN)
                );
            }


            // Reached when the values required by the mode are missing.
            return null;
        }

        /// <inheritdoc cref="IBiteOpeningMetaDataService.SaveData"/>
        public void SaveData(ToothPart toothPartForStorage, BiteOpeningMetaData data)
        {
            // Both arguments are required; nothing is written if either one is null.
            System.ArgumentNullException.ThrowIfNull(toothPartForStorage, nameof(toothPartForStorage));
            System.ArgumentNullException.ThrowIfNull(data, nameof(data));

            // Every check runs before the first write, so rejected data leaves the tooth part
            // unchanged. The rotation axis is checked against the same rules that LoadData
            // applies.
            if (data.SelectionMode == JawSelectionMode.None ||
                double.IsNaN(data.CurrentTranslationValueUpper) || double.IsNaN(data.CurrentTranslationValueLower) ||
                double.IsNaN(data.CurrentRotationValueUpper) || double.IsNaN(data.CurrentRotationValueLower) ||
                data.DenturePlacementBackup == null ||
                data.RotationAxisDirection.isNaN_Or_Infinity || data.RotationAxisDirection.isZeroVector ||
                data.RotationAxisPoint.isNaN_Or_Infinity)
            {
                throw new ArgumentException("data is corrupt");
            }

            // In Both mode the lower and upper values must be exactly equal. For example,
            // translations of 2.0 and 2.0000001 are rejected.
            if (data.SelectionMode == JawSelectionMode.Both)
            {
                if ((data.CurrentTranslationValueLower != data.CurrentTranslationValueUpper) ||
                    (data.CurrentRotationValueLower != data.CurrentRotationValueUpper))
                {
                    throw new ArgumentException("values in data are contradictive!");
                }
            }

            // All four values are written whatever the mode, so LoadData finds the ones it
            // requires for any of the three modes.
            toothPartForStorage.SetMeshData_Int(_Name_JawSelectionMode, (int)data.SelectionMode);

            toothPartForStorage.SetMeshData_Double(_Name_CurrentTranslationValueLower, data.CurrentTranslationValueLower);
            toothPartForStorage.SetMeshData_Double(_Name_CurrentTranslationValueUpper, data.CurrentTranslationValueUpper);

            toothPartForStorage.SetMeshData_Double(_Name_CurrentRotationValueLower, data.CurrentRotationValueLower);
            toothPartForStorage.SetMeshData_Double(_Name_CurrentRotationValueUpper, data.CurrentRotationValueUpper);

            // The backup placement is stored so that a later load can tell whether the jaw's
            // placement has changed since this save.
            toothPartForStorage.SetMeshData_Point(_Name_Incisal, data.DenturePlacementBackup.IncisalPoint, true);
            toothPartForStorage.SetMeshData_Direction(_Name_OccPlaneNormal, data.DenturePlacementBackup.OcclusalPlaneNormal, true, true);
            toothPartForStorage.SetMeshData_Direction(_Name_MedianPlaneNormal, data.DenturePlacementBackup.MedianPlaneNormal, true, true);
            toothPartForStorage.SetMeshData_String(_Name_ArticulatorName, data.DenturePlacementBackup.ArticulatorFolderName);

            // The axis is written under the same keys and flags that LoadData reads and checks.
            toothPartForStorage.SetMeshData_Direction(_Name_RotationAxisDirection, data.RotationAxisDirection, true, true);
            toothPartForStorage.SetMeshData_Point(_Name_RotationAxisPoint, data.RotationAxisPoint, true);
        }
    }
}
