/*
 * Holds one swappable content object and passes show and hide calls on to it. When the assigned
 * value actually changes, the old content is disposed and the new one activated. Derived classes
 * change it through SetContent, which also turns it back on.
 */
using DentalConfig;
using Grpc.Core;
using GalaSoft.MvvmLight;

namespace SylaNex.AIFeatures.ViewModels;

internal class AIDesignControllerViewModel : ViewModelBase, IVisibleAware {
    private object _content;
    public object Content {
        get => _content;
        private set {
            var oldContent = _content;
            // The old content is captured before Set overwrites the field. Assigning the same
            // object makes Set return false, so it is neither disposed nor reactivated.
            if (Set(() => Content, ref _content, value)) {
                (oldContent as IDisposeAware)?.OnDispose();
                (_content as IActivateAware)?.OnActivate();
            }
        }
    }

    private bool _isContentEnabled = true;
    public bool IsContentEnabled {
        get => _isContentEnabled;
        private set => Set(() => IsContentEnabled, ref _isContentEnabled, value);
    }

    public void OnHide() {
        (_content as IVisibleAware)?.OnHide();
    }

    public void OnShow() {
        (_content as IVisibleAware)?.OnShow();
    }

    protected void SetContent(object content) {
        Content = content;
        IsContentEnabled = true;
    }

    protected void SetContentEnabled(bool isEnabled) {
        IsContentEnabled = isEnabled;
    }
}
