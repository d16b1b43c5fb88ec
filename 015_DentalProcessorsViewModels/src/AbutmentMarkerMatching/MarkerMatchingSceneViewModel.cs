/*
 * Drives the per-tooth marker-matching preview. It forwards the marker clip ratio and the
 * completion-notification flag to the model, and clips the marker object in the scene with a
 * plane. Setting Scene or changing the selected configuration rebuilds the preview through the
 * preview service, then reapplies the clip and raises the library-state flags. Change
 * notifications from the model are mapped back onto this view model's properties.
 */
using DentalBaseDotNet;
using DentalConfig.ComponentModel;
using DentalConfig.TypeExtensions;
using DentalConfig.ViewModels;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using GalaSoft.MvvmLight;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching;

public class MarkerMatchingSceneViewModel : ViewModelWithModel<MarkerMatchingForToothModel>, IMarkerMatchingSceneViewModel
{
    private readonly IAbutmentMarkerMatchingConfigService configService;
    private readonly IMarkerMatchingService markerMatchingService;
    private readonly IPreviewSceneService previewSceneService;
    public MarkerMatchingSceneViewModel(
        IAbutmentMarkerMatchingConfigService ConfigService, 
        IMarkerMatchingService MarkerMatchingService,
        IPreviewSceneService PreviewSceneService)
    {
        configService = ConfigService;
        markerMatchingService = MarkerMatchingService;
        previewSceneService = PreviewSceneService;
    }


    private Scene? _scene;
    public object Scene
    {
        get => _scene;
        set
        {
            var scene = value.As<Scene>();
            // Assigning the same scene again is ignored, which avoids rebuilding the preview.
            if (_scene == scene)
                return;

            _scene = scene;

            UpdateScene();
        }
    }

    public double MarkerClipRatio
    {
        get => ModelInternal.MarkerCutRatio;
        set
        {
            // The new ratio is written to the model, then applied to the scene right away. The
            // model's change event then raises MarkerClipRatio through the registration in
            // OnModelLoaded.
            ModelInternal.Set(model=>model.MarkerCutRatio, value);
            ClipMarker();
        }
    }

    public double MaximalMarkerClipRatio => configService.MaximalMarkerClipRatio;

    public bool IsNotificationForCompletionPending
    {
        get => ModelInternal.IsNotificationForCompletionPending;
        set => ModelInternal.Set(model=>model.IsNotificationForCompletionPending, value);
    }

    public bool UsesImplantReferenceWorkflow => markerMatchingService.CanPerformImplantReferenceMatchingForTooth(ModelInternal.Tooth);

    /// <summary>
    /// Unlike LibraryInfoViewModel, this relies on the model's installation flag rather than on the
    /// scene's contents.
    /// </summary>
    public bool IsLibraryLoaded => ModelInternal.SelectedImplantConfig != null && !ModelInternal.IsProstheticNotInstalled;
    public bool IsLibraryUnsigned => ModelInternal.SelectedImplantConfig?.IsSigned == false;

    private void ClipMarker()
    {
        if (_scene == null)
            return;

        // The marker is the first viewer object whose part type is Scanbody or ScanAidFor4dAnalog.
        // If there is none, nothing is clipped.
        var marker = _scene.ViewerObjects.FirstOrDefault(vo =>
        {
            var markerTypes = new ToothPartTypeCollection
            {
                ToothPartType.Scanbody,
                ToothPartType.ScanAidFor4dAnalog,
            };

            var partType = vo.As<ToothPart>().PartType;
            return markerTypes.Contains(partType);
        });
        if (marker == null)
            return;

        // The old plane is cleared first, so a ratio outside 0 to 1 leaves the marker unclipped.
        marker.ClipPlane = null;
        if (MarkerClipRatio is < 0 or > 1)
            return;

        // Example: with length 5 and ratio 0.25, newLength is 2.5, so the plane sits 2.5 below the
        // box center along Z. A ratio of 0.5 puts it at the center. The plane's normal points
        // along -Z.
        var box = marker.GetBoundingBoxO_XY(Vec3.AxisZ);
        var length = box.GetAxis(2).GetLength();
        var newLength = length * 2 * MarkerClipRatio;
        marker.ClipPlane = new CPlane(Vec3.AxisZ * -1, box.Center + Vec3.AxisZ * (newLength - length));

        _scene.EnforceDrawSoon();
    }

    private void UpdateScene()
    {
        if (_scene == null)
            return;
        
        previewSceneService.UpdatePreviewForMatching(_scene, ModelInternal?.SelectedImplantConfig);
        // A selected configuration with the prosthetic not installed skips clipping and redraw,
        // but the flags are still raised.
        if(ModelInternal?.SelectedImplantConfig != null && !IsLibraryLoaded)
        {
            RaisePropertyChanged(nameof(IsLibraryLoaded));
            RaisePropertyChanged(nameof(IsLibraryUnsigned));
            return;
        }
       
        // Reapplies the current clip ratio after the preview update.
        ClipMarker();
        _scene.Invalidate();
        
        RaisePropertyChanged(nameof(IsLibraryLoaded));
        RaisePropertyChanged(nameof(IsLibraryUnsigned));
    }

    protected override void OnModelUnloaded(MarkerMatchingForToothModel oldModel)
    {
        ModelInternal.UnRegisterPropertyChanged(this);
    }

    protected override void OnModelLoaded()
    {
        // Each model property is mapped to the view model property that depends on it. A change to
        // IsProstheticNotInstalled raises only IsLibraryLoaded.
        ModelInternal
            .RegisterOnPropertyChanged(this, (o,e)=>RaisePropertyChanged(nameof(MarkerClipRatio)), nameof(MarkerMatchingForToothModel.MarkerCutRatio))
            .RegisterOnPropertyChanged(this, (o,e)=>RaisePropertyChanged(nameof(IsNotificationForCompletionPending)), nameof(MarkerMatchingForToothModel.IsNotificationForCompletionPending))
            .RegisterOnPropertyChanged(this, (o, e) =>
            {
                UpdateScene();
                Refresh();
            },nameof(MarkerMatchingForToothModel.SelectedImplantConfig))
            .RegisterOnPropertyChanged(this, (o, e) => RaisePropertyChanged(nameof(IsLibraryLoaded)), nameof(MarkerMatchingForToothModel.IsProstheticNotInstalled));
        UpdateScene();
    }
}
