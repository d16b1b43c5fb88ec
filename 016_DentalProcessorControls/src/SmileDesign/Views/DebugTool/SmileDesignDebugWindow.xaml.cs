/*
 * Provides a debug control that keeps named views, each with an id and header, in its view model
 * and shows itself in one floating tool window. ShowDialog creates that window only when none is
 * held. It docks the window to the bottom-right corner. When the window closes, either by the user
 * or through CloseDialog, the reference is dropped so a later call builds a new one. Dispose
 * closes the window, empties the views and marks the control disposed.
 */
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.ViewModels.DebugTool;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.SmileDesign.Views.DebugTool
{
    public partial class SmileDesignDebugWindow : UserControl, IDisposable
    {
        // Keep window reference
        private DentalToolWindow _toolWindow;

        public SmileDesignDebugWindowModel ViewModel { get; }

        public bool IsDialogVisible
        {
            // Reads false whenever no window is held, including after it has been closed.
            get => _toolWindow != null && this._toolWindow.IsVisible;
            set
            {
                // Any assignment opens the window first if none exists, so setting false on a
                // control that was never shown still creates the window and then hides it.
                ShowDialog();
                this._toolWindow.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool IsDisposed { get; private set; } = false;

        public SmileDesignDebugWindow()
        {
            this.InitializeComponent();
            this.DataContext = this.ViewModel = new SmileDesignDebugWindowModel();
        }

        public void AddView(string id, string header, FrameworkElement element)
        {
            this.ViewModel.AddView(id, header, element);
        }

        public void RemoveView(string id)
        {
            this.ViewModel.RemoveView(id);
        }

        public bool ContainsView(string id)
        {
            return this.ViewModel.ContainsView(id);
        }

        public void ClearViews()
        {
            this.ViewModel.ClearViews();
        }

        public void ShowDialog()
        {
            // If window is already open, don't open a new one
            if (this._toolWindow != null)
            {
                return;
            }

            // Create and show the dialog
            this._toolWindow = new DentalHelperLib.DentalToolWindow(null, null, this, "Debug Window", "", true);
            this._toolWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            this._toolWindow.SizeToContent = SizeToContent.WidthAndHeight;
            this._toolWindow.ShowTitleBar = true;
            this._toolWindow.PositionRememberingWindow_AutoReloadOnInitialize = false;
            this._toolWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
            this._toolWindow.AllowsTransparency = true;

            // Clears the stored reference when the user closes the window, so the next ShowDialog
            // call does not return early on a closed window.
            this._toolWindow.Closed += _toolWindow_Closed;

            this._toolWindow.Show();
            // Docking runs only after Show, when the window already exists.
            this.DockWindow();

            this._toolWindow.Opacity = 1d;
        }

        private void _toolWindow_Closed(object sender, System.EventArgs e)
        {
            this._toolWindow = null;
        }

        private void DockWindow()
        {
            if (this._toolWindow == null)
            {
                return;
            }

            this._toolWindow.DockingAllowed = true;
            this._toolWindow.AnchorPositon = DentalConfig.AnchorPositon.Bottom_Right;
            this._toolWindow.UpdateAnchorFromWindowPosition(false);
        }

        public void CloseDialog()
        {
            if (this._toolWindow != null)
            {

                this._toolWindow.Close();
                // Clears the reference directly, without relying on the Closed handler.
                this._toolWindow = null;
            }
        }

        public void Dispose()
        {
            // The window is closed before the views are cleared.
            CloseDialog();
            this.ViewModel.ClearViews();
            this.IsDisposed = true;
        }
    }
}
