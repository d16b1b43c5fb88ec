namespace DentalProcessorControls.GothicArchTracer.Services;

/// <summary>
/// Service class for visualizing Gothic Arch Tracer models in a scene.
/// </summary>
public partial class GothicArchTracerVisualizationService : IGothicArchTracerVisualizationService
{
    internal IGothicArchTracerMetaDataService GothicArchTracerMetaDataService { get; }
    internal IGothicArchTracerConfigService GothicArchTracerConfigService { get; }
    internal IErrorReportingService ErrorReportingService { get; }
    internal IFileSystemService FileService { get; }
    internal IUIMessagingService UIService { get; }
    internal ITranslationProvider TranslationProvider { get; }
    internal IToothPartFactoryService ToothPartFactoryService { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="GothicArchTracerVisualizationService"/> class.
    /// </summary>
    /// <param name="gothicArchTracerMetaDataService">The metadata service for Gothic Arch Tracer.</param>
    /// <param name="gothicArchTracerConfigService">The configuration service for Gothic Arch Tracer.</param>
    /// <param name="errorReportingService">The error reporting service.</param>
    /// <param name="fileService">The file system service.</param>
    /// <param name="uIService">The UI messaging service.</param>
    /// <param name="translationProvider">The translation provider.</param>
    /// <param name="toothPartFactoryService">The tooth part factory service.</param>
    public GothicArchTracerVisualizationService(IGothicArchTracerMetaDataService? gothicArchTracerMetaDataService = null,
        IGothicArchTracerConfigService? gothicArchTracerConfigService = null,
        IErrorReportingService? errorReportingService = null,
        IFileSystemService? fileService = null,
        IUIMessagingService? uIService = null,
        ITranslationProvider? translationProvider = null,
        IToothPartFactoryService? toothPartFactoryService = null)
    {
        // Null arguments fall back to the default implementations.
        GothicArchTracerMetaDataService = gothicArchTracerMetaDataService ?? new GothicArchTracerMetaDataService();
        GothicArchTracerConfigService = gothicArchTracerConfigService ?? new GothicArchTracerConfigService();
        ErrorReportingService = errorReportingService ?? new ErrorReportingService();
        FileService = fileService ?? new FileSystemService();
        UIService = uIService ?? new UIWindowsMessagingService();
        TranslationProvider = translationProvider ?? ConfigBase.Translation;
        ToothPartFactoryService = toothPartFactoryService ?? new ToothPartFactoryService();
    }

    /// <summary>
    /// Adds a Gothic Arch Tracer model to the specified viewer and jaw.
    /// </summary>
    /// <param name="model">The Gothic Arch Tracer model to add.</param>
    /// <param name="scene">The scene to which the model should be added.</param>
    /// <param name="jaw">The jaw instance to which the model parts should be added.</param>
    /// <param name="isRegistrationStep">Whether this is the registration step view (model parts marked with ShowInRegistrationStep)</param>
    /// <exception cref="ArgumentNullException">Thrown when the model or the scene is null.</exception>
    public void AddModelToViewer(GothicArchTracerModel model, IScene scene, IJaw jaw, bool isRegistrationStep = false)
    {
        if (model is null || scene is null)
        {
            throw new ArgumentNullException("Model or viewer is null in GothicArchTracerVisualizationService");
        }

        CreateModelPartsViewerObjects(model, scene, jaw, isRegistrationStep);
    }

    /// <summary>
    /// Removes a Gothic Arch Tracer model from a specified viewer and jaw.
    /// </summary>
    /// <param name="model">The Gothic Arch Tracer model to remove.</param>
    /// <param name="scene">The scene from which the model should be removed.</param>
    /// <param name="jaw">The jaw instance from which the model parts should be removed.</param>
    public void RemoveModelFromViewer(GothicArchTracerModel model, IScene scene, IJaw jaw)
    {
        // Model and scene are not used here. Every part on the jaw whose type is in
        // ProstheticGothicArchTracerParts is removed, whether or not it came from this model.
        RemoveAllViewerObjectsFromViewer(model, scene, jaw);
    }

    private void RemoveAllViewerObjectsFromViewer(GothicArchTracerModel model, IScene scene, IJaw jaw)
    {
        // A null jaw gives an empty loop, so nothing is removed.
        foreach (ToothPart modelToothPart in jaw?.AllPartsOfTypes(ToothPartTypeCollection.ProstheticGothicArchTracerParts) ?? [])
        {
            jaw.RemovePart(modelToothPart);
            // Removed parts are disposed, so they must not be added to a jaw again.
            modelToothPart.Dispose();
        }
    }

    private void CreateModelPartsViewerObjects(GothicArchTracerModel model, IScene scene, IJaw jaw, bool isRegistrationStep = false)
    {
        // A null model or a model without parts adds nothing and raises no error.
        if (model is null || model.GothicArchTracerModelParts.IsNullOrEmpty())
        {
            return;
        }

        foreach (GothicArchTracerModelPart modelpart in model.GothicArchTracerModelParts)
        {
            // Outside the registration step, registration selection parts are skipped. Inside it,
            // only parts flagged ShowInRegistrationStep are created.
            if (!isRegistrationStep && modelpart.ToothPartType == ToothPartType.RegistrationSelection) // only attach registration selection for registration step
            {
                continue;
            }

            if (isRegistrationStep && !modelpart.ShowInRegistrationStep)
            {
                continue;
            }

            if (isRegistrationStep)
            {
                // This changes the model part itself. Because Visible is copied to the created
                // part at the end, registration step parts start hidden, and the model keeps
                // Visible false after this call.
                modelpart.Visible = false;
            }

            string meshFilePath = GothicArchTracerConfigService.GetMeshFilePath(jaw, modelpart.Filename);

            // A missing mesh file shows a warning and skips only this part. The remaining parts
            // still load.
            if (!FileService.Exists(FileService.ToFile(meshFilePath)))
            {
                _ = UIService.SolverenNotificationShow(
                    TranslationProvider["DentalProcessorControls.GothicArchTracer.Services.LoadingFileFailed.Caption"],
                    TranslationProvider.StringFormat("DentalProcessorControls.GothicArchTracer.Services.LoadingFileFailed.Description", meshFilePath),
                    PromptImage.Warning,
                    disableCancel: true);
                continue;
            }

            // At most one part of each type may exist per jaw side. A duplicate is reported and
            // skipped. Parts whose side is null are not checked here.
            if (modelpart.UpperElseLowerJaw != null && modelpart.UpperElseLowerJaw.Value && jaw.UpperTeeth.Any(t => t.ToothPartTypes.Contains(modelpart.ToothPartType)))
            {
                ErrorReportingService.HandleException(new Exception($"ToothPart of the following ToothPartType already exists: {modelpart.ToothPartType}"));
                continue;
            }
            else if (modelpart.UpperElseLowerJaw != null && !modelpart.UpperElseLowerJaw.Value && jaw.LowerTeeth.Any(t => t.ToothPartTypes.Contains(modelpart.ToothPartType)))
            {
                ErrorReportingService.HandleException(new Exception($"ToothPart of the following ToothPartType already exists: {modelpart.ToothPartType}"));
                continue;
            }

            if (!AllowedToothPartTypes.Contains(modelpart.ToothPartType))
            {
                _ = UIService.SolverenNotificationShow(
                    TranslationProvider["DentalProcessorControls.GothicArchTracer.Services.LoadingModelPartFileFailedDueToNotAllowedToothPartType.Caption"],
                    TranslationProvider.StringFormat("DentalProcessorControls.GothicArchTracer.Services.LoadingModelPartFileFailedDueToNotAllowedToothPartType.Description", meshFilePath, modelpart.ToothPartType),
                    PromptImage.Warning,
                    disableCancel: true);
                ErrorReportingService.HandleException(new Exception($"Invalid ToothPartType while loading GothicArchTracer: {modelpart.ToothPartType} "));
                continue;
            }

            // The scene is passed as the concrete Scene type.
            ToothPart toothPart = ToothPartFactoryService.CreateToothPart(modelpart.ToothPartType, scene as Scene, meshFilePath);

            if (modelpart.UpperElseLowerJaw != null && modelpart.UpperElseLowerJaw.Value)
            {
                // One part instance is added to every tooth on that side, not a copy per tooth.
                jaw.UpperTeeth.ForEach(t => t.AddPart(toothPart));
            }
            else if (modelpart.UpperElseLowerJaw != null)
            {
                jaw.LowerTeeth.ForEach(t => t.AddPart(toothPart));
            }
            else
            {
                _ = UIService.SolverenNotificationShow(
                    TranslationProvider["DentalProcessorControls.GothicArchTracer.Services.LoadingModelPartFileFailed.Caption"],
                    TranslationProvider.StringFormat("DentalProcessorControls.GothicArchTracer.Services.LoadingModelPartFileFailed.Description", meshFilePath, modelpart.ToothPartType),
                    PromptImage.Warning,
                    disableCancel: true);
                ErrorReportingService.HandleException(new Exception($"{nameof(modelpart.ToothPartType)} must not be null."));
            }

            // Every created part carries a full copy of the model values, so any one of them can
            // serve as storage for the metadata getters.
            GothicArchTracerMetaDataService.SaveToMetaData(model, toothPart);

            toothPart.SetMeshData_Matrix4("LoadToothPartMatrix", Matrix4.Identity);

            // Save hash code of the mesh file in the mesh object
            if (Config.ApplicationSettings.LoadToothPartSaveHash)
            {
                // The hash is stored only when the setting is on. The return value is ignored.
                _ = toothPart.SetMeshData_HashSHAFromFile_LoadToothPartFileHash(meshFilePath);
            }

            toothPart.SetRenderOffsetByType();
            // IsUpper is compared with true, so a null IsUpper gets +Z, the same as a lower part.
            toothPart.AxisOcclusal = toothPart.IsUpper == true ? -Vec3.AxisZ : Vec3.AxisZ; // diffrent orientation for upper and lower jaw
            // Axes are written to metadata before the model matrix is applied to the mesh. They
            // are read back from metadata after the transformation, so this order must stay.
            toothPart.StoreMesialAndOcclusalAxisToMetaData();

            toothPart.MatrixToWorld = model.MatrixToWorld;
            toothPart.ApplyTransformationToMesh();

            toothPart.SetMeshData_Matrix4("GothicArchTracerInitialMatrixToWorld", Matrix4.Identity);

            // update mesial\distal axes after part is correctly transformed in the scene and it's not necessary to store them in the meta data for other modules
            toothPart.UpdateMesialAndOcclusalAxisFromMetaData();
            toothPart.Visible = modelpart.Visible;
            toothPart.SerializationDisabled = isRegistrationStep; // do not serialize model parts for registration step visualization
        }
    }
}
