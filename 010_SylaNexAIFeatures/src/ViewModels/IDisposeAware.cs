namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// A view model told when its view is unloaded.
/// </summary>
public interface IDisposeAware
{
    void OnDispose();
}
