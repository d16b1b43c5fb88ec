/*
 * Exposes the abutment marker matching settings to the rest of the program, mostly by reading the
 * static ApplicationSettings values and the injected color provider again on every property
 * access. Paths are built through the file system service, and opacities and one marker color come
 * from the color provider. Two properties do more than pass a value through. The clip ratio is
 * kept within a fixed range. The premill visualizer keyword regex is built once from its setting
 * on first access and then cached. If the setting is absent or not a valid pattern, the cached
 * value is null, and an invalid pattern is sent to the error reporting service.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;

using DentalConfig;
using DentalConfig.Services.FileSystem;

using DentalData;
using DentalData.Config;

using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services;

/// <inheritdoc/>
public class AbutmentMarkerMatchingConfigService: IAbutmentMarkerMatchingConfigService
{
    /// <summary>
    /// Creates a new <see cref="AbutmentMarkerMatchingConfigService"/> instance.
    /// </summary>
    /// <param name="FileSystemService">The file system service.</param>
    /// <param name="ColorProvider">The color provider.</param>
    /// <param name="ErrorReportingService">The error reporting service.</param>
    public AbutmentMarkerMatchingConfigService(IFileSystemService FileSystemService, IColorProviderCAD ColorProvider, IErrorReportingService ErrorReportingService)
    {
        // The three injected services are stored for later property reads. The file system service
        // and the color provider are used for paths, colors and opacities, and the error reporting
        // service is used only when the regex setting does not compile.
        fileSystemService = FileSystemService;
        colorProvider = ColorProvider;
        errorReportingService = ErrorReportingService;
    }

    /// <inheritdoc/>
    public double RegistrationClickMarkerRadius => ApplicationSettings.AbutmentMatchingRegistrationClickMarkerRadius;

    /// <inheritdoc/>
    public Color RegistrationClickMarkerColor => colorProvider.GetColor("AbutmentMatchingScanBodyClickMarker");

    /// <inheritdoc/>
    public string ConnectionDisplayInfoFileName => fileSystemService.JoinPaths(ApplicationSettings.ImplantLibDir, "_ConnectionDisplayInfo",
                                                                               "ImplantConnectionDisplayInfo.xml");

    /// <inheritdoc/>
    public string ConnectionDisplayInfoPathAbsolute => fileSystemService.JoinPaths(ApplicationSettings.ImplantLibDir, "_ConnectionDisplayInfo");

    /// <inheritdoc/>
    public bool ImplantPlanningMode => ApplicationSettings.ImplantPlanningMode;

    /// <inheritdoc/>
    public bool AbutmentMatchingAllowedWithExistingPlanningImplant => ApplicationSettings.AbutmentMatchingAllowedWithExistingPlanningImplant;

    /// <inheritdoc/>
    public bool AbutmentMarkerProcessorUseNewProcessor => ApplicationSettings.AbutmentMarkerProcessorUseNewProcessor;

    /// <inheritdoc/>
    public bool AllowConnectionSelection => ApplicationSettings.AbutmentMarkerProcessor_AllowConnectionSelection;

    /// <inheritdoc/>
    public double DistanceVisualizationMaxDistance => 0.1;

    /// <inheritdoc/>
    public bool AbutmentMatchingAlwaysShowDistances => ApplicationSettings.AbutmentMatchingAlwaysShowDistances;

    /// <inheritdoc/>
    public int TimeLagBetweenMarkerCutRatioChangeAndAutomaticMatching => ApplicationSettings.AbutmentMatchingTimeLagBetweenMarkerCutRatioChangeAndAutomaticMatching;
    
    /// <inheritdoc/>
    public bool SupportImplantReferenceFiles => ApplicationSettings.SupportImplantReferenceFiles;
    
    /// <inheritdoc/>
    public double SupportOpacityDuringMatching => ApplicationSettings.AbutmentMatchingSupportOpacityDuringMatching;
    
    /// <inheritdoc/>
    public double MarkerOpacityDuringMatching => ApplicationSettings.AbutmentMatchingMarkerOpacityDuringMatching;
    
    /// <inheritdoc/>
    public double MarkerScanOpacityWhenTransparent => ApplicationSettings.AbutmentMatchingMarkerScanOpacityWhenTransparent;
    
    /// <inheritdoc/>
    public double MarkerScanOpacity => colorProvider.GetOpacity(ToothPartType.ScanReferenceKeyScan);
    
    /// <inheritdoc/>
    public double SupportOpacityAfterMatching => colorProvider.GetOpacity(ToothPartType.ImplantBlank);

    /// <inheritdoc/>
    public bool EnableLibraryDownload => ApplicationSettings.AbutmentMatchingShowDownloadURL;

    /// <inheritdoc/>
    public string LibraryDownloadUrl => ApplicationSettings.AbutmentMatchingDownloadURL;

    /// <inheritdoc/>
    public bool StartProstheticSelectionAutomaticallyWhenSwitchingToToothWithUnfinishedSelection
        => ApplicationSettings.AbutmentMatchingStartProstheticSelectionAutomaticallyWhenSwitchingToToothWithUnfinishedSelection;

    /// <inheritdoc/>
    public Regex LibraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry
    {
        // The regex is created lazily on the first read, and every later read returns the cached
        // result without looking at the setting again.
        get
        {
            // The cache is checked through a separate flag rather than a null test, because null
            // is a valid cached result when the pattern is missing or invalid. Without the flag,
            // each read would recompile the pattern, and an invalid pattern would be reported
            // again every time.
            if(libraryKeywordRegexForPremillVisualizerWithoutConnectionGeometryInitialized)
            {
                return libraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry;
            }

            // The result is stored before the flag is set, so any caller that sees the flag as set
            // also reads the stored value, even when that value is null.
            libraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry = CreateLibraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry();
            libraryKeywordRegexForPremillVisualizerWithoutConnectionGeometryInitialized = true;
            return libraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry;
        }
    }

    /// <inheritdoc/>
    public ToothPartTypeCollection ToothPartTypesInterestingForPartNumberMatch => new([ToothPartType.ImplantAbutment,
                                                                                       ToothPartType.ImplantAbutment2ndPart,
                                                                                       ToothPartType.ImplantAbutment2ndPartMargin,
                                                                                       ToothPartType.ImplantAbutmentBlank,
                                                                                       ToothPartType.ImplantAbutmentBlank2ndPart,
                                                                                       ToothPartType.ConnectionCylinder,
                                                                                       ToothPartType.ConnectionCylinder2ndPart]);

    /// <inheritdoc/>
    public bool EnablePartAngulationFilter => ApplicationSettings.AbutmentMatchingEnablePartAngulationFilter;

    /// <inheritdoc/>
    public bool IgnoreLibraryRestrictionRegexFromDentalProject => ApplicationSettings.AbutmentMatchingIgnoreLibraryRestrictionRegexFromDentalProject;

    /// <inheritdoc/>
    public bool SortLibrariesAlphabeticallyByRootKeywordOrdinalIgnoreCaseOrDisplayInformation => ApplicationSettings.ImplantLibrarySortEntriesBasedOnDirectoryNameForCADProsthetic;

    /// <inheritdoc/>
    public double MaximalMarkerClipRatio
    {
        // The setting is sanitised on each read. A value that is NaN or infinite falls back to
        // 0.75, and any finite value is clamped into the range 0.1 to 0.99.
        get
        {
            double value = ApplicationSettings.AbutmentMatchingMaximalMarkerClipRatio;
            if(double.IsNaN(value) || double.IsInfinity(value))
            {
                // The fallback of 0.75 lies inside the clamp range, so the result is always
                // between 0.1 and 0.99.
                return 0.75;
            }

            // For example, 1.5 becomes 0.99, 0.05 becomes 0.1, and 0.5 is returned unchanged.
            return Math.Clamp(value, 0.1, 0.99);
        }
    }

    /// <inheritdoc/>
    public bool AllowWithExistingAbutmentBottom => ApplicationSettings.AbutmentMatchingAllowWithExistingBottom;

    /// <inheritdoc/>
    public bool IsModelCreatorMode => ApplicationSettings.ModelCreatorMode;

    /// <inheritdoc/>
    public bool CheckForModelAnalogCompatibility => ApplicationSettings.AbutmentMatchingCheckForCompatibleLabAnalog;

    /// <inheritdoc/>
    public bool ReuseSupportTransformationInsteadOfAutomaticallyRematchingIfAbutmentBottomExists =>
        ApplicationSettings.AbutmentMatchingReuseSupportTransformationInsteadOfAutomaticallyRematchingIfAbutmentBottomExists;

    /// <inheritdoc/>
    public bool CanLibraryRestrictionRegexFilterBeDisabled => ApplicationSettings.AbutmentMatchingLibraryRestrictionRegexFilterCanBeDisabled;

    /// <inheritdoc/>
    public bool AlsoVerifyAsymmetricAxisWhenReusingSupportTransformation => ApplicationSettings.AbutmentMatchingAlsoVerifyAsymmetricAxisWhenReusingSupportTransformation;

    /// <summary>
    /// Compiles the pattern from the settings. It returns null when no pattern is configured or
    /// when the pattern fails to compile, so callers must handle a null regex.
    /// </summary>
    private Regex CreateLibraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry()
    {
        string? pattern = ApplicationSettings.AbutmentMatchingLibraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry;
        // A missing setting is not treated as an error, so nothing is reported in this case.
        if(pattern is null)
        {
            return null;
        }

        // A setting that cannot be compiled is reported rather than thrown, so reading the
        // property never fails because of bad configuration.
        try
        {
            return new Regex(pattern);
        }
        catch(Exception ex)
        {
            // The original exception is wrapped as the inner exception, and the message includes
            // the pattern that failed, which shows the offending setting in the report.
            errorReportingService.HandleException(new Exception($"AbutmentMatchingLibraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry does not contain a valid regex pattern: {pattern}",
                                                                ex), false);
            return null;
        }
    }

    private readonly IFileSystemService fileSystemService;
    private readonly IColorProviderCAD colorProvider;
    private readonly IErrorReportingService errorReportingService;
    /// <summary>
    /// This flag records whether the regex has already been built. It is needed because the cached
    /// value itself may legitimately be null.
    /// </summary>
    private bool libraryKeywordRegexForPremillVisualizerWithoutConnectionGeometryInitialized;
    private Regex? libraryKeywordRegexForPremillVisualizerWithoutConnectionGeometry;
}
