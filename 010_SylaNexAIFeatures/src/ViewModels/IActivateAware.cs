namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// A view model told when its view is loaded.
/// </summary>
public interface IActivateAware
{
    void OnActivate();
}
