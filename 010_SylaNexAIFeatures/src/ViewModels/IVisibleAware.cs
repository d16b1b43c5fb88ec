namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// A view model told when its view is shown or hidden.
/// </summary>
public interface IVisibleAware
{
    void OnShow();

    void OnHide();
}
