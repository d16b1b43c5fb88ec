using SylaNex.AIFeatures.CloudOperations;
using SylaNex.DataAccess.Model.Treatment;
using GalaSoft.MvvmLight;

namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// The 3D design preview links of a completed operation, loaded on request.
/// </summary>
internal class AIDesignPreviewViewModel : ViewModelBase, IDisposable
{
    private readonly ICloudOperation _operation;
    private readonly Treatment _treatment;
    private readonly NotificationsFacility _notifications;
    private readonly CancellationTokenSource _cancellation = new();
    private IReadOnlyCollection<PreviewLink> _previews = [];

    /// <summary>A link to the preview of one tooth or one bridge; Id is the tooth number or the bridge label.</summary>
    public record PreviewLink(string Url, string Id, bool IsBridge);

    public AIDesignPreviewViewModel(ICloudOperation operation, Treatment treatment, NotificationsFacility notifications)
    {
        _operation = operation;
        _treatment = treatment;
        _notifications = notifications;
    }

    public IReadOnlyCollection<PreviewLink> Previews
    {
        get => _previews;
        private set => Set(ref _previews, value);
    }

    public async void LoadPreviews()
    {
        try
        {
            var result = await _operation.GetDesignPreviews(_cancellation.Token);
            Previews = result.Items.Combine(_treatment);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _notifications.GettingAIDesignPreviewsFailed(_operation.Id, _treatment, ex);
        }
    }

    public void Dispose()
    {
        _cancellation.Cancel();
        _cancellation.Dispose();
    }
}
