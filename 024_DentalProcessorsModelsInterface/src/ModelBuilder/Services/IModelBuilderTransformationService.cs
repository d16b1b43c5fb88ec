namespace DentalProcessors.Models.Interface.ModelBuilder.Services;

/// <summary>
/// Applies a transformation to the model data of <see cref="ModelBuilderSettings"/>.
/// </summary>
public interface IModelBuilderTransformationService
{
    /// <summary>
    /// Applies the given transformation to the model data carried in <paramref name="mbs"/>.
    /// </summary>
    /// <param name="transform">The transformation to apply.</param>
    /// <param name="mbs">Model builder settings carrying the model data.</param>
    void TransformModelData(Matrix4 transform, ModelBuilderSettings mbs);
}
