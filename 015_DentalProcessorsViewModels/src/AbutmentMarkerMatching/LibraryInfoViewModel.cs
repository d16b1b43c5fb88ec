/*
 * Shows library details for the model's selected implant configuration: supplier logo and link,
 * library, type and subtype names, and four groups of part data (component, scanbody, lab analog,
 * screw) read from the part-info service. Every displayed value is computed on each read, so
 * PartInfos asks the service again on every access. Setting Scene and changing
 * SelectedImplantConfig both lead to UpdateScene, which rebuilds the preview and raises the two
 * library-state properties. A configuration change then also calls Refresh, because every other
 * property depends on that configuration.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DentalBaseDotNet;
using DentalConfig.ComponentModel;
using DentalConfig.Services.FileSystem;
using DentalConfig.TypeExtensions;
using DentalConfig.ViewModels;
using DentalData;
using DentalData.LibraryPartInfoNS;
using DentalData.LibraryServices;
using DentalHelperLib;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using GalaSoft.MvvmLight;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching;

public class LibraryInfoViewModel : ViewModelWithModel<ProstheticSelectionModel>, ILibraryInfoViewModel
{
    private readonly IPartInfoService partInfoService;
    private readonly IPreviewSceneService previewService;
    private readonly IFileSystemService fileSystemService;
    private readonly IProstheticComponentTypeService prostheticComponentTypeService;
    /// <summary>
    /// Shared empty map used when no configuration is selected, so part lookups simply miss instead
    /// of calling the service.
    /// </summary>
    private static readonly Dictionary<ToothPartType, PartInfo> NoPartInfos = new();
    internal const string ComponentHeaderTranslationKey = "AbutmentMarkerMatchingProcessor.LibraryInfoView.Header.Component";
    internal const string TiBaseHeaderTranslationKey = "AbutmentMarkerMatchingProcessor.LibraryInfoView.Header.TiBase";
    internal const string StockAbutmentHeaderTranslationKey = "AbutmentMarkerMatchingProcessor.LibraryInfoView.Header.StockAbutment";
    internal const string PremillHeaderTranslationKey = "AbutmentMarkerMatchingProcessor.LibraryInfoView.Header.Premill";

    public LibraryInfoViewModel(IPartInfoService PartInfoService, IPreviewSceneService PreviewService, IFileSystemService FileSystemService,
        IProstheticComponentTypeService ProstheticComponentTypeService)
    {
        partInfoService = PartInfoService;
        previewService = PreviewService;
        fileSystemService = FileSystemService;
        prostheticComponentTypeService = ProstheticComponentTypeService;
    }

    private Scene? _scene;

    public object Scene
    {
        get => _scene;
        set
        {
            // Unlike the setter in MarkerMatchingSceneViewModel, assigning the same scene again
            // still runs a full UpdateScene.
            var scene = value.As<Scene>();
            _scene = scene;
            UpdateScene();
        }
    }

    /// <summary>
    /// Needs both a configuration and at least one viewer object. A null scene gives false, because
    /// the lifted comparison null &gt; 0 is false.
    /// </summary>
    public bool IsLibraryLoaded => ImplantConfig != null && _scene?.ViewerObjects.Count > 0;
    /// <summary>
    /// False when nothing is selected, since null == false evaluates to false.
    /// </summary>
    public bool IsLibraryUnsigned => ImplantConfig?.IsSigned == false;

    protected override void OnModelLoaded()
    {
        // Any property of this view model can change when the selected configuration changes, so
        // the preview is rebuilt first and then Refresh runs.
        ModelInternal.RegisterOnPropertyChanged(this, (o, e) => {
            UpdateScene();
            Refresh();
        }, nameof(ProstheticSelectionModel.SelectedImplantConfig));
        // Populates a scene that was assigned before the model loaded.
        UpdateScene();
    }

    protected override void OnModelUnloaded(ProstheticSelectionModel oldModel)
    {
        ModelInternal.UnRegisterPropertyChanged(this);
    }

    private void UpdateScene()
    {
        if (_scene == null)
            return;
        
        previewService.UpdateProstheticPreview(_scene, ModelInternal.SelectedImplantConfig);
        // If a configuration is selected but the preview produced no viewer objects, the redraw is
        // skipped. The flags are still raised so the view can show the not-loaded state.
        if(ModelInternal.SelectedImplantConfig != null && !IsLibraryLoaded)
        {
            RaisePropertyChanged(nameof(IsLibraryLoaded));
            RaisePropertyChanged(nameof(IsLibraryUnsigned));
            return;
        }
        
        // Reached when objects were loaded or no configuration is selected, so a cleared preview
        // is redrawn too.
        _scene.EnforceDrawSoon();
        _scene.Invalidate();
        
        RaisePropertyChanged(nameof(IsLibraryLoaded));
        RaisePropertyChanged(nameof(IsLibraryUnsigned));
    }

    /// <summary>
    /// Non-null only when both the library directory and the icon filename exist. The file system
    /// service joins them into one path.
    /// </summary>
    public string? SupplierLogo => ImplantConfig?.SelectedLibraryEntry?.FullDirectoryName is { } pathBase &&
                                   ImplantConfig.SelectedSupplierV4IconFilename is { } filename
        ? fileSystemService.JoinPaths(pathBase, filename)
        : null;

    private IReadOnlyDictionary<ToothPartType, PartInfo> PartInfos => ImplantConfig is not { } implantConfig
        ? NoPartInfos
        : partInfoService.GetPartInfos(implantConfig);

    private ImplantConfig? ImplantConfig => ModelInternal.SelectedImplantConfig;

    /// <summary>
    /// True when no configuration is selected, or when none of the four groups has a name or part
    /// number. Supplier, URL or comment alone do not count as part info.
    /// </summary>
    public bool HasNoPartInfos => ImplantConfig == null ||
                                  !HasComponentPartInfo && !HasScanbodyPartInfo && !HasLabAnalogPartInfo &&
                                  !HasScrewPartInfo;

    public string? ComponentSystemName => GetTrimmedStringOrNullIfNullOrWhitespace(ImplantConfig?.SelectedLibraryEntry?.DisplayInformation);
    public string? TypeName => GetTrimmedStringOrNullIfNullOrWhitespace(ImplantConfig?.SelectedType?.DisplayInformation);
    public string? SubtypeName => GetTrimmedStringOrNullIfNullOrWhitespace(ImplantConfig?.SelectedSubtype?.DisplayInformation);
    
    public Uri? SupplierLink => ToUrl(ImplantConfig?.SelectedLibraryEntry?.SupplierLink);
    /// <summary>
    /// Compares trimmed manufacturer names case-insensitively across all part infos. For example,
    /// "A" and " a " count as one supplier. A null manufacturer forms its own single key.
    /// </summary>
    public bool HasMultipleSuppliers => PartInfos.Values.DistinctBy(SupplierName,StringComparer.InvariantCultureIgnoreCase).Count() > 1;
    public bool HasComponentPartInfo => ComponentName != null || ComponentPartNumber != null;

    public string? ComponentNameHeaderKey
    {
        get
        {
            if(ImplantConfig == null)
                return null;
            if(HasComponentPartInfo == false)
                return null;
            
            // The component category picks the header key. A connection part uses the premill
            // header only when the service reports a direct-to-implant blank with a premilled
            // connection.
            return prostheticComponentTypeService.Categorize(ImplantConfig) switch
            {
                ProstheticComponentType.ConnectionPart => prostheticComponentTypeService.IsDirectToImplantUsingBlanksWithPremilledConnection(ImplantConfig).Value ? PremillHeaderTranslationKey : ComponentHeaderTranslationKey,
                ProstheticComponentType.TiBaseTypeAbutment => TiBaseHeaderTranslationKey,
                ProstheticComponentType.StockComponent => StockAbutmentHeaderTranslationKey,
                _ => ComponentHeaderTranslationKey
            };
        }
    }

    public string? ComponentSupplierName => GetPartInfoDataForComponent(SupplierName);
    public string? ComponentName => GetPartInfoDataForComponent(Name);
    /// <summary>
    /// The sub-header key is the name header key plus a suffix, for example
    /// TiBaseHeaderTranslationKey + ".PartNumber". It is null whenever the component name header is
    /// null.
    /// </summary>
    public string? ComponentPartNumberHeaderKey => ComponentNameHeaderKey is not { } nameHeaderKey
        ? null
        : nameHeaderKey + ".PartNumber";
    public string? ComponentPartNumber => GetPartInfoDataForComponent(PartNumber);
    public Uri? ComponentSupplierLink => ToUrl(GetPartInfoDataForComponent(Url));
    public string? ComponentCommentHeaderKey => ComponentNameHeaderKey is not { } nameHeaderKey
        ? null
        : nameHeaderKey + ".Comment";
    public string? ComponentComment => GetPartInfoDataForComponent(Comment);

    public bool HasScanbodyPartInfo => ScanbodyName != null || ScanbodyPartNumber != null;
    public string? ScanbodySupplierName => GetPartInfoDataForScanbody(SupplierName);
    public string? ScanbodyName => GetPartInfoDataForScanbody(Name);
    public string? ScanbodyPartNumber => GetPartInfoDataForScanbody(PartNumber);
    public Uri? ScanbodySupplierLink => ToUrl(GetPartInfoDataForScanbody(Url));
    public string? ScanbodyComment => GetPartInfoDataForScanbody(Comment);

    public bool HasLabAnalogPartInfo => LabAnalogName != null || LabAnalogPartNumber != null;
    public string? LabAnalogSupplierName => GetPartInfoDataForLabAnalog(SupplierName);
    public string? LabAnalogName => GetPartInfoDataForLabAnalog(Name);
    public string? LabAnalogPartNumber => GetPartInfoDataForLabAnalog(PartNumber);
    public Uri? LabAnalogSupplierLink => ToUrl(GetPartInfoDataForLabAnalog(Url));
    public string? LabAnalogComment => GetPartInfoDataForLabAnalog(Comment);

    public bool HasScrewPartInfo => ScrewName != null || ScrewPartNumber != null;
    public string? ScrewSupplierName => GetPartInfoDataForScrew(SupplierName);
    public string? ScrewName => GetPartInfoDataForScrew(Name);
    public string? ScrewPartNumber => GetPartInfoDataForScrew(PartNumber);
    public Uri? ScrewSupplierLink => ToUrl(GetPartInfoDataForScrew(Url));
    public string? ScrewComment => GetPartInfoDataForScrew(Comment);

    /// <summary>
    /// Whitespace-only input becomes null, so blank library text counts as missing in every Has…
    /// check.
    /// </summary>
    private static string? GetTrimmedStringOrNullIfNullOrWhitespace(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Trimmed here so supplier names with and without padding compare equal in
    /// HasMultipleSuppliers.
    /// </summary>
    private static string? SupplierName(PartInfo partInfo) => partInfo.Manufacturer?.Trim();
    private static string? Name(PartInfo partInfo) => partInfo.PartName;
    private static string? Url(PartInfo partInfo) => partInfo.Url;
    private static string? PartNumber(PartInfo partInfo) => partInfo.PartNumber;
    private static string? Comment(PartInfo partInfo) => partInfo.PartComment;

    /// <summary>
    /// Lookup order for component data is Component, then Sleeve, then PremilledBlank.
    /// </summary>
    private string? GetPartInfoDataForComponent(Func<PartInfo, string?> getter) => GetPartInfoDataFor(
        getter,
        ToothPartType.Component,
        ToothPartType.Sleeve,
        ToothPartType.PremilledBlank);

    private string? GetPartInfoDataForScanbody(Func<PartInfo, string?> getter) => GetPartInfoDataFor(
        getter,
        ToothPartType.MatchingScanbody,
        ToothPartType.Scanbody);

    private string? GetPartInfoDataForLabAnalog(Func<PartInfo, string?> getter) => GetPartInfoDataFor(
        getter,
        ToothPartType.LabAnalog);

    private string? GetPartInfoDataForScrew(Func<PartInfo, string?> getter) => GetPartInfoDataFor(
        getter,
        ToothPartType.Screw);

    /// <summary>
    /// Only the first part type in the chain that exists in PartInfos is read. On a miss, the first
    /// alternative becomes the primary type and the rest stay as alternatives. Example: with
    /// Component absent and Sleeve present, Sleeve's value is returned. If Component is present but
    /// its name is blank, the result is null, and Sleeve is not consulted.
    /// </summary>
    private string? GetPartInfoDataFor(Func<PartInfo, string?> getter,ToothPartType toothPartType, params ToothPartType[] alternativeToothPartTypes)
    {
        var success = PartInfos.TryGetValue(toothPartType, out var partInfo);
        if (!success && alternativeToothPartTypes.Length == 0)
            return null;

        // With one alternative left, it is tried with no further alternatives, which ends the
        // chain after it.
        if (!success && alternativeToothPartTypes.Length == 1)
            return GetPartInfoDataFor(getter, alternativeToothPartTypes[0]);

        return !success
            ? GetPartInfoDataFor(getter, alternativeToothPartTypes[0], alternativeToothPartTypes[1..])
            : GetTrimmedStringOrNullIfNullOrWhitespace(getter(partInfo!));
    }

    private Uri? ToUrl(string? potentialUri)
    {
        if(string.IsNullOrWhiteSpace(potentialUri))
            return null;
        
        if(potentialUri.StartsWith("https://") == false && potentialUri.StartsWith("http://") == false)
            potentialUri = "https://" + potentialUri;

        try
        {
            return new(potentialUri);
        }
        catch
        {
            return null;
        }
    }
}
