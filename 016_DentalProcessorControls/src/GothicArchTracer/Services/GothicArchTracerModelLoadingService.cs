namespace DentalProcessorControls.GothicArchTracer.Services;

/// <summary>
/// Service class for loading Gothic Arch Tracer models.
/// </summary>
/// <remarks>Initializes a new instance of the <see cref="GothicArchTracerModelLoadingService"/> class
/// with the specified services.</remarks>
/// <param name="gothicArchTracerConfigService">The service for accessing Gothic Arch Tracer configuration.</param>
/// <param name="fileService">The service for file system operations.</param>
/// <param name="serializerService">The service for XML serialization and deserialization.</param>
/// <param name="uIService">The service for UI messaging.</param>
/// <param name="translationProvider">The translation provider for localization.</param>
/// <param name="errorReportingService">The service for error reporting.</param>
public class GothicArchTracerModelLoadingService(
    IGothicArchTracerConfigService? gothicArchTracerConfigService = null,
    IFileSystemService? fileService = null,
    IXmlSerializerService? serializerService = null,
    IUIMessagingService? uIService = null,
    ITranslationProvider? translationProvider = null,
    IErrorReportingService? errorReportingService = null) : IGothicArchTracerModelLoadingService
{
    /// <summary>
    /// Every dependency is optional. Null arguments fall back to the default implementations, which
    /// lets tests inject substitutes.
    /// </summary>
    internal IGothicArchTracerConfigService GothicArchTracerConfigService { get; } = gothicArchTracerConfigService ?? new GothicArchTracerConfigService();
    internal IFileSystemService FileService { get; } = fileService ?? new FileSystemService();
    internal IXmlSerializerService SerializerService { get; } = serializerService ?? new XmlSerializerService();
    internal IUIMessagingService UIService { get; } = uIService ?? new UIWindowsMessagingService();
    internal ITranslationProvider TranslationProvider { get; } = translationProvider ?? ConfigBase.Translation;
    internal IErrorReportingService ErrorReportingService { get; } = errorReportingService ?? new ErrorReportingService();

    /// <summary>
    /// Loads a Gothic Arch Tracer model for the specified jaw.
    /// </summary>
    /// <param name="jaw">The jaw instance for which the model should be loaded.</param>
    public GothicArchTracerModel? LoadModel(IJaw jaw)
    {
        string filePath = GothicArchTracerConfigService.GetModelFilePath(jaw);

        // This check sits outside the try block. A missing file therefore throws an
        // ArgumentException to the caller instead of showing the warning and returning null.
        if (!FileService.Exists(FileService.ToFile(filePath)))
        {
            throw new ArgumentException($"GothicArchTracerModelLoadingService_LoadModelFailed_BecauseFilePathNotExists: {filePath}");
        }

        // Any deserialization failure shows a warning, reports the wrapped exception that names
        // the file, and returns null.
        try
        {
            GothicArchTracerModel? gothicArchTracerModel = SerializerService.Deserialize<GothicArchTracerModel>(filePath);

            if (gothicArchTracerModel is not null)
            {
                // The path is stored on the model so that SaveToMetaData can later write it onto
                // each created part.
                gothicArchTracerModel.ModelFilePath = filePath;
            }

            // A null result from the serializer is returned unchanged, without a warning.
            return gothicArchTracerModel;
        }
        catch (Exception ex)
        {
            _ = UIService.SolverenNotificationShow(
            TranslationProvider["DentalProcessorControls.GothicArchTracer.Services.LoadingFailed.Caption"],
            TranslationProvider.StringFormat("DentalProcessorControls.GothicArchTracer.Services.LoadingFailed.Description", filePath),
            PromptImage.Warning,
            disableCancel: true);
            ErrorReportingService.HandleException(new Exception($"Deserializing {filePath} failed", ex));

            return null;
        }
    }
}
