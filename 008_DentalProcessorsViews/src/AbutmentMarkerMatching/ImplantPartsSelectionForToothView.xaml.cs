/*
 * Code-behind for a per-tooth implant part selection view. It exposes a read-only popup anchor and
 * a bindable IsSelected flag, and it registers an Escape hotkey with its enclosing
 * ProcessorViewBase. Registration needs two things: an IImplantPartsSelectionForToothViewModel
 * data context and a parent processor. Until both are found, it retries through DataContextChanged
 * or Loaded. Each attempt first detaches both retry handlers, so at most one stays attached. Mouse
 * presses are forwarded to a ripple overlay for touch feedback.
 */
using System.Windows;
using DentalConfig;
using DentalHelperLib;
using DentalGUIHelper;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

namespace DentalProcessors.Views.AbutmentMarkerMatching
{
    public partial class ImplantPartsSelectionForToothView
    {
        /// <summary>
        /// Read-only key, so only this class can set PopupAnchor; the constructor points it at
        /// innerGrid.
        /// </summary>
        private static readonly DependencyPropertyKey PopupAnchorPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(PopupAnchor),
                typeof(FrameworkElement),
                typeof(ImplantPartsSelectionForToothView),
                new FrameworkPropertyMetadata());

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
                nameof(IsSelected),
                typeof(bool),
                typeof(ImplantPartsSelectionForToothView),
                new PropertyMetadata(default(bool)));

        public ImplantPartsSelectionForToothView()
        {            
            this.InitializeComponent();
            // Must follow InitializeComponent, because innerGrid is created there.
            this.SetValue(PopupAnchorPropertyKey, innerGrid);

            this.RegisterHotkeysWithParentProcessor();
        }

        private void RegisterHotkeysWithParentProcessor()
        {
            // Detaching first keeps repeated attempts from stacking duplicate subscriptions.
            this.DataContextChanged -= this.ImplantPartsSelectionForToothView_DataContextChanged;
            this.Loaded -= this.ImplantPartsSelectionForToothView_Loaded;

            var viewModel = this.DataContext as IImplantPartsSelectionForToothViewModel;
            if (viewModel != null)
            {
                var processorBase = UIHelper.FindParent<ProcessorViewBase>(this);
                if (processorBase != null)
                {
                    // Escape runs the view model's cancel command; the return leaves no retry
                    // handler attached, so no further registration follows from this path.
                    processorBase.RegisterHotkey(new HotkeyDefinition
                    {
                        Key = System.Windows.Input.Key.Escape,
                        HotkeyCommand = viewModel.CancelOngoingSelectionsCommand
                    });

                    return;
                }
            }

            // No data context yet: try again once one is assigned.
            if (this.DataContext == null)
            {
                this.DataContextChanged -= this.ImplantPartsSelectionForToothView_DataContextChanged;
                this.DataContextChanged += this.ImplantPartsSelectionForToothView_DataContextChanged;
                return;
            }

            // A data context exists, but it is not the expected view model or no parent processor
            // was found. If the view is not yet loaded, retry on Loaded. If it is already loaded,
            // no retry is scheduled.
            if (!this.IsLoaded)
            {
                this.Loaded -= this.ImplantPartsSelectionForToothView_Loaded;
                this.Loaded += this.ImplantPartsSelectionForToothView_Loaded;
            }
        }

        private void ImplantPartsSelectionForToothView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.RegisterHotkeysWithParentProcessor();
        }

        private void ImplantPartsSelectionForToothView_Loaded(object sender, RoutedEventArgs e)
        {
            this.RegisterHotkeysWithParentProcessor();
        }

        public bool IsSelected
        {
            get => (bool)this.GetValue(IsSelectedProperty);
            set => this.SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// Controls the ripple animation of the touch feedback.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OuterGrid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Re-raises the same press on the overlay so it can start its ripple.
            this.rippleOverlay.RaiseEvent(e);
        }

        public FrameworkElement PopupAnchor => (FrameworkElement)GetValue(PopupAnchorPropertyKey.DependencyProperty);
    }
}
