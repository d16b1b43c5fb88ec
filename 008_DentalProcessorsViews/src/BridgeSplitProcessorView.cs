/*
 * Sets up the bridge split view. It records the scene's visibility, transparency and
 * mouse-collider flags, shows only the current bridge, sets the buccal camera view with user
 * view-mode changes disabled, and restores the recorded flags on disposal. Key-down and mouse-up
 * handlers are on the scene only while the view model reports the splitter active. A Ctrl/Shift
 * press in a matching movement mode marks a free rotation as pending, and the next mouse-up asks
 * the view model to update the splitter once.
 */
using System.Windows.Controls;
using DentalHelperLib;
using DentalData;
using DentalProcessors.ViewModels.Interface.BridgeSplit;
using System.Windows;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalConfig;
using DentalGUIHelper;

namespace DentalProcessors.Views
{
    // Interaction logic for BridgeSplitProcessorView.xaml
    public partial class BridgeSplitProcessorView : ProcessorViewBase
    {
        /// <summary>
        /// Set by a qualifying key press and cleared by the following mouse-up after it pushes the
        /// splitter update, so one free rotation leads to at most one update.
        /// </summary>
        private bool _splitterWasRotatedFreelyUpdatePending;
        private bool _disposed;

        public BridgeSplitProcessorView(IBridgeSplitProcessorViewModel viewModel) : 
            base(viewModel)
        {
            InitializeComponent();

            AsyncAwaitHelper = new AsyncAwaitHelper(base.Dispatcher);
            // While an async operation runs, the apply/undo buttons are swapped for the helper
            // control and a busy control is shown.
            ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = ApplyAndUndoButtons;
            ProcessorAsyncSettings.ShowBusyControlWhileRunning = true;
            InitializeAsyncHelper();


            // The flags are saved before SetDefaultVisibilities changes them, so the restore calls
            // in Dispose bring back the state from before this view.
            SaveVisibilityFlags();
            SaveTransparencyAndMouseColliderFlag();
            SetDefaultVisibilities(viewModel);
            
            UpdateTransparencyAndVisibilityFlag();
            DisableViewModeChangeByUser(true);

            GetScene().Camera.SetViewMode(ViewerCamera.ViewMode.Buccal);

            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IBridgeSplitProcessorViewModel.IsSplitterActive))
            {
                return;
            }

            if (sender is not IBridgeSplitProcessorViewModel viewModel)
            {
                return;
            }

            if (viewModel.IsSplitterActive)
            {
                AttachSceneEvents();
            }
            else
            {
                DetachSceneEvents();
            }
        }

        private void AttachSceneEvents()
        {
            Scene scene = GetScene();
            if (scene is null)
            {
                return;
            }
            // Removing before adding keeps a single subscription if IsSplitterActive is reported
            // true more than once.
            scene.OnViewerKeyDown -= OnSceneKeyDown;
            scene.OnViewerKeyDown += OnSceneKeyDown;
            scene.MouseUp -= Scene_MouseUp;
            scene.MouseUp += Scene_MouseUp;

        }

        private void DetachSceneEvents()
        {
            Scene scene = GetScene();
            if (scene is null)
            {
                return;
            }
            scene.OnViewerKeyDown -= OnSceneKeyDown;
            scene.MouseUp -= Scene_MouseUp;
        }

        private void Scene_MouseUp(object? sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A mouse-up does nothing unless a qualifying key press came first and the DataContext
            // is the bridge split view model.
            if (!_splitterWasRotatedFreelyUpdatePending || DataContext is not IBridgeSplitProcessorViewModel viewModel)
            {
                return;
            }

            viewModel.UpdateSplitterAfterMouseInteraction();
            _splitterWasRotatedFreelyUpdatePending = false;
        }

        private void OnSceneKeyDown(object? sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (DataContext is not IBridgeSplitProcessorViewModel viewModel)
            {
                return;
            }

            bool ctrlPressed = (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) != 0;
            bool shiftPressed = (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0;

            // Because && binds tighter than ||, Ctrl or Shift alone qualifies in
            // SplitBridgeAndPartVisibility mode, but SplitBridge mode needs both; for example,
            // Shift alone in SplitBridge mode sets nothing.
            if ((ctrlPressed || shiftPressed) && viewModel.SelectedMovementMode == BridgeSplitterMovementMode.SplitBridgeAndPartVisibility ||
               (ctrlPressed && shiftPressed && viewModel.SelectedMovementMode == BridgeSplitterMovementMode.SplitBridge))
            {
                _splitterWasRotatedFreelyUpdatePending = true;
                viewModel.SetSplitterWasRotatedFreely();
            }
        }

        private void SetDefaultVisibilities(IBridgeSplitProcessorViewModel viewModel)
        {
            // Every jaw part is hidden first so that only the current bridge, if there is one,
            // stays visible.
            foreach (ToothPart tp in Processor.GetJaw().AllParts)
            {
                tp.Visible = false;
                SaveTransparencyAndMouseColliderFlag(tp, false);
            }

            if (viewModel.CurrentBridge is not null)
            {
                viewModel.CurrentBridge.Visible = true;
                // A negative transparency mode leaves the bridge's opacity unchanged, while zero
                // or above makes it half transparent.
                if (Config.ApplicationSettings.BridgeSplitTransparencyMode >= 0)
                {
                    viewModel.CurrentBridge.Opacity = 0.5;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // A second Dispose call returns here without restoring anything again.
            if (_disposed)
            {
                return;
            }

            try
            {
                // The finally block still disposes the base and marks this view disposed if
                // detaching or restoring throws.
                DetachSceneEvents();
                RestoreTransparencyAndMouseColliderFlag();
                RestoreVisibilityFlags();
            }
            finally
            {
                base.Dispose(disposing);
                _disposed = true;
            }
        }
    }

}
