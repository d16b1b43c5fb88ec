namespace DentalProcessorControls.GothicArchTracer.Services;

/// <summary>
/// Service to persist and retrieve gothic arch tracer metadata to/from a <see cref="ToothPart"/> instance.
/// </summary>
public class GothicArchTracerMetaDataService : IGothicArchTracerMetaDataService
{
    /// <summary>
    /// Gets the metadata key for the occlusal rim height offset.
    /// </summary>
    public string OcclusalRimHeightOffsetMetaDataName => "GothicArchTracerModel.OcclusalRimHeightOffset";

    /// <summary>
    /// Gets the metadata key for the maximal horizontal offset.
    /// </summary>
    public string MaximalHorizontalOffsetMetaDataName => "GothicArchTracerModel.MaximalHorizontalOffset";

    /// <summary>
    /// Gets the metadata key for the gothic arch tracer relative translation limit.
    /// </summary>
    public string RelativeTranslationLimitMetaDataName => "GothicArchTracerModel.GothicArchTracerRelativeTranslationLimit";

    /// <summary>
    /// Gets the metadata key for the gothic arch tracer rotation limit.
    /// </summary>
    public string RotationAngleLimitMetaDataName => "GothicArchTracerModel.GothicArchTracerAbsoluteRotationAngleLimit";

    /// <summary>
    /// Gets the metadata key for the registration step initial occlusal rim midline line.
    /// </summary>
    public string InitialOcclusalRimMidlineMetaDataName => "GothicArchTracerModel.InitialOcclusalRimMidline";

    /// <summary>
    /// Gets the metadata key for the registration step initial occlusal rim outer location.
    /// </summary>
    public string InitialOcclusalRimOuterMetaDataName => "GothicArchTracerModel.InitialOcclusalRimOuter";

    /// <summary>
    /// Gets the metadata key for the registration step initial occlusal rim inner location.
    /// </summary>
    public string InitialOcclusalRimInnerMetaDataName => "GothicArchTracerModel.InitialOcclusalRimInner";

    /// <summary>
    /// Gets the metadata key for the model file path.
    /// </summary>
    public string ModelFilePathMetaDataName => "GothicArchTracerModel.ModelFilePath";

    /// <summary>
    /// Gets the metadata key for the rotation center of the model.
    /// </summary>
    public string RotationCenterMetaDataName => "GothicArchTracerModel.RotationCenter";

    /// <summary>
    /// Saves properties of a gothic arch tracer model to metadata of the specified tooth part.
    /// </summary>
    /// <param name="model">The gothic arch tracer model containing the properties to be saved.</param>
    /// <param name="toothPartForStorage">The tooth part used for storing model properties.</param>
    public void SaveToMetaData(GothicArchTracerModel model, ToothPart toothPartForStorage)
    {
        // Both arguments are checked before the first write, so a null argument leaves no partial
        // set of keys on the part.
        ArgumentNullException.ThrowIfNull(model, nameof(model));
        ArgumentNullException.ThrowIfNull(toothPartForStorage, nameof(toothPartForStorage));

        // Each value is written under its key property. The getters below read through the same
        // properties, so changing a key string stops values already stored under the old string
        // from being found.
        toothPartForStorage.SetMeshData_Double(OcclusalRimHeightOffsetMetaDataName, model.OcclusalRimHeightOffset);
        toothPartForStorage.SetMeshData_Double(MaximalHorizontalOffsetMetaDataName, model.MaximalHorizontalOffset);
        toothPartForStorage.SetMeshData_Double(RelativeTranslationLimitMetaDataName, model.GothicArchTracerRelativeTranslationLimit);
        // The stored key text says "Absolute" while this property does not. The key string is what
        // ends up on the part, and it is what must stay stable.
        toothPartForStorage.SetMeshData_Double(RotationAngleLimitMetaDataName, model.GothicArchTracerAbsoluteRotationAngleLimit);
        // Point arrays and the rotation center are always saved with the flag true. The array
        // getters let the caller choose the flag, and GetRotationCenter always reads with true.
        toothPartForStorage.SetMeshData_PointArray(InitialOcclusalRimMidlineMetaDataName, model.InitialOcclusalRimMidline, true);
        toothPartForStorage.SetMeshData_PointArray(InitialOcclusalRimOuterMetaDataName, model.InitialOcclusalRimOuter, true);
        toothPartForStorage.SetMeshData_PointArray(InitialOcclusalRimInnerMetaDataName, model.InitialOcclusalRimInner, true);
        // ModelFilePath is filled in by GothicArchTracerModelLoadingService.LoadModel after
        // deserializing.
        toothPartForStorage.SetMeshData_String(ModelFilePathMetaDataName, model.ModelFilePath);
        toothPartForStorage.SetMeshData_Point(RotationCenterMetaDataName, model.RotationCenter, true);
    }

    /// <summary>
    /// Retrieves the initial occlusal rim midline points from a specified tooth part.
    /// </summary>
    /// <param name="toothPartForStorage">The tooth part containing the metadata.</param>
    /// <param name="inGlobalWorldCoordinates">If true, return points in global world coordinates.</param>
    public IEnumerable<Vec3> GetInitialOcclusalRimMidline(ToothPart toothPartForStorage, bool inGlobalWorldCoordinates)
    {
        ArgumentNullException.ThrowIfNull(toothPartForStorage, nameof(toothPartForStorage));
        return toothPartForStorage.GetMeshData_PointArray(InitialOcclusalRimMidlineMetaDataName, inGlobalWorldCoordinates);
    }

    /// <summary>
    /// Retrieves the outer occlusal rim points from a specified tooth part.
    /// </summary>
    /// <param name="toothPartForStorage">The tooth part containing the metadata.</param>
    /// <param name="inGlobalWorldCoordinates">If true, return points in global world coordinates.</param>
    public IEnumerable<Vec3> GetInitialOcclusalRimOuter(ToothPart toothPartForStorage, bool inGlobalWorldCoordinates)
    {
        ArgumentNullException.ThrowIfNull(toothPartForStorage, nameof(toothPartForStorage));
        return toothPartForStorage.GetMeshData_PointArray(InitialOcclusalRimOuterMetaDataName, inGlobalWorldCoordinates);
    }

    /// <summary>
    /// Retrieves the inner occlusal rim points from a specified tooth part.
    /// </summary>
    /// <param name="toothPartForStorage">The tooth part containing the metadata.</param>
    /// <param name="inGlobalWorldCoordinates">If true, return points in global world coordinates.</param>
    public IEnumerable<Vec3> GetInitialOcclusalRimInner(ToothPart toothPartForStorage, bool inGlobalWorldCoordinates)
    {
        ArgumentNullException.ThrowIfNull(toothPartForStorage, nameof(toothPartForStorage));
        return toothPartForStorage.GetMeshData_PointArray(InitialOcclusalRimInnerMetaDataName, inGlobalWorldCoordinates);
    }

    /// <summary>
    /// Retrieves the maximal horizontal offset from the specified tooth part's metadata.
    /// </summary>
    /// <param name="toothPartForStorage">The tooth part containing the metadata.</param>
    public double? GetMaximalHorizontalOffset(ToothPart toothPartForStorage)
    {
        ArgumentNullException.ThrowIfNull(toothPartForStorage, nameof(toothPartForStorage));
        // The nullable return type lets callers receive null instead of a number, so each numeric
        // getter needs a fallback at the call site.
        return toothPartForStorage.GetMeshData_Double(MaximalHorizontalOffsetMetaDataName);
    }

    /// <summary>
    /// Retrieves the occlusal rim height offset from the specified tooth part's metadata.
    /// </summary>
    /// <param name="toothPartForStorage">The tooth part containing the metadata.</param>
    public double? GetOcclusalRimHeightOffset(ToothPart toothPartForStorage)
    {
        ArgumentNullException.ThrowIfNull(toothPartForStorage, nameof(toothPartForStorage));
        return toothPartForStorage.GetMeshData_Double(OcclusalRimHeightOffsetMetaDataName);
    }


    /// <summary>
    /// Retrieves the relative translation limit from the specified tooth part's metadata.
    /// </summary>
    /// <param name="toothPartForStorage">The tooth part containing the metadata.</param>
    public double? GetGothicArchTracerRelativeTranslationLimit(ToothPart toothPartForStorage)
    {
        ArgumentNullException.ThrowIfNull(toothPartForStorage, nameof(toothPartForStorage));
        return toothPartForStorage.GetMeshData_Double(RelativeTranslationLimitMetaDataName);
    }

    /// <summary>
    /// Retrieves the rotation angle limit from the specified tooth part's metadata.
    /// </summary>
    /// <param name="toothPartForStorage">The tooth part containing the metadata.</param>
    public double? GetGothicArchTracerAbsoluteRotationAngleLimit(ToothPart toothPartForStorage)
    {
        ArgumentNullException.ThrowIfNull(toothPartForStorage, nameof(toothPartForStorage));
        return toothPartForStorage.GetMeshData_Double(RotationAngleLimitMetaDataName);
    }

    /// <summary>
    /// Retrieves the model file path from the specified tooth part's metadata.
    /// </summary>
    /// <param name="toothPartForStorage">The tooth part containing the metadata.</param>
    public string? GetModelFilePath(ToothPart toothPartForStorage)
    {
        ArgumentNullException.ThrowIfNull(toothPartForStorage, nameof(toothPartForStorage));
        // The result may be null, so callers must check it before using it as a path.
        return toothPartForStorage.GetMeshData_String(ModelFilePathMetaDataName);
    }

    /// <summary>
    /// Retrieves the rotation center from the specified tooth part's metadata.
    /// </summary>
    /// <param name="toothPartForStorage">The tooth part containing the metadata.</param>
    public Vec3? GetRotationCenter(ToothPart toothPartForStorage)
    {
        ArgumentNullException.ThrowIfNull(toothPartForStorage, nameof(toothPartForStorage));
        // The result is nullable, so a part without a stored center can give no value instead of a
        // point.
        return toothPartForStorage.GetMeshData_Point(RotationCenterMetaDataName, true);
    }
}
