/*
 * Holds SolviZa's application settings as public fields and properties on top of
 * ApplicationSettingsProviderCAD, with the constructor supplying every default. Several defaults
 * compare CustomerID with zero once, while the object is being built. Directory properties are
 * derived either from the startup path or from override strings, and the override setters write
 * library paths into the base class and into DentalData.Config.ApplicationSettings. Some getters
 * compute their value on every access: the vendor name through reflection, the prosthetic
 * compatibility switch from the enabled library types, and the hidden sleeve list by splitting a
 * comma string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalData;

// ReSharper disable once CheckNamespace
namespace SolviZa
{
    // ReSharper disable once UnusedMember.Global
    [global::welnodor.GenerateXmlSerializerIncludeAttribute]
    public class ApplicationSettingsSolviZa : ApplicationSettingsProviderCAD
    {
        public ApplicationSettingsSolviZa()
        {
            SkinFile = @"generic\Theme_impedit.xaml";
            // With these six types enabled, DisableCompatibilityInProsthetic returns false even
            // though the constructor sets its backing field to true.
            EnabledImplantLibraryTypes = new ImplantLibraryTypeList
            {
                ImplantLibraryType.other,
                ImplantLibraryType.natural,
                ImplantLibraryType.mini,
                ImplantLibraryType.implantPlanning,
                ImplantLibraryType.zirconDisc,
                ImplantLibraryType.abutmentBlankHolderLibrary
            };
            // This writes the backing field directly. The public property's getter may still
            // override it, depending on EnabledImplantLibraryTypes.
            _DisableCompatibilityInProsthetic = true;
            OnlyAllowToLoadEnabledLibraryTypes = true;
            AskToUpgradeImplantForImplantPlanningLibrariesOnLoad = true;
            WarningsAsNotifications = true;
            VerbosityOnSave = ValidateResult.VerbosityLevel.ExtensionVerbose;
            VerbosityForValidationTools = ValidateResult.VerbosityLevel.Verbose;
            // HiddenSleevePropertiesList splits this text on commas only. The names must not
            // contain spaces around the commas, because the parts are not trimmed.
            HiddenSleeveProperties = "SleeveGlueChannelOffset,MinThicknessMeshFilename";
            // These CustomerID checks run only once, at construction. Changing CustomerID later
            // does not update ShowValidationTools, ShowDiffOptionOnSave, AllowMeasurementTool,
            // AllowPartInfoGenerator or AllowSceneAndFileDrop.
            ShowValidationTools = CustomerID == 0;
            ShowDiffOptionOnSave = CustomerID == 0;
            ShowDiffContextLines = 5;
            AxisAsymmetricWarnBeforeChange = AxisAsymmetricWarnBeforeChange.OnlyIfCritical;
            DefaultDrillMeshDummyFilenameFormat = @"_{KEYDIAM}_{KEYLEN}{DUPCOUNT}";
            AllowSectionalView = true;
            AllowMeasurementTool = CustomerID == 0;
            AllowPartInfoGenerator = CustomerID == 0;
            LoadDentalCADTranslations = true;
            // This resolves to the current user's desktop with "\SolviZa" appended, for example
            // "C:\Users\x\Desktop\SolviZa". The path is computed once, in the constructor.
            PathToStoreLibrariesForSubmitting = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) +
                                                Path.DirectorySeparatorChar + "SolviZa";
            AllowSceneAndFileDrop = CustomerID == 0;
            ImplantPreviewImageConnectionViewIsTopAligned = true;
            BoneLevelToCatalogOffsetHiddenIfUndefined = true;
            AbutmentAngulationTaperRestrictionHiddenIfUndefined = true;
            RegulatoryClearanceAndUnavailabilitySettingsHiddenAtTypeAndSubtypeLevelsIfUndefined = true;
            RegulatoryMarketClearanceList = "FDA";
            InvalidTextEntryWithMessageBoxOrJustToolTip = InvalidTextEntryWithMessageBoxOrJustToolTip.JustToolTip;
            PremillHideAdvancedPremillParametersIfUndefined = true;
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public string SkinFile;

        /// <summary>
        /// Assigning this public field directly skips the AppDirStaticOverride setter, so the
        /// implant library paths and LibraryFolderThrowOnDirectoryError stay unchanged.
        /// </summary>
        public string _AppDirStaticOverride;
        private string _AppDirStaticOverride2;

        public ImplantLibraryTypeList EnabledImplantLibraryTypes;

        private bool _DisableCompatibilityInProsthetic;

        public bool HideSleeveRelevantParameters;
        public bool OnlyAllowToLoadEnabledLibraryTypes;
        public bool ShowDRMName;
        public bool AlwaysDefineAxisAsymmetricOnCoordinateAxis;
        public bool AskToUpgradeImplantForImplantPlanningLibrariesOnLoad;
        public bool WarnIfCADProstheticLibraryHasMissingPartInfos;
        public bool WarningsAsNotifications;
        public bool VerboseErrorMessageOnSave;
        public ValidateResult.VerbosityLevel VerbosityOnSave;
        public ValidateResult.VerbosityLevel VerbosityForValidationTools;
        public bool ShowEditControlForObsoleteImplantDiameterForImplantForImplantPlanning;
        public bool ShowEditControlForObsoleteSupplierIconFilenameAndPreviewIconFilename;
        public bool AlwaysShowOEMSpecificParameters;

        #region Constants

        public override string VendorProductName
        {
            get
            {
                // GetField looks the field up by name at runtime. If ProductNameRestrictions has
                // no public field with that name, fi is null and the stored name is used.
                FieldInfo fi =typeof(ProductNameRestrictions).GetField("EnforcedProductNameSolviZa");
                if (fi != null)
                {
                    // GetValue is called with no instance, which reads the field as a static
                    // value.
                    object enforcedProductName = fi.GetValue(null);
                    if (enforcedProductName != null)
                    {
                        return enforcedProductName.ToString();
                    }
                }

                // This is reached when the field is missing or holds null.
                return _productname;
            }

            // The setter always stores the value. The getter still returns the enforced name
            // whenever one exists, so a value set here may never be visible.
            set => _productname = value;
        }

        public override string UserSettingsFileName => "usersettings-solviZa.xml";
        public string HiddenSleeveProperties;

        public bool ShowValidationTools;
        public bool ShowDiffOptionOnSave;
        public int ShowDiffContextLines;
        public AxisAsymmetricWarnBeforeChange AxisAsymmetricWarnBeforeChange;
        public string DefaultDrillMeshDummyFilenameFormat;
        public bool AllowSectionalView;
        public bool AllowMeasurementTool;
        public bool AllowPartInfoGenerator;

        public bool LoadDentalCADTranslations;
        public string PathToStoreLibrariesForSubmitting;
        public bool ShowStartupTime;
        public bool AllowSceneAndFileDrop;

        public bool ImplantPreviewImageConnectionViewIsTopAligned;
        public bool SecondaryCompatabilityAvailableForImplants;
        public bool BoneLevelToCatalogOffsetHiddenIfUndefined;
        public bool AbutmentAngulationTaperRestrictionHiddenIfUndefined;
        public bool RegulatoryClearanceAndUnavailabilitySettingsHiddenAtTypeAndSubtypeLevelsIfUndefined;
        public string RegulatoryMarketClearanceList;

        public InvalidTextEntryWithMessageBoxOrJustToolTip InvalidTextEntryWithMessageBoxOrJustToolTip;
        public bool PremillHideAdvancedPremillParametersIfUndefined;


        /// <summary>
        /// This is recomputed on each access from the inherited UserSettingsStorageDir, so it
        /// follows any later change to that directory.
        /// </summary>
        public string PathToImplantConnectionIDs => Path.Combine(UserSettingsStorageDir, ImplantConnectionIDsFileName);
        public string ImplantConnectionIDsFileName => "ImplantConnectionIDs.xml";

        #endregion
        #region for simple usage without running the settings dialog

        public string AppDirStaticOverride
        {
            get { return _AppDirStaticOverride; }
            set
            {
                // The global setting and this instance's ImplantLibDir both get
                // value\library\implant. A null value makes Path.Combine throw before anything is
                // stored.
                DentalData.Config.ApplicationSettings.ImplantLibDir = Path.Combine(value, "library", "implant");
                LibraryFolderThrowOnDirectoryError = false;

                ImplantLibDir = Path.Combine(value, "library", "implant");
                _AppDirStaticOverride = value;
            }
        }
        public string AppDirStaticOverride2
        {
            get { return _AppDirStaticOverride2; }
            set
            {
                // Unlike AppDirStaticOverride, the value is stored first and the surgical guide
                // path is derived afterwards, as value\library\surgicalguide.
                _AppDirStaticOverride2 = value;

                SurgicalGuideLibDirStaticOverride = Path.Combine(value, "library", "surgicalguide");
            }
        }
        /// <summary>
        /// directory of this assembly, without Release etc.
        /// </summary>
        /// 
        public string AppDirBasedOnStartUpPath
        {
            get
            {
                string result = Application.StartupPath;
                var modes = new[]
                {
                    "ReleaseWithDentalBase64",
                    "DebugWithDentalBase64",
                    "Debug",
                    "Release",
                    "DebugWithDentalBase",
                    "ReleaseWithDentalBase",
                    "Release64",
                    "Debug64",
                    "x64",
                    "bin"
                };

                // Suffixes are tested in list order, and each match is cut from the path. For
                // example, C:\App\bin\Release first loses \Release and then \bin, giving C:\App.
                // C:\App\Release\bin only loses \bin, because "Release" was already tested before
                // "bin" exposed it, so the result is C:\App\Release.
                foreach (var m in modes)
                {
                    string condition = @"\" + m;
                    // The leading backslash stops partial names from matching. For example, a path
                    // ending in \Release64 does not match "Release", but it is later cut by
                    // "Release64".
                    if (result.EndsWith(condition))
                    {
                        int ind = result.LastIndexOf(condition);
                        // Because EndsWith already matched, LastIndexOf finds the trailing
                        // occurrence, and Remove drops it through to the end of the string.
                        result = result.Remove(ind);
                    }

                }

                return result;
            }

        }

        /// <summary>
        /// Built from the startup path on each access, using hard-coded backslash separators.
        /// </summary>
        public string SkinDir => AppDirBasedOnStartUpPath + @"\" + @"skins";

        /// <summary>
        /// For example, with an application directory of C:\App this gives
        /// C:\App\skins\generic\Common\Brushes\MaterialDesign\Theme.
        /// </summary>
        public string ThemeDir => SkinDir + @"\generic\" + @"Common\Brushes\MaterialDesign\Theme";

        public bool DisableCompatibilityInProsthetic
        {
            get
            {
                // only disable compatibility UI if no other implant library than type "other" is availible
                if (EnabledImplantLibraryTypes.Count > 1 ||
                    (EnabledImplantLibraryTypes.Count == 1 && EnabledImplantLibraryTypes[0] != ImplantLibraryType.other))
                {
                    return false;
                }

                // The stored flag only matters when the list is empty or holds just the "other"
                // type.
                return _DisableCompatibilityInProsthetic;
            }
            set => _DisableCompatibilityInProsthetic = value;
        }

        public string CreateNewWithDRMName { get; set; }

        /// <summary>
        /// With the constructor default, this yields SleeveGlueChannelOffset and
        /// MinThicknessMeshFilename. An empty string yields one empty entry.
        /// </summary>
        public IEnumerable<string> HiddenSleevePropertiesList => HiddenSleeveProperties.Split(',');
    }
    #endregion

    /// <summary>
    /// The constructor sets the field of the same name to OnlyIfCritical.
    /// </summary>
    public enum AxisAsymmetricWarnBeforeChange
    {
        Always, OnlyIfCritical, Never
    }

    /// <summary>
    /// The constructor selects JustToolTip for the field of the same name.
    /// </summary>
    public enum InvalidTextEntryWithMessageBoxOrJustToolTip
    {
        MessageBox, JustToolTip
    }
}
