/*
 * Holds the settings for handing dental parts to a 3D printer, and reads the build's origin from
 * BuildInfo.BuildSystemString. Field initializers and the constructor set the defaults: STL
 * output, a pattern that marks materials as unfit for printing, and the part types and sources
 * exempt from that pattern. Paths such as the material mapping file and the project folder are
 * worked out on each read from ConfigDir, PrinterManufacturerId and the command line. Static
 * properties sort a build into one of four kinds (no build system, release, test or trunk), and
 * the version tag and the internal-version flag are built from those kinds.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SylaNex.DentalObjects.InterOp.SolverenFormats;
using welnodor;
using DentalConfig;

#endregion

namespace ZendeNo.InterOp._FENDELOR
{
    [GenerateXmlSerializerInclude]
    public class ApplicationSettingsInterOp3DS : ApplicationSettingsProviderBase
    {
        /// <summary>
        /// Matches, for example, "welnodor-AB12-trunk" without regard to case.
        /// </summary>
        private static readonly Regex _TRUNK_REGEX
                = new Regex(@"welnodor\-[A-Z0-9]+\-trunk", RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches, for example, "welnodor-AB12v3m2-rel" without regard to case, capturing major 3
        /// and minor 2.
        /// </summary>
        private static readonly Regex _RELEASE_REGEX
                = new Regex(@"welnodor\-[A-Z0-9]+v(?<major>[0-9]+)m(?<minor>[0-9]+)\-rel", RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches "-rev_" anywhere in the string, in any case; a string such as "x-REV_7" counts
        /// as a test build.
        /// </summary>
        private static readonly Regex _REVIEW_REGEX
                = new Regex(@"\-rev_\s*",
                        RegexOptions.IgnoreCase);

        public bool NoSkin;
        public bool LoadBaseSkin;
        public bool HideWindowChromeCaption;
        public bool DebugAllowSkinReloading;
        public bool UseFirstAvailableMaterialIfMappingIsMissing = true;
        public bool UseFirstAvailableMaterialShadeIfMappingIsMissing = true;
        public bool UseFirstAvailableMaterialShadeWhenMaterialChanged = true;
        public string MaterialNotSuitableForPrintingByDefaultRegex;
        public bool AutoSelectPartsBasedOnFirstCompletePart = true;
        public bool WarnUserAndForbidSelectionIfPartDataAreIncomplete = true;
        public bool HidePrototypeWarning;

        private string _vendorProductName;
        public List<PartType> PartTypeIgnoreMaterialNotSuitableForPrintingByDefaultRegex = new List<PartType>();
        public List<ZendeNo.InterOp._FENDELOR.ViewModel.PartSource> PartSourceIgnoreMaterialNotSuitableForPrintingByDefaultRegex = new List<ZendeNo.InterOp._FENDELOR.ViewModel.PartSource>();
        public bool SetPrinterExecutableWorkingDirToExeLocation = true;

        private string _skinFile = "Main.xaml";

        /// <summary>
        /// The user file name and folder are set here, before any user settings are stored.
        /// </summary>
        public ApplicationSettingsInterOp3DS()
        {
            UserSettingsFileName = "Settings.User.xml";
            // The user's file sits beside the shipped settings, as in the suite's other programs.
            UserSettingsStorageDir = ConfigDir;

            OutputFormat = "STL";
            // No IgnoreCase option is given, so only "NOT" in capitals matches, while each \s+
            // accepts any run of whitespace: "NOT  suitable for 3D Print" matches, "not suitable
            // for 3D Print" does not.
            MaterialNotSuitableForPrintingByDefaultRegex = @"NOT\s+suitable\s+for\s+3D\s+Print";
            // These two lists replace the empty lists made by the field initializers, so the
            // defaults exempt Special parts and the three listed sources from the pattern.
            PartTypeIgnoreMaterialNotSuitableForPrintingByDefaultRegex = new List<PartType>()
                                                                               {
                                                                                   PartType.Special
                                                                               };
            PartSourceIgnoreMaterialNotSuitableForPrintingByDefaultRegex = new List<ZendeNo.InterOp._FENDELOR.ViewModel.PartSource>()
                                                                               {
                                                                                   ZendeNo.InterOp._FENDELOR.ViewModel.PartSource.GuideCreator,
                                                                                   ZendeNo.InterOp._FENDELOR.ViewModel.PartSource.ModelCreator,
                                                                                   ZendeNo.InterOp._FENDELOR.ViewModel.PartSource.PartialCAD
                                                                               };
        }

        /// <summary>
        /// Gets or sets the name of the skin file.
        /// </summary>
        /// <value>The name of the skin file.</value>
        public string SkinFile
        {
            get { return _skinFile; }
            set { _skinFile = value; }
        }

        /// <summary>
        /// Language lookups use this fixed id, whatever VendorProductName returns.
        /// </summary>
        protected override string GetProductIdentifierForLanguageLookup()
        {
            return "TransferTo3DPrinter";
        }

        public string MaterialMappingFile
        {
            get
            {
                // With PrinterManufacturerId "XYZ", this gives ConfigDir\LIM_MAPPING_FENDELOR_XYZ.xml.
                // When the id is null, it gives "LIM_MAPPING_FENDELOR_.xml".
                return Path.Combine
                        (ConfigDir,
                         String.Format("LIM_MAPPING_FENDELOR_{0}.xml", PrinterManufacturerId));
            }
        }

        public string PrinterManufacturerId { get; set; }

        /// <summary>
        /// The project folder named on the command line, else the working folder. A trailing separator is dropped,
        /// so "Case_1/" gives the folder Case_1 and the project id "Case_1".
        /// </summary>
        public string ProjectDir => Path.TrimEndingDirectorySeparator(Path.GetFullPath(CommandLineFiles.FirstOrDefault() ?? "."));

        public string ProjectId => Path.GetFileName(ProjectDir);

        /// <summary>
        /// A flag that indicates whether all printer models should be used for the printer model selection.
        /// </summary>
        /// <value><c>true</c> if debugging is active and all printer models are to be considered; otherwise, <c>false</c>.</value>
        public bool DebugPrinterModelSelection { get; set; }

        /// <summary>
        /// A flag that indicates whether the *.3dxi export is allowed when no suitable printer model is found.
        /// </summary>
        /// <value><c>true</c> if debugging is active and *.3dxi export should be allowed; otherwise, <c>false</c>.</value>
        public bool Suppress3dxiExportWarningWhenPrinterIsMissing { get; set; }

        public string OutputFormat { get; set; }

        public string InternalOrPrototypeVersionTagDefault
        {
            get
            {
                // The order of the checks matters: a string that matches both the release and the
                // test patterns gets the released tag here.
                if (IsBuildWithoutBuildSystem)
                    return "_(PROTOTYPE_VERSION_BUILD)_";
                if (IsBuildFromReleaseBranch)
                    return "_(RELEASED_VERSION_BUILD)_";
                if (IsBuildFromTestBranch)
                    return "welnodor_REVIEW_VERSION!_(build)_";
                return "_(BRANCH_VERSION_BUILD_requires_clean_run_after_build!)_";
            }
        }

        public static bool IsBuildFromReleaseBranch
        {
            get
            {
                // A build counts as a release when it has a build system and either the string
                // matches _RELEASE_REGEX or it contains "-TransferTo3DPrinter-release/"; the major
                // and minor groups are not read.
                return !IsBuildWithoutBuildSystem
                       && (_RELEASE_REGEX.IsMatch(BuildInfo.BuildSystemString)
                           || BuildInfo.BuildSystemString.Contains("-TransferTo3DPrinter-release/"));
            }
        }

        public static bool IsBuildFromTestBranch
        {
            get
            {
                // Same shape as the release test: "a-TransferTo3DPrinter-test/9" has a dash and
                // contains the test path, so it is a test build.
                return !IsBuildWithoutBuildSystem
                       && (_REVIEW_REGEX.IsMatch(BuildInfo.BuildSystemString)
                           || BuildInfo.BuildSystemString.Contains("-TransferTo3DPrinter-test/"));
            }
        }

        public override string VendorProductName
        {
            get
            {
                // An empty or null stored name counts as unset, so with PrinterManufacturerId
                // "XYZ" this returns "XYZ print job", and with no id it returns "STL".
                if (!string.IsNullOrEmpty(_vendorProductName))
                    return _vendorProductName;
                if (!string.IsNullOrEmpty(PrinterManufacturerId))
                    return String.Format("{0} print job", PrinterManufacturerId);
                return "STL";
            }
            set { _vendorProductName = value; }
        }
        
        /// <summary>
        /// The default path holds the %programfiles% environment variable rather than a fixed
        /// drive.
        /// </summary>
        private string _zendenoSoftwareExecutable = @"%programfiles%\3D Systems\Cubify Software Suite\Design.exe";

        [ExpandPathVariablesToFullPath]
        public string ZendeNoSoftwareExecutable
        {
            get { return _zendenoSoftwareExecutable; }
            set { _zendenoSoftwareExecutable = value; }
        }

        public bool? IsPrototypeRelease = null;
        public bool? IsDentalSharePrototypeRelease = null;

        public bool IsInternalOrPrototypeVersion
        {
            // Unlike InternalOrPrototypeVersionTagDefault, a build that matches both the test and
            // the release patterns counts as internal here.
            get { return IsBuildWithoutBuildSystem || IsBuildFromTestBranch || IsBuildFromTrunk; }
        }

        public static bool IsBuildFromTrunk
        {
            // Trunk is whatever is left over, so "x-feature" with no release or test marker is a
            // trunk build.
            get { return !IsBuildWithoutBuildSystem && !IsBuildFromReleaseBranch && !IsBuildFromTestBranch; }
        }

        public static bool IsBuildWithoutBuildSystem
        {
            get
            {
                // ToLower is applied before the check, so "<Build System Not Available>" also
                // counts. Any string without a dash, such as "local", counts as well.
                return string.IsNullOrEmpty(BuildInfo.BuildSystemString)
                       || BuildInfo.BuildSystemString.ToLower().StartsWith("<build system not available>")
                       || !BuildInfo.BuildSystemString.Contains("-");
            }
        }
    }
}
