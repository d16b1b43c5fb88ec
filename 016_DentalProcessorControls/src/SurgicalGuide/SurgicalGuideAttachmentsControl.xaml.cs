/*
 * Hosts the attachment tools of the surgical guide editor. The user picks a model attachment from
 * a library, places it on the active guide layer by clicking in the 3D scene, tunes it with
 * sliders, selects or deletes model and text attachments, runs a merged-guide preview and applies
 * printer presets. Everything works through the Processor, which is reached through
 * ProcessorControl, so ProcessorControl must be set before the Loaded event. Loaded then calls
 * Init, which loads the library, builds the sliders and subscribes to the scene events. The
 * library entry parameters are kept mapped to their sliders, and the selected model and text
 * attachments drive the deletion and placement flags, so every change to them raises the derived
 * properties for the XAML bindings.
 */
namespace DentalProcessorControls.SurgicalGuide
{
    using EnumerableExtensions;
    using PrinterPresets;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Forms.Integration;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for SurgicalGuideAttachmentsControl.xaml
    /// </summary>
    public partial class SurgicalGuideAttachmentsControl :
        UserControl,
        INotifyPropertyChanged,
        IDisposable
    {
        #region Fields
        /// <summary>
        /// Defaults to false. When true, IsAttachmentPlacementActive no longer requires the control
        /// to be visible. UserControl_Loaded copies the value to the text attachment control, and
        /// it does so only at that moment, so later changes are not forwarded.
        /// </summary>
        public static readonly DependencyProperty IgnoreAttachmentControlVisibilityProperty = DependencyProperty.Register(nameof(IgnoreAttachmentControlVisibility), typeof(bool), typeof(SurgicalGuideAttachmentsControl), new PropertyMetadata(false));

        /// <summary>
        /// Tolerance for comparing RadialOffsetSocket values. Two attachments whose offsets differ
        /// by 0.001 or less count as using the same offset.
        /// </summary>
        private const double EPSILON = 0.001;

        /// <summary>
        /// The member names are used as parameter ids through ToString or nameof and are compared
        /// against the Id of library parameters and the keys of an attachment's Params. The numeric
        /// enum values are never used.
        /// </summary>
        private enum ModelAttachmentParameterIDs
        {
            Diameter,
            Length,
            Height,
            SocketDiameter,
            SocketDepth,
            RadialOffsetSocket,
            /// <summary>
            /// This id contains "_Hidden", so PopulateSelectedAttachmentParameters collapses its
            /// slider through the case-insensitive "_hidden" check. The value is still kept up to
            /// date by UpdateSocketDiameterWithRadialOffsetForModelAttachments.
            /// </summary>
            SocketDiameterWithRadialOffset_Hidden,
            TubeDiameter,
            Thickness,
            BallDiameter
        };

        /// <summary>
        /// Backing field of ProcessorControl. The Processor property is read through it, so nearly
        /// every method here returns early while it is null.
        /// </summary>
        private SurgicalGuideAddRemoveStructuresProcessorControl _processorControl = null;

        /// <summary>
        /// Taken from Processor.ModelAttachmentLib in SetupModelAttachmentPlacement. It stays null
        /// before that call, and PopulateAttachmentLibraries returns without doing anything while
        /// it is null.
        /// </summary>
        private DentalData.ModelAttachmentLibrary _modelAttachmentLibrary = null;
        /// <summary>
        /// Maps each parameter of the library entry selected in the combo box to the slider built
        /// for it. PopulateSelectedAttachmentParameters clears and refills it, and all slider
        /// lookups by id or construction parameter search it in a linear scan.
        /// </summary>
        private Dictionary<DentalData.ModelAttachmentLibraryEntry.Parameter, DentalGUIHelper.ValueSlider> _modelAttachmentParametersToSliders = null;
        private DentalProcessors.ModelAttachment _selectedModelAttachment = null;
        private DentalProcessors.SurgicalGuideTextAttachment _selectedTextAttachment = null;

        private bool _previewModeIsAvailable = false;

        /// <summary>
        /// Set when the preview computation ends with a user break. It stops the failure message
        /// box from showing, and it tells PreviewToggleButton_Unchecked not to cancel the async
        /// helper a second time.
        /// </summary>
        private bool _previewWasCancelled = false;

        /// <summary>
        /// Only one input of IsDeletionOfSelectedAttachmentPossible. The getter also requires that
        /// preview is off and that an attachment is selected.
        /// </summary>
        private bool _isDeletionOfSelectedAttachmentPossible = true;

        /// <summary>
        /// Only one input of IsDeletionOfAllAttachmentsPossible. The getter also requires that
        /// preview is off and that the current working jaw has at least one attachment.
        /// </summary>
        private bool _isDeletionOfAllAttachmentsPossible = true;

        /// <summary>
        /// Collection of AttachmentLibraries.
        /// </summary>
        private List<DentalData.ModelAttachmentLibraryEntry> _attachmentLibraryList = new List<DentalData.ModelAttachmentLibraryEntry>();

        /// <summary>
        /// Collection of AttachmentLibraries.
        /// </summary>
        private System.Windows.Data.CollectionViewSource _attachmentLibraryCollectionViewSource = null;
        #endregion // Fields

        /// <summary>
        /// Builds the XAML tree and applies translations. Real initialization waits for
        /// UserControl_Loaded, because the Processor is not known until ProcessorControl is
        /// assigned.
        /// </summary>
        public SurgicalGuideAttachmentsControl()
        {
            this.InitializeComponent();

            // Add language support
            DentalConfig.VisualTreeConfigurator.Walk(this);

            // Binding to itself lets the XAML bindings read this control's properties and listen
            // to its PropertyChanged event.
            this.DataContext = this;

            // At construction ProcessorControl is still null, so Processor is null and this call
            // returns at once. It only matters once a Processor exists.
            this.AddRemoveEvents(false);
        }

        #region Properties

        /// <summary>
        /// Returns null when there is no parent control or when the parent's processor is of
        /// another type, so callers only have to check for null.
        /// </summary>
        public DentalProcessors.SurgicalGuideAddRemoveStructuresProcessor Processor
        {
            get
            {
                if (this.ProcessorControl == null ||
                    this.ProcessorControl.Processor is DentalProcessors.SurgicalGuideAddRemoveStructuresProcessor == false)
                {
                    return null;
                }

                return this.ProcessorControl.Processor as DentalProcessors.SurgicalGuideAddRemoveStructuresProcessor;
            }
        }

        /// <summary>
        /// Parent control
        /// </summary>
        public SurgicalGuideAddRemoveStructuresProcessorControl ProcessorControl
        {
            get
            {
                return _processorControl;
            }
            // Forwards the same parent to the text attachment control so that both controls work
            // on one processor. No PropertyChanged is raised here, so dependent bindings update
            // only when other code raises them.
            set
            {
                _processorControl = value;
                if (this.textAttachmentControl != null)
                {
                    this.textAttachmentControl.ProcessorControl = value;
                }
            }
        }

        /// <summary>
        /// Is preview mode currently running?
        /// </summary>
        public bool PreviewModeIsRunning
        {
            get
            {
                if (this.Processor == null)
                {
                    return false;
                }

                return this.Processor.PreviewModeIsRunning;
            }
            // The value is dropped silently unless the whole chain from Processor to the parent's
            // AttachmentLayersDataGrid exists. Both deletion flags are raised too, because their
            // getters turn false while preview runs.
            set
            {
                if (this.Processor == null ||
                    this.ProcessorControl == null ||
                    this.ProcessorControl.surgicalGuideLayerCreatorControl == null ||
                    this.ParentControl == null ||
                    this.ParentControl.AttachmentLayersDataGrid == null)
                {
                    return;
                }

                this.Processor.PreviewModeIsRunning = value;

                this.RaisePropertyChanged(nameof(this.PreviewModeIsRunning));

                this.RaisePropertyChanged(nameof(this.IsDeletionOfSelectedAttachmentPossible));

                this.RaisePropertyChanged(nameof(this.IsDeletionOfAllAttachmentsPossible));
            }
        }

        /// <summary>
        /// Does this guide layer have any attachment at all?
        /// </summary>
        public bool HasAnyAttachmentForCurrentWorkingJaw
        {
            // Computed on every read with no backing field. Code that adds or removes attachments
            // must raise PropertyChanged for it, and for PreviewModeIsAvailable, which depends on
            // it.
            get
            {
                return this.Processor != null && this.Processor.IsAnyAttachmentsForCurrentWorkingJaw;
            }
        }

        /** Begin Model Attachment Properties **/

        /// <summary>
        /// The currently selected model attachment
        /// </summary>
        public DentalProcessors.ModelAttachment SelectedModelAttachment
        {
            get
            {
                return _selectedModelAttachment;
            }
            // Assigning the same instance does nothing. Otherwise the previous attachment is
            // deactivated first and then replaced. A non-null value syncs the combo box and
            // rebuilds the sliders from that attachment's values. Null ends placement and may
            // report mixed radial offsets.
            set
            {
                if (_selectedModelAttachment == value)
                {
                    return;
                }

                this.ActivateDeactiveModelAttachment(_selectedModelAttachment, false);
                _selectedModelAttachment = value;

                if (_selectedModelAttachment != null)
                {
                    // The handler is detached around this assignment because
                    // ModelAttachmentSelection_Changed would set SelectedModelAttachment back to
                    // null and check the add button, which would undo the selection being made
                    // here.
                    this.modelAttachmentsSelectionComboBox.SelectionChanged -= this.ModelAttachmentSelection_Changed;
                    this.modelAttachmentsSelectionComboBox.SelectedItem = _selectedModelAttachment.LibraryEntry;
                    this.modelAttachmentsSelectionComboBox.SelectionChanged += this.ModelAttachmentSelection_Changed;

                    // The attachment is already assigned at this point, so the rebuilt sliders
                    // start from its stored parameter values and not from the library defaults.
                    this.PopulateSelectedAttachmentParameters();
                    _isDeletionOfSelectedAttachmentPossible = true;
                    _isDeletionOfAllAttachmentsPossible = true;

                    // else we're going to create a NEW model attachment
                }
                else
                {
                    // On deselection outside add mode, every attachment's RadialOffsetSocket is
                    // compared with the slider. For example, with the slider at 0.20 and one
                    // attachment at 0.25, the difference of 0.05 exceeds EPSILON, so the slider is
                    // cleared to null and one notification is shown before the loop stops.
                    var radialOffsetSocketSlider = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.RadialOffsetSocket.ToString());

                    // we want to update RadialOffsetSocket value after Nesting when multiple model attachments were used (MAI-46252)
                    if (radialOffsetSocketSlider != null && radialOffsetSocketSlider.Value.HasValue &&
                        // only when not adding a new attachment
                        (this.addAttachmentButton.IsChecked.GetValueOrDefault() == false))
                    {
                        // determine if all model attachments are using the same RadialOffsetSocket
                        foreach (DentalProcessors.ModelAttachment attachment in this.Processor.AllModelAttachments)
                        {
                            if (attachment.Params.TryGetValue(ModelAttachmentParameterIDs.RadialOffsetSocket.ToString(), out double radialOffsetSocket) &&
                                Math.Abs(radialOffsetSocket - radialOffsetSocketSlider.Value.Value) > EPSILON)
                            {
                                // different
                                radialOffsetSocketSlider.Value = null;
                                // Shown at most once for each deselection because of the break
                                // below. A slider left at null is ignored by
                                // CustomParameterValueChanged until the user sets a value again.
                                DentalGUIHelper.SolverenNotification.Show(
                                    DentalConfig.ConfigBase.Translation["SurgicalGuideAttachmentsControl.MixedModelAttachmentParameters.Message"],
                                    DentalConfig.ConfigBase.Translation["SurgicalGuideAttachmentsControl.MixedModelAttachmentParameters.Title"],
                                    MessageBoxImage.Information,
                                    true);
                                break;
                            }
                        }
                    }

                    // no model attachment is selected
                    this.IsAttachmentPlacementActive = false;
                }
                // All three properties depend on the selection, so they are raised in both
                // branches. The deletion getters combine the flags set above with the current
                // preview and attachment state.
                this.RaisePropertyChanged(nameof(this.IsSelectedAttachmentAvailable));
                this.RaisePropertyChanged(nameof(this.IsDeletionOfSelectedAttachmentPossible));
                this.RaisePropertyChanged(nameof(this.IsDeletionOfAllAttachmentsPossible));
            }
        }

        /** End Model Attachment Properties **/

        /** Begin Text Attachment Properties **/

        /// <summary>
        /// The currently selected text attachment
        /// </summary>
        public DentalProcessors.SurgicalGuideTextAttachment SelectedTextAttachment
        {
            get
            {
                return _selectedTextAttachment;
            }
            // Unlike the model setter, there is no equality check and no deactivation of the
            // previous text attachment. A null value leaves the deletion flags as they were, but
            // the getters still return false because nothing is selected.
            set
            {
                _selectedTextAttachment = value;

                if (_selectedTextAttachment != null)
                {
                    _isDeletionOfSelectedAttachmentPossible = true;
                    _isDeletionOfAllAttachmentsPossible = true;
                }

                this.RaisePropertyChanged(nameof(this.IsSelectedAttachmentAvailable));
                this.RaisePropertyChanged(nameof(this.IsDeletionOfSelectedAttachmentPossible));
                this.RaisePropertyChanged(nameof(this.IsDeletionOfAllAttachmentsPossible));
            }
        }

        /** End Text Attachment Properties **/

        /// <summary>
        /// Is any attachment selected?
        /// </summary>
        public bool IsSelectedAttachmentAvailable
        {
            // True when either kind of attachment is selected. It decides whether the settings
            // group is shown and whether deletion of the selected attachment can be enabled.
            get
            {
                return this.SelectedModelAttachment != null || this.SelectedTextAttachment != null;
            }
        }

        /// <summary>
        /// Is attachment placement active?
        /// </summary>
        public bool IsAttachmentPlacementActive
        {
            // Combines the processor's flag with visibility. A hidden control reports false even
            // while the processor is placing, unless IgnoreAttachmentControlVisibility is set. The
            // sliders bind IsEnabled to this value.
            get
            {
                var isSurgicalGuideAttachmentsControlVisible = this.IsVisible || this.IgnoreAttachmentControlVisibility;
                return this.Processor?.IsAttachmentPlacementActive == true && isSurgicalGuideAttachmentsControlVisible;
            }
            // Writes through to the processor. Without a processor nothing is stored and no
            // PropertyChanged is raised.
            private set
            {
                if (this.Processor == null)
                {
                    return;
                }

                this.Processor.IsAttachmentPlacementActive = value;

                this.RaisePropertyChanged(nameof(this.IsAttachmentPlacementActive));
            }
        }

        public bool IgnoreAttachmentControlVisibility
        {
            get => (bool)this.GetValue(IgnoreAttachmentControlVisibilityProperty);
            set => this.SetValue(IgnoreAttachmentControlVisibilityProperty, value);
        }

        /// <summary>
        /// True when the backing flag is set or when the current working jaw already has
        /// attachments to merge into a preview.
        /// </summary>
        public bool PreviewModeIsAvailable
        {
            get
            {
                return _previewModeIsAvailable ||
                        this.HasAnyAttachmentForCurrentWorkingJaw;
            }
        }

        /// <summary>
        /// For example, with the flag true, preview off and a model attachment selected, the result
        /// is true. Starting the preview alone turns it false without touching the flag.
        /// </summary>
        public bool IsDeletionOfSelectedAttachmentPossible
        {
            get
            {
                return
                    _isDeletionOfSelectedAttachmentPossible &&
                    !this.PreviewModeIsRunning &&
                    this.IsSelectedAttachmentAvailable;
            }
            set
            {
                _isDeletionOfSelectedAttachmentPossible = value;

                this.RaisePropertyChanged(nameof(this.IsDeletionOfSelectedAttachmentPossible));
            }
        }

        /// <summary>
        /// Each of the three conditions is needed. Preview running, or no attachment on the working
        /// jaw, disables deletion whatever the flag says.
        /// </summary>
        public bool IsDeletionOfAllAttachmentsPossible
        {
            get
            {
                return
                    _isDeletionOfAllAttachmentsPossible &&
                    !this.PreviewModeIsRunning &&
                    this.HasAnyAttachmentForCurrentWorkingJaw;
            }
            set
            {
                _isDeletionOfAllAttachmentsPossible = value;

                this.RaisePropertyChanged(nameof(this.IsDeletionOfAllAttachmentsPossible));
            }
        }

        /// <summary>
        /// PopulateAttachmentLibraries clears and refills this same list instance, so the setter
        /// does not run then. That method raises PropertyChanged and refreshes the view itself.
        /// </summary>
        public List<DentalData.ModelAttachmentLibraryEntry> AttachmentLibraryList
        {
            get
            {
                return _attachmentLibraryList;
            }
            set
            {
                _attachmentLibraryList = value;

                this.RaisePropertyChanged(nameof(this.AttachmentLibraryList));
            }
        }

        /// <summary>
        /// Grouped attachment library
        /// </summary>
        public CollectionViewSource AttachmentLibraryCollectionViewSource
        {
            get
            {
                return _attachmentLibraryCollectionViewSource;
            }
            // Reassigning the same CollectionViewSource raises nothing.
            // PopulateAttachmentLibraries often picks the same resource again, so it refreshes the
            // view explicitly.
            set
            {
                if (_attachmentLibraryCollectionViewSource == value)
                {
                    return;
                }

                _attachmentLibraryCollectionViewSource = value;

                this.RaisePropertyChanged(nameof(this.AttachmentLibraryCollectionViewSource));
            }
        }

        /// <summary>
        /// Is any Model Attachment Library available?
        /// </summary>
        public bool IsModelAttachmentLibraryAvailable => this._modelAttachmentLibrary?.Count > 0;

        /// <summary>
        /// Returns true when the attachment buttons (add attachment) should be shown to the user.
        /// </summary>
        public bool CanAttachmentButtonsBeShown => this.printerPresetsTab.IsSelected is false &&
            (
                this.textAttachmentTab.IsSelected ||
                this.IsModelAttachmentLibraryAvailable
            );

        /// <summary>
        /// Hint shown when ModelAttachmentLibrary is empty.
        /// </summary>
        public string NoModelAttachmentLibraryAvailableHint => DentalConfig.ConfigBase.Translation.StringFormat(
            "SurgicalGuideAttachmentsControl.NoModelAttachmentLibraryAvailable.Message",
            DentalProcessors.SurgicalGuideAddRemoveStructuresProcessor.ModelAttachmentLibDirRelative);

        /// <summary>
        /// Exposes the shared preset library singleton to the XAML bindings. Every instance of this
        /// control sees the same object.
        /// </summary>
        public DentalHelperLib.PrinterPresetLibrary PrinterPresetLibrary => DentalHelperLib.PrinterPresetLibrary.SingleInstance;

        /// <summary>
        /// Returns true when printerpresets can be shown to the user.
        /// </summary>
        public bool PrinterPresetsCanBeApplied
        {
            // Presets apply only while the preset view model exists and is active, and only once
            // the current working jaw has a base guide layer. Any missing link in that chain
            // yields false.
            get
            {
                if (this.PrinterPresetViewModel is null)
                {
                    return false;
                }

                if (this.PrinterPresetViewModel.IsActive)
                {
                    // Each step of this chain may be null. A missing processor, jaw, guide data or
                    // base layer yields false instead of throwing.
                    return this.Processor?.GetJaw()?.SurgicalGuideData?.GetBaseLayerByJawTypeIfExisting(this.Processor.CurrentWorkingJaw) != null;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true when there are printerpresets known by the application.
        /// </summary>
        public bool PrinterPresetsCanBeShown => DentalData.ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.SurgicalGuideAddRemoveStructuresProcessorShowPrinterPresetsTab;

        /// <summary>
        /// Resolved once per control from the dependency locator when the control is built. Code
        /// elsewhere uses ?. on it, so a missing registration leaves presets unused instead of
        /// failing.
        /// </summary>
        public PrinterPresetViewModel PrinterPresetViewModel { get; set; } = DentalConfig.Ioc.DependencyLocator.GetDependency<PrinterPresetViewModel>();

        /// <summary>
        /// Get the parent control of this type
        /// </summary>
        private SurgicalGuideStackingAndAttachmentControl ParentControl
        {
            // Walks from the parent processor control through the layer creator to the stacking
            // and attachment control. It is null when any link is missing, and
            // PreviewModeIsRunning then refuses to change.
            get
            {
                return this.ProcessorControl?.surgicalGuideLayerCreatorControl?.surgicalGuideStackingAndAttachmentControl;
            }
        }
        #endregion // Properties

        #region IDisposable support

        /// <summary>
        /// Calls Dispose(true).
        /// </summary>
        public void Dispose()
        {
            // Delegates to Dispose(true). The same teardown runs whatever argument is passed.
            this.Dispose(true);
        }

        /// <summary>
        /// The teardown order matters. Scene and processor events go first so that no handler runs
        /// on a half-torn-down control. Then the sliders and wheel shortcuts are cleared and the
        /// text control is disposed. The last step detaches from the preset singleton.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.AddRemoveEvents(false);

            this.RemoveAttachmentSettingsControl();

            this.textAttachmentControl?.Dispose();

            this.PrinterPresetViewModel?.Unload();
            // The singleton outlives this control. Without this unsubscribe, its event would keep
            // the control reachable and keep calling PrinterPresetConstructionParametersChanged.
            DentalHelperLib.PrinterPresetLibrary.SingleInstance.ConstructionParamSettingChanged -= this.PrinterPresetConstructionParametersChanged;
            DentalHelperLib.PrinterPresetLibrary.SingleInstance.ReleaseProcessor();
        }

        #endregion IDisposable support

        #region Logic
        /// <summary>
        /// Initializes model attachment placement, printer presets and events.
        /// </summary>
        private void Init()
        {
            // Runs from UserControl_Loaded. Without a processor nothing is set up, and the scene
            // events stay unsubscribed until Activate is called with a processor present.
            if (this.Processor == null)
            {
                return;
            }

            this.SetupModelAttachmentPlacement();

            this.SetupPrinterPresets();

            // Always unsubscribes before subscribing, so running Init again after a repeated
            // Loaded event does not attach the handlers twice.
            this.AddRemoveEvents(true);

            // These computed properties read the processor's attachments, which only became
            // available through setup, so the bindings are told to read them again.
            this.RaisePropertyChanged(nameof(this.HasAnyAttachmentForCurrentWorkingJaw));

            this.RaisePropertyChanged(nameof(this.IsDeletionOfAllAttachmentsPossible));

            this.RaisePropertyChanged(nameof(this.PreviewModeIsAvailable));
        }

        /// <summary>
        /// Populates the combo box with the contents of the attachment library
        /// </summary>
        public void PopulateAttachmentLibraries()
        {
            // Needs a parent with at least one guide layer, a loaded library and an active guide
            // layer. Otherwise the current list and sliders are left untouched.
            if (this.Processor == null || this.ProcessorControl == null ||
                this.ProcessorControl.AllGuideLayers.Count == 0 ||
                this._modelAttachmentLibrary == null ||
                this.Processor.ActiveGuideLayer == null)
            {
                return;
            }

            // Detached while the list is rebuilt and the first item is selected, so that
            // ModelAttachmentSelection_Changed does not clear the selection or check the add
            // button during the refill. It is re-attached further down.
            this.modelAttachmentsSelectionComboBox.SelectionChanged -= this.ModelAttachmentSelection_Changed;
            this.AttachmentLibraryList.Clear();

            // Copy all attachment entries which are applicable for current active layer
            foreach (DentalData.ModelAttachmentLibraryEntry attchEntry in this._modelAttachmentLibrary.Values.Where(x => this.Processor.IsApplicableAttachmentEntry(
                x, this.Processor.ActiveGuideLayer, this.Processor.ActiveGuideLayer.IsBaseLayer || this.Processor.ActiveGuideLayer.IsUsedAsStackableLayer)))
            {
                // Entries are filtered against the active layer. The third argument is true when
                // that layer is a base layer or is used as a stackable layer.
                AttachmentLibraryList!.Add(attchEntry);
            }

            // Use grouped entries when all of them are in a group
            bool useGroupedAttachmentEntries = AttachmentLibraryList.All(attch => !string.IsNullOrWhiteSpace(attch.GroupName));

            // All() is true for an empty list, so when no entry applies the grouped view is
            // chosen. With entries, a single entry without a group name switches to the ungrouped
            // view.
            this.AttachmentLibraryCollectionViewSource = useGroupedAttachmentEntries ? FindResource("GroupedModelAttachmentCollectionViewSource") as CollectionViewSource
                : FindResource("UngroupedModelAttachmentCollectionViewSource") as CollectionViewSource;

            this.RaisePropertyChanged(nameof(this.AttachmentLibraryList));
            this.RaisePropertyChanged(nameof(this.IsModelAttachmentLibraryAvailable));

            // The list is a plain List that has been changed in place and raises no collection
            // events, so the view is refreshed by hand to show the new entries.
            this.AttachmentLibraryCollectionViewSource.View.Refresh();

            // Set first item as default
            if (this.AttachmentLibraryCollectionViewSource.View.IsEmpty == false)
            {
                // The selection is set while the handler is detached, so the sliders for the first
                // entry are built by this explicit call.
                this.modelAttachmentsSelectionComboBox.SelectedIndex = 0;
                this.PopulateSelectedAttachmentParameters();
            }

            this.modelAttachmentsSelectionComboBox.SelectionChanged += this.ModelAttachmentSelection_Changed;

            // The list now reflects the active layer, which can change whether a base layer exists
            // for the preset tab.
            this.RaisePropertyChanged(nameof(this.PrinterPresetsCanBeApplied));
        }

        /// <summary>
        /// Add, remove the events to the processor
        /// </summary>
        /// <param name="trueAddFalseRemove">True: add, false: remove</param>
        private void AddRemoveEvents(bool trueAddFalseRemove)
        {
            // Without a processor and scene there is nothing to detach from, so this returns
            // early. The method always removes first, and removing a handler that is not
            // subscribed is harmless, so repeated adds never double-subscribe.
            if (this.Processor == null || this.Processor.GetScene() == null)
            {
                return;
            }

            this.Processor.GetScene().OnMouseMoveOverObject -= this.Scene_OnMouseMoveOverObject;
            this.Processor.GetScene().OnMouseLeaveObject -= this.Scene_OnMouseLeaveObject;
            this.Processor.GetScene().OnMouseDownObject -= this.Scene_OnMouseDownObject;
            this.Processor.GetScene().OnViewerKeyDown -= this.Scene_OnViewerKeyDown;

            this.Processor.GetScene().MouseDown -= this.Scene_MouseDown;
            this.Processor.GetScene().MouseUp -= this.Scene_MouseUp;
            this.Processor.GetScene().MouseDoubleClick -= this.Scene_OnMouseDoubleClick;
            // The wheel shortcuts are cleared in both modes. After a re-subscribe they are only
            // set again by SetMouseWheelShortcutsToParametersOfSelectedAttachment.
            this.Processor.GetScene().MouseWheelShiftSlider = null;
            this.Processor.GetScene().MouseWheelControlSlider = null;

            this.Processor.OnAddRemoveAttachmentEvent -= this.OnAddRemoveAttachment;

            // The freeforming settings changer is optional, so its end event is only handled when
            // it exists.
            if (this.Processor.FFSettingsChanger != null)
            {
                this.Processor.FFSettingsChanger.OnFreeformingEnd -= this.OnFreeformingEnd;
            }

            if (trueAddFalseRemove)
            {
                this.Processor.GetScene().OnMouseMoveOverObject += this.Scene_OnMouseMoveOverObject;
                this.Processor.GetScene().OnMouseLeaveObject += this.Scene_OnMouseLeaveObject;
                this.Processor.GetScene().OnMouseDownObject += this.Scene_OnMouseDownObject;
                this.Processor.GetScene().OnViewerKeyDown += this.Scene_OnViewerKeyDown;

                this.Processor.GetScene().MouseDown += this.Scene_MouseDown;
                this.Processor.GetScene().MouseUp += this.Scene_MouseUp;
                this.Processor.GetScene().MouseDoubleClick += this.Scene_OnMouseDoubleClick;

                this.Processor.OnAddRemoveAttachmentEvent += this.OnAddRemoveAttachment;

                if (this.Processor.FFSettingsChanger != null)
                {
                    this.Processor.FFSettingsChanger.OnFreeformingEnd += this.OnFreeformingEnd;
                }
            }
        }

        // Reused from the implant class, without Implant specific features
        private void SetupModelAttachmentPlacement()
        {
            // Resets the placement state for the current processor: it takes the library, replaces
            // the slider map with an empty one, clears both selections and rebuilds the combo box
            // with its sliders.
            if (this.Processor == null || this.Processor.GetJaw() == null)
            {
                return;
            }

            _modelAttachmentLibrary = this.Processor.ModelAttachmentLib;
            _modelAttachmentParametersToSliders = new Dictionary<DentalData.ModelAttachmentLibraryEntry.Parameter, DentalGUIHelper.ValueSlider>();
            // If nothing was selected, the setter returns at once. Otherwise the old attachment is
            // deactivated. Because the slider map was just replaced by an empty one, the radial
            // offset check finds no slider and shows no message.
            this.SelectedModelAttachment = null;

            // The text selection is cleared only when the text tab is the active one.
            if (this.textAttachmentTab != null && this.textAttachmentTab.IsSelected && this.textAttachmentControl != null)
            {
                this.textAttachmentControl.SelectedTextAttachment = null;
            }

            // Also selects the first applicable library entry and builds its sliders.
            this.PopulateAttachmentLibraries();
        }

        /// <summary>
        /// The parameter descriptions are used as the tooltips on the sliders
        /// that are created and added dynamically to the tool panel in the
        /// model attachment control.
        /// </summary>
        private void PopulateSelectedAttachmentParameters()
        {
            // With no library entry or no processor, the old sliders stay in place. The settings
            // group is shown only when some attachment is selected.
            if (this.modelAttachmentsSelectionComboBox == null || (DentalData.ModelAttachmentLibraryEntry)this.modelAttachmentsSelectionComboBox.SelectedItem == null || this.Processor == null)
            {
                this.groupBoxSettings.Visibility = (IsSelectedAttachmentAvailable ? Visibility.Visible : Visibility.Collapsed);
                return;
            }

            // The old sliders and their wheel shortcuts are removed first, so the panel never
            // holds sliders of two different library entries.
            this.RemoveAttachmentSettingsControl();
            // always use global restrictions when modyfing Model Attachment parameters (MAI-41373)
            this.Processor.FFSettingsChanger.UseGlobalRestrictions = true;

            // Despite its name, this is the selected library entry. Its Parameters list drives how
            // many sliders are built.
            DentalData.ModelAttachmentLibraryEntry selectedAttachmentParameter = this.modelAttachmentsSelectionComboBox.SelectedItem as DentalData.ModelAttachmentLibraryEntry;

            // Loop through all of the library entry's parameters and use them to create the sliders
            // The sliders will be added to the tool bar
            this._modelAttachmentParametersToSliders.Clear();

            if (selectedAttachmentParameter.Parameters != null)
            {
                this.groupBoxSettings.Visibility = Visibility.Visible;
                // A single one-way binding shared by all sliders. Except for RadialOffsetSocket,
                // sliders are disabled whenever attachment placement is not active.
                Binding isActivePropertyBinding = new Binding(nameof(IsAttachmentPlacementActive))
                {
                    Source = this,
                    Mode = BindingMode.OneWay
                };

                foreach (DentalData.ModelAttachmentLibraryEntry.Parameter operationParameter in selectedAttachmentParameter.Parameters)
                {
                    var paramValueSlider = new DentalGUIHelper.ValueSlider();

                    // User-defined parametric parameters take their range and default from the
                    // library entry and step by 0.1. All other parameters take their range from
                    // the construction parameter definition, and the value given there becomes the
                    // slider's default.
                    if (operationParameter.ConstructionParam == DentalData.ConstructionParam.SurgicalGuide_UserDefined_ModelAttachment_Parametric)
                    {
                        paramValueSlider.MinSlider = operationParameter.Min;
                        paramValueSlider.MaxSlider = operationParameter.Max;
                        paramValueSlider.Value = operationParameter.Default;

                        paramValueSlider.SmallChange = 0.1;
                    }
                    else
                    {
                        // Apply min, max and value from construction parameter definition
                        this.ProcessorControl?.ConfigureValueSliderFromParam(this.Processor.ApplicableTeeth, operationParameter.ConstructionParam, paramValueSlider, applyValueFromConstructionParameter: false);

                        // OPDEV-3142: Store static default for comparison during evaluation (must be assigned first result from ConfigureValueSliderFromParam(...)).
                        paramValueSlider.DefaultValue = paramValueSlider.Value!.Value;
                    }

                    // A parameter whose range is a single point equal to its value cannot be
                    // adjusted, so its slider is hidden. For example, min, max and value all at
                    // 2.0 hide it.
                    if (paramValueSlider.MinSlider == paramValueSlider.MaxSlider && paramValueSlider.MinSlider == paramValueSlider.Value)
                    {
                        paramValueSlider.Visibility = Visibility.Collapsed;
                    }

                    // The negative right margin lets the slider reach 10 units past the panel's
                    // right edge.
                    paramValueSlider.Margin = new Thickness(1, 1, -10, 1);
                    paramValueSlider.Decimals = operationParameter.Decimals;
                    paramValueSlider.Unit = operationParameter.Unit;
                    paramValueSlider.Description = operationParameter.TranslatedName;
                    // The parameter is stored on the slider. CustomParameterValueChanged reads it
                    // back from Tag to learn the id and scope of the change.
                    paramValueSlider.Tag = operationParameter;
                    // Case-insensitive, so ids such as SocketDiameterWithRadialOffset_Hidden get a
                    // collapsed slider that still follows value changes.
                    if (operationParameter.Id.Contains("_hidden", StringComparison.OrdinalIgnoreCase))
                    {
                        paramValueSlider.Visibility = Visibility.Collapsed;
                    }

                    // If we're modifying an existing attachment, populate the values with the current values
                    if (this.SelectedModelAttachment != null && this.SelectedModelAttachment.Params.TryGetValue(operationParameter.Id, out double operationParamValue))
                    {
                        // Only the minimum is widened, so that the stored value fits. For example,
                        // min 1.0 and a stored 0.8 give min 0.8. A stored value above the maximum
                        // is passed on as it is.
                        paramValueSlider.MinSlider = Math.Min(paramValueSlider.MinSlider, operationParamValue);
                        paramValueSlider.Value = operationParamValue;
                    }

                    // Hook up events
                    paramValueSlider.ValueChanged += this.CustomParameterValueChanged;
                    // Fires when the user finishes a change. It runs the wall thickness check for
                    // that slider and then revalidates the attachments.
                    paramValueSlider.ValueChangeCompleted += this.CustomParameterValueChangeCompleted;

                    // When new attachment is added - the active attachment does not exits. RadialOffSetslider should be always active to support dynamic Socket screw diameter adjustment.
                    if (string.Equals(
                            operationParameter.Id,
                            nameof(ModelAttachmentParameterIDs.RadialOffsetSocket)) == false)
                    {
                        // RadialOffsetSocket stays enabled while no attachment is being placed, so
                        // the socket diameter can be adjusted for all attachments. All other
                        // sliders follow the placement state.
                        paramValueSlider.SetBinding(IsEnabledProperty, isActivePropertyBinding);
                    }

                    // Add to listing of sliders and model attachment parameter
                    this.attachmentSettings.Children.Add(paramValueSlider);
                    // The keys are the parameter objects of the entry, so a parameter object
                    // listed twice in one entry would make this Add throw.
                    _modelAttachmentParametersToSliders.Add(operationParameter, paramValueSlider);
                }

                // Runs after every slider exists, because it looks the sliders up by id.
                this.AdjustConnectorAttachmentRelatedParameterSliders(selectedAttachmentParameter);
            }
            else
            {
                this.groupBoxSettings.Visibility = Visibility.Collapsed;
            }

            // Does nothing while no attachment is selected, for example right after the library is
            // repopulated for new placement.
            this.SetMouseWheelShortcutsToParametersOfSelectedAttachment();

            // The slider values changed, so the preset library checks again whether the selected
            // preset has been modified.
            DentalHelperLib.PrinterPresetLibrary.SingleInstance.ReevaluateIsSelectedPresetModified();
        }

        /// <summary>
        /// Removes sliders inside attachmentSettings StackPanel and the mouse wheel shortcuts to them.
        /// </summary>
        private void RemoveAttachmentSettingsControl()
        {
            // Old sliders are dropped from the panel, and the scene's wheel shortcuts are cleared
            // so the mouse wheel no longer drives sliders that are gone.
            this.attachmentSettings.Children.Clear();

            if (this.Processor?.GetScene() != null)
            {
                // Remove shortcuts to changing parameters with the mouse wheel
                this.Processor.GetScene().MouseWheelShiftSlider = null;
                this.Processor.GetScene().MouseWheelControlSlider = null;
            }
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        public void CleanUp()
        {
            // Unlike Deactivate, this removes every attachment and every merged preview from the
            // processor, on top of clearing the sliders.
            this.RemoveAttachmentSettingsControl();

            this.Processor?.RemoveAllAttachments();
            this.Processor?.DeleteAllMergedGuidesForPreview();
        }

        /// <summary>
        /// Called when control is activated.
        /// </summary>
        public void Activate()
        {
            // Re-subscribes the scene events that Deactivate removed, then activates the text
            // attachment control.
            if (this.Processor == null)
            {
                return;
            }

            this.AddRemoveEvents(true);

            if (this.textAttachmentControl != null)
            {
                this.textAttachmentControl.Activate();
            }
        }

        /// <summary>
        /// Called when control is deactivated.
        /// </summary>
        public void Deactivate()
        {
            // The order matters. Events are removed first so the scene cannot start new placement
            // while the selection is being finalized. Unchecking the toggle buttons runs their
            // Unchecked handlers, which end the preview and the placement mode.
            if (this.Processor == null)
            {
                return;
            }

            this.AddRemoveEvents(false);
            this.FinalizeSelectedAttachment();
            this.IsAttachmentPlacementActive = false;
            // Unchecking a checked toggle raises Unchecked, so PreviewToggleButton_Unchecked
            // cancels a running preview and clears the merged preview views.
            this.previewToggleButton.IsChecked = false;
            this.addAttachmentButton.IsChecked = false;

            if (this.textAttachmentControl != null)
            {
                this.textAttachmentControl.Deactivate();
            }

            // All attachments are hidden in the scene while the tool is inactive. Nothing is
            // deleted.
            this.Processor.ShowHideAllAttachments(false);
        }

        /// <summary>
        /// A null attachment leaves even the placement flag unchanged. On deactivation the
        /// controller focus is cleared, so no manipulator stays attached to the mesh.
        /// </summary>
        private void ActivateDeactiveModelAttachment(DentalProcessors.ModelAttachment attachment, bool isActive)
        {
            if (this.Processor == null || attachment == null)
                return;

            this.IsAttachmentPlacementActive = isActive;

            this.Processor.ActivateDeactiveModelAttachment(attachment, isActive);

            if (isActive == false)
            {
                this.Processor.RequestControllerFocusForMesh(null);
            }
        }

        /// <summary>
        /// Finalize tooth and/or attch positioning
        /// </summary>
        public void FinalizeSelectedAttachment()
        {
            // Deselects both kinds of attachment. The model attachment's Selected flag is cleared
            // before the setter runs, and the setter then deactivates it.
            if (this.Processor == null)
            {
                return;
            }

            if (this.SelectedModelAttachment != null && this.Processor != null && this.ProcessorControl != null)
            {
                this.SelectedModelAttachment.Selected = false;
                // Goes through the setter, which deactivates the attachment and turns placement
                // off.
                this.SelectedModelAttachment = null;
                this.Processor.RequestControllerFocusForMesh(null);
            }

            if (this.SelectedTextAttachment != null)
            {
                this.SelectedTextAttachment.IsSelectedAttachment = false;
                this.SelectedTextAttachment = null;
            }
        }

        /// <summary>
        /// setup printer presets support
        /// </summary>
        private void SetupPrinterPresets()
        {
            // The preset tab is hidden by application settings, so nothing is loaded and no event
            // is attached.
            if (this.PrinterPresetsCanBeShown is false)
            {
                return;
            }

            this.PrinterPresetViewModel?.Load();

            // Passes the current processor and whether presets apply now. The subscription is
            // removed before it is added, so repeated Init calls leave only one handler.
            DentalHelperLib.PrinterPresetLibrary.SingleInstance.InitializePrinterPresetControl(this.Processor, this.PrinterPresetsCanBeApplied);
            DentalHelperLib.PrinterPresetLibrary.SingleInstance.ConstructionParamSettingChanged -= this.PrinterPresetConstructionParametersChanged;
            DentalHelperLib.PrinterPresetLibrary.SingleInstance.ConstructionParamSettingChanged += this.PrinterPresetConstructionParametersChanged;
        }

        /// <summary>
        /// Looks up by reference to the parameter object, not by id. It returns null for a null
        /// parameter or an empty map.
        /// </summary>
        private DentalGUIHelper.ValueSlider GetValueSliderForThisModelAttachmentParameter(DentalData.ModelAttachmentLibraryEntry.Parameter parameter)
        {
            if (parameter == null ||
                this._modelAttachmentParametersToSliders?.Count == 0)
            {
                return null;
            }

            // FirstOrNull yields a nullable pair, so the first .Value unwraps the pair and the
            // second takes the slider.
            var kvp = this._modelAttachmentParametersToSliders.FirstOrNull(p => p.Key == parameter);
            if (kvp == null)
            {
                return null;
            }

            return kvp.Value.Value;
        }

        /// <summary>
        /// Id matching ignores case and returns the first match. It returns null for an empty id,
        /// an empty map or an unknown id, and callers treat null as parameter not offered by the
        /// selected entry.
        /// </summary>
        private DentalGUIHelper.ValueSlider GetValueSliderForThisModelAttachmentParameterID(string parameterID)
        {
            if (string.IsNullOrEmpty(parameterID) ||
                this._modelAttachmentParametersToSliders?.Count == 0)
            {
                return null;
            }

            var kvp = this._modelAttachmentParametersToSliders.FirstOrNull(p => string.Equals(p.Key.Id, parameterID, StringComparison.OrdinalIgnoreCase));
            if (kvp == null)
            {
                return null;
            }

            return kvp.Value.Value;
        }

        /// <summary>
        /// Only connector attachment libraries have socket components. Other entries leave the
        /// sliders untouched.
        /// </summary>
        private void AdjustConnectorAttachmentRelatedParameterSliders(DentalData.ModelAttachmentLibraryEntry ma)
        {
            if (DentalProcessors.SurgicalGuideAddRemoveStructuresProcessor.IsConnectorAttachmentLibrary(ma) == false)
            {
                return;
            }

            // Null means both wall thickness groups are checked, which clamps the freshly built
            // sliders to valid ranges.
            this.CheckAndUpdateSliderBoundariesForMinimumWallThicknessOfSocketComponents(null);

            var sliderRadialOffsetSocket = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.RadialOffsetSocket.ToString());

            if (sliderRadialOffsetSocket != null)
            {
                // The slider is highlighted when its value differs from the default, and only
                // while a printer preset is selected.
                sliderRadialOffsetSocket.ChangeColorWhenNonDefaultValue = this.PrinterPresetViewModel?.SelectedPrinterPreset != null;
            }
        }

        /// <summary>
        /// Sets the radial offset in all model attachments of SurgicalGuideAddRemoveStructuresProcessor.
        /// </summary>
        private void UpdateSocketDiameterWithRadialOffsetForModelAttachments(
            double oldRadialOffsetIfAvailable = 0,
            double newRadialOffsetIfAvailable = 0,
            DentalProcessors.ModelAttachment updateOnlyThisAttachment = null)
        {
            // NaN or infinite offsets would spread invalid diameters into the attachments, so the
            // update is skipped.
            if (double.IsNaN(oldRadialOffsetIfAvailable) ||
                double.IsInfinity(oldRadialOffsetIfAvailable) ||
                double.IsNaN(newRadialOffsetIfAvailable) ||
                double.IsInfinity(newRadialOffsetIfAvailable))
            {
                return;
            }

            // iterate all and update every parameter
            foreach (DentalData.SurgicalGuideData.SurgicalGuideLayerInformation guideLayer in this.Processor.AllSurgicalGuideLayers)
            {
                if (this.Processor.GuideLayersToTheirModelAttachments.ContainsKey(guideLayer) == false)
                {
                    continue;
                }

                // iterate the attachments on this GuideLayer
                foreach (DentalProcessors.ModelAttachment modelAttachment in this.Processor.GuideLayersToTheirModelAttachments[guideLayer])
                {
                    // In single mode only updateOnlyThisAttachment is touched. A SocketDiameter
                    // parameter wins: socket 3.0 with new offset 0.2 gives 3.2. Without one, the
                    // stored value is shifted: 3.1 minus old 0.1 plus new 0.2 gives 3.2.
                    bool updateAttachment = false;
                    double updatedVal = 0;
                    if (updateOnlyThisAttachment != null)
                    {
                        // only update the specified attachment, derive its parameters from current setting instead of MA20 default
                        if (modelAttachment == updateOnlyThisAttachment)
                        {
                            if (modelAttachment.Params.TryGetValue(ModelAttachmentParameterIDs.SocketDiameter.ToString(), out double socketDiameter))
                            {
                                // we have a custom value
                                updatedVal = socketDiameter + newRadialOffsetIfAvailable;
                                updateAttachment = true;
                            }
                            else if (modelAttachment.Params.TryGetValue(ModelAttachmentParameterIDs.SocketDiameterWithRadialOffset_Hidden.ToString(), out var socketDiameterWithRadialOffset_Hidden))
                            {
                                updatedVal = socketDiameterWithRadialOffset_Hidden - oldRadialOffsetIfAvailable + newRadialOffsetIfAvailable;
                                updateAttachment = true;
                            }
                        }
                    }
                    else if (modelAttachment.Params.TryGetValue(ModelAttachmentParameterIDs.SocketDiameterWithRadialOffset_Hidden.ToString(), out var socketDiameterWithRadialOffset_Hidden))
                    {
                        // update all, only if the other attachments are new ones, or have their old value equal to the default
                        if (modelAttachment.Params.TryGetValue(ModelAttachmentParameterIDs.RadialOffsetSocket.ToString(), out var oldRadialOffset))
                        {
                            // In all mode each attachment's own stored offset serves as the old
                            // value. For example, a hidden value of 3.2 with a stored offset of
                            // 0.2 and a new offset of 0.3 becomes 3.3.
                            updatedVal = socketDiameterWithRadialOffset_Hidden - oldRadialOffset + newRadialOffsetIfAvailable;
                            updateAttachment = true;
                        }
                    }

                    // Only positive results are written. In single mode the method returns after
                    // the first write, so the attachment's RadialOffsetSocket value is left as
                    // CustomParameterValueChanged set it.
                    if (updateAttachment && updatedVal > 0)
                    {
                        modelAttachment.SetParameter(ModelAttachmentParameterIDs.SocketDiameterWithRadialOffset_Hidden.ToString(), updatedVal);
                        if (updateOnlyThisAttachment != null)
                        {
                            return;
                        }

                        // In all mode the new offset is stored on each updated attachment, so a
                        // later run uses it as that attachment's old offset.
                        modelAttachment.SetParameter(ModelAttachmentParameterIDs.RadialOffsetSocket.ToString(), newRadialOffsetIfAvailable);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a minimum wall around the socket. The socket diameter and the socket depth are
        /// each clamped below the outer diameter and height. Passing null checks both groups;
        /// passing a slider checks only the group it belongs to.
        /// </summary>
        private void CheckAndUpdateSliderBoundariesForMinimumWallThicknessOfSocketComponents(DentalGUIHelper.ValueSlider vsCurrentParameter = null)
        {
            var sliderDiameter = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.Diameter.ToString());
            var sliderHeight = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.Height.ToString());
            var sliderSocketDiameter = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.SocketDiameter.ToString());
            var sliderSocketDepth = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.SocketDepth.ToString());
            var sliderRadialOffsetSocket = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.RadialOffsetSocket.ToString());

            var minWallThickness = DentalData.ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.SurgicalGuideModelAttachmentMinimumWallThicknessForSocketComponent;

            // displayMessage will be used to inform user that the attachment parameters were adapted to follow construction limits
            bool displayMessage = false;
            // The diameter group needs all three sliders, which only connector entries provide.
            if (sliderRadialOffsetSocket != null &&
                sliderDiameter != null &&
                sliderSocketDiameter != null)
            {
                if (vsCurrentParameter == null ||
                    vsCurrentParameter == sliderDiameter ||
                    vsCurrentParameter == sliderSocketDiameter ||
                    vsCurrentParameter == sliderRadialOffsetSocket)
                {
                    // Diameter
                    var minWallThicknessWithRadialOffset = minWallThickness + sliderRadialOffsetSocket.Value.Value;
                    var sliderSocketDiameterValue = sliderSocketDiameter.Value.Value;

                    // For example, with a minimum wall of 0.5 and an offset of 0.2, the margin is
                    // 0.7. A socket of 4.5 within a diameter of 5.0 gives 5.2, which is at least
                    // 5.0, so the socket is set to 4.3. An exact fit also counts as a violation.
                    if (sliderSocketDiameterValue + minWallThicknessWithRadialOffset >= sliderDiameter.Value.Value)
                    {
                        sliderSocketDiameterValue = sliderDiameter.Value.Value - minWallThicknessWithRadialOffset;
                        displayMessage = true;
                    }

                    // Update the configuration of the socketDiamer slider
                    var sliderSocketDiameterMin = sliderDiameter.MinSlider - minWallThickness - sliderRadialOffsetSocket.Value.Value;
                    // The new range runs from the diameter's minimum minus the wall and offset up
                    // to the current diameter, so the socket slider cannot be dragged past the
                    // outer diameter.
                    sliderSocketDiameter.ConfigureSlider(sliderSocketDiameterMin, sliderDiameter.Value.Value, sliderSocketDiameterValue, true, sliderSocketDiameter.SmallChange);
                }
            }

            if (sliderHeight != null &&
                sliderSocketDepth != null)
            {
                if (vsCurrentParameter == null || sliderHeight == vsCurrentParameter || sliderSocketDepth == vsCurrentParameter)
                {
                    var sliderSocketDepthValue = sliderSocketDepth.Value.Value;

                    // For example, with a height of 6.0 and a minimum wall of 0.5, a depth of 5.8
                    // gives 6.3, which is at least 6.0, so the depth becomes 5.5.
                    if (sliderSocketDepthValue + minWallThickness >= sliderHeight.Value.Value)
                    {
                        sliderSocketDepthValue = sliderHeight.Value.Value - minWallThickness;
                        displayMessage = true;
                    }

                    // Update the configuration of the socketDepth slider
                    var sliderSocketDimeterMin = sliderHeight.MinSlider - minWallThickness;
                    // The maximum follows the current height, so the depth range shrinks and grows
                    // with the height slider.
                    sliderSocketDepth.ConfigureSlider(sliderSocketDimeterMin, sliderHeight.Value.Value, sliderSocketDepthValue, true);
                }
            }

            // One notification covers both groups, and it appears only if some value was actually
            // clamped.
            if (displayMessage)
            {
                // inform user that the parameters were changed
                DentalGUIHelper.SolverenNotification.Show(
                    DentalConfig.ConfigBase.Translation.StringFormat(
                        "SurgicalGuideAttachmentsControl.AdjustedSliderValues.MinimumThickness.Message",
                        DentalData.ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.SurgicalGuideModelAttachmentMinimumWallThicknessForSocketComponent),
                    DentalConfig.ConfigBase.Translation["SurgicalGuideAttachmentsControl.AdjustedSliderValues.MinimumThickness.Title"],
                    MessageBoxImage.Information,
                    true);
            }
        }

        /// <summary>
        /// Activates the attachment belonging to the given viewer object
        /// </summary>
        /// <param name="viewerObjectOfAttachment"></param>
        public void ActivateAttachment(DentalBaseDotNet.ViewerObject viewerObjectOfAttachment)
        {
            // Selects the attachment in the scene without changing SelectedModelAttachment.
            // Callers such as the double-click handler set that property before calling this.
            DentalBaseDotNet.ViewerObject voInner;
            if (viewerObjectOfAttachment is null == false && viewerObjectOfAttachment is DentalBaseDotNet.ViewerObject viewerObject)
            {
                voInner = viewerObject;
            }
            else
            {
                return;
            }

            DentalProcessors.ModelAttachment ma = this.Processor.FindModelAttachmentByViewerObject(voInner);
            DentalProcessors.SurgicalGuideTextAttachment ta = this.Processor.FindTextAttachmentByViewerObject(voInner);
            // A model attachment with at least one component takes precedence over a text
            // attachment found for the same object.
            if (ma != null && ma.Components.Count > 0)
            {
                this.ActivateDeactiveModelAttachment(ma, true);

                // Focusing the controller on the clicked object puts the manipulator on the right
                // component of the attachment.
                this.Processor.RequestControllerFocusForMesh(voInner);

                this.SetMouseWheelShortcutsToParametersOfSelectedAttachment();
            }
            else if (ta != null)
            {
                // Text attachments only need their selected flag and placement mode. No controller
                // focus and no wheel shortcuts are involved.
                ta.IsSelectedAttachment = true;
                this.IsAttachmentPlacementActive = true;
            }
        }

        #endregion // Logic

        #region PropertyChanged
        /// <summary>
        /// Property changed event used to update the UI if a property was changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The property changed event must be raised if a public property was changed. Otherwise the UI won't be updated. Further, all control properties must be a dependency property
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // take a reference to the event first to preserve thread safety
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // PropertyChanged

        #region Events
        /// <summary>
        /// Triggered when user control is loaded. This does the main initialization.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Needs a jaw with implant planning data. Without one, the text control is not wired
            // and Init does not run.
            if (this.Processor == null ||
                this.Processor.GetJaw() == null ||
                this.Processor.GetJaw().ImplantPlanningData == null)
            {
                return;
            }

            if (this.textAttachmentControl != null)
            {
                // The back reference lets the text control reach this control. The visibility flag
                // is copied at this moment only.
                this.textAttachmentControl.AttachmentControl = this;
                this.textAttachmentControl.IgnoreAttachmentControlVisibility = this.IgnoreAttachmentControlVisibility;
            }

            this.Init();
        }

        /// <summary>
        /// Handles clicking on a 3d-scene object
        /// </summary>
        /// <param name="argsMayBeNull"></param>
        private void Scene_OnMouseDownObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull)
        {
            // Placement clicks are handled only on the model tab, with placement active, no
            // preview running, a hit under the cursor and a finite hit location. Events already
            // marked to be ignored are skipped.
            if (this.Processor == null || this.Processor.GetScene() == null || this.ProcessorControl == null || argsMayBeNull == null || argsMayBeNull.IgnoreFurtherEvents || argsMayBeNull.ViewerObject == null || this.Processor.GetScene().ObjectsUnderCursorCount == 0 || argsMayBeNull.ObjectPartInfo.LocationGlobal.isNaN_Or_Infinity || this.PreviewModeIsRunning || !this.IsAttachmentPlacementActive || this.textAttachmentTab.IsSelected)
            {
                return;
            }

            // A right press while the left button is held suppresses the context menu on release.
            // This combination never places an attachment, because placement requires the right
            // button to be up.
            if (argsMayBeNull.Button == System.Windows.Forms.MouseButtons.Right && (System.Windows.Forms.Control.MouseButtons & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)
            {
                // we want to disable context menu
                this.Processor.GetScene().SetContextMenuDisabledForNextMouseUpEvent();
            }

            // The ray is cast again to get every object along it, and its first entry serves as
            // the hit target.
            var ov = this.Processor.GetScene().castRay(this.Processor.GetScene().MouseRay);
            if (ov.Count == 0 || ov[0].obj == null)
            {
                return;
            }

            // exclude maxillo shell and guide layer
            ov.RemoveAll(x => x.ViewerObject is DentalData.ToothPart part && DentalData.ToothPartTypeCollection.SurgicalGuideAddRemoveStructuresProcessorToothPartsForCollisionDetection.Contains(part.PartType));
            // Hits that were only on excluded tooth parts leave nothing to attach to.
            if (ov.Count == 0)
            {
                return;
            }

            // Clicks on existing model attachments are filtered. With a tube attachment active,
            // its connector and peer cannot be picked unless exactly Shift or exactly Control is
            // held, because each check compares against a single modifier.
            var objectsUnderCursor = ov.FindAll(partInfo => this.Processor.FindModelAttachmentByViewerObject(partInfo.obj) != null);
            if (objectsUnderCursor.Count > 0)
            {
                // if connector attachment has its own tube attachment, then ma01 ~ ma15 library element should not be selectable
                // if the Shift is down then we want to select this attachment.
                if (this.Processor.IsConnectorAttachmentWithActiveTubeAttachment(objectsUnderCursor[0].ViewerObject) &&
                    (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Shift))
                {
                    // The peer (stop) geometry is not selectable anymore
                    return;
                }

                // if a tube attachment is active, then its connector attachment should not be selectable
                // if the Control is down then we want to select this attachment.
                if (this.Processor.IsActiveTubeAttachment(this.SelectedModelAttachment) &&
                    (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control))
                {
                    return;
                }
            }

            bool ignoreFurtherMouseEvents = false;

            // left click without right button places the attachment
            if (argsMayBeNull.Button == System.Windows.Forms.MouseButtons.Left && (System.Windows.Forms.Control.MouseButtons & System.Windows.Forms.MouseButtons.Right) != System.Windows.Forms.MouseButtons.Right)
            {
                // Outside add mode a click does nothing here. Existing attachments are selected by
                // double click.
                if (this.addAttachmentButton.IsChecked.GetValueOrDefault(false))
                {
                    DentalData.ModelAttachmentLibraryEntry selectedAttachmentFromLibrary = this.modelAttachmentsSelectionComboBox.SelectedItem as DentalData.ModelAttachmentLibraryEntry;
                    // Placement is refused while no library entry is chosen or while the current
                    // attachment is still selected.
                    if ((selectedAttachmentFromLibrary == null) || ((this.SelectedModelAttachment != null) && (this.SelectedModelAttachment.Selected)))
                    {
                        return;
                    }

                    // The placement jaw is set to the opposite of the working jaw: Upper gives
                    // Lower, and any other working jaw gives Upper.
                    selectedAttachmentFromLibrary.Placement.Jaw = this.Processor.CurrentWorkingJaw == DentalData.JawType.Upper ? DentalData.ModelAttachmentLibraryEntry.JawType.Lower : DentalData.ModelAttachmentLibraryEntry.JawType.Upper;
                    DentalProcessors.ModelAttachment attachmentResult = this.Processor.Attach(selectedAttachmentFromLibrary, ov[0]);
                    if (attachmentResult != null)
                    {
                        // apply the attachment settings from the sliders
                        foreach (KeyValuePair<DentalData.ModelAttachmentLibraryEntry.Parameter, DentalGUIHelper.ValueSlider> operationParameterControlPair in this._modelAttachmentParametersToSliders)
                        {
                            // Slider values are copied only for parameters the new attachment has
                            // and only where the slider holds a value. The peer receives the same
                            // values.
                            if (attachmentResult.Params.ContainsKey(operationParameterControlPair.Key.Id))
                            {
                                if (operationParameterControlPair.Value.Value.HasValue)
                                {
                                    attachmentResult.SetParameter(operationParameterControlPair.Key.Id, operationParameterControlPair.Value.Value.Value);

                                    // We will duplicate this attchement for the other jaw. This duplicate is our "Peer"
                                    if (attachmentResult.Peer != null)
                                    {
                                        attachmentResult.Peer.SetParameter(operationParameterControlPair.Key.Id, operationParameterControlPair.Value.Value.Value);
                                    }
                                }
                            }
                        }

                        // Selecting the new attachment syncs the combo box and rebuilds the
                        // sliders from the values just applied.
                        this.SelectedModelAttachment = attachmentResult;

                        //Remember this preview attachment in this base part and layer
                        this.ProcessorControl.ViewerObjectOfLastSelectedAttachmentBeforeMergePreview = this.SelectedModelAttachment.Components[0].Object;

                        // The touch screen buttons are switched to the state used after a
                        // placement.
                        this.ProcessorControl.SetTouchScreenButtonActivationStates(DentalBaseDotNet.TouchScreenButtonActivationStates.Disabled, DentalBaseDotNet.TouchScreenButtonActivationStates.ApplyButton);
                        this.Processor.ShowHideAttachmentsForLayer(this.ProcessorControl.ActiveGuideLayer, true);
                        ignoreFurtherMouseEvents = true;
                    }
                }
            }

            // The order matters. Unchecking the add button runs AddAttachmentButton_Unchecked,
            // which turns placement off, so the new attachment is activated afterwards to turn it
            // back on.
            if (ignoreFurtherMouseEvents)
            {
                this.Processor.UpdateAttachmentValidity();

                // ignore further events
                argsMayBeNull.IgnoreFurtherEvents = true;
                this.addAttachmentButton.IsChecked = false;
                this.ActivateDeactiveModelAttachment(this.SelectedModelAttachment, true);
                this.SetMouseWheelShortcutsToParametersOfSelectedAttachment();

                this.RaisePropertyChanged(nameof(this.HasAnyAttachmentForCurrentWorkingJaw));
                this.RaisePropertyChanged(nameof(this.PreviewModeIsAvailable));
            }
        }

        private void Scene_OnMouseMoveOverObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull)
        {
        }

        private void Scene_OnMouseLeaveObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull)
        {
        }

        /// <summary>
        /// Deals with mouse button press
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Scene_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (this.Processor != null)
            {
                DentalBaseDotNet.Viewer viewerScene = this.Processor.GetScene();
            }
        }

        /// <summary>
        /// Deals with left mouse button release
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Scene_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left && this.Processor != null)
            {
                DentalBaseDotNet.Viewer viewerScene = this.Processor.GetScene();
            }
        }

        /// <summary>
        /// A user pick in the combo box drops the current selection and builds the sliders for the
        /// new entry. When an item was removed, meaning the entry really changed, the add button is
        /// checked, and its handler starts placement.
        /// </summary>
        private void ModelAttachmentSelection_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (this.Processor == null || e == null)
            {
                return;
            }

            this.SelectedModelAttachment = null;
            this.Processor.RequestControllerFocusForMesh(null);

            this.PopulateSelectedAttachmentParameters();

            this.addAttachmentButton.IsChecked = e.RemovedItems.Count > 0;
        }

        /// <summary>
        /// Checked event handler of add attachment button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void AddAttachmentButton_Checked(object sender, RoutedEventArgs e)
        {
            // Entering add mode deactivates and deselects whatever was selected, turns placement
            // on for the new attachment and blocks deletion of a selected attachment.
            if (this.Processor == null)
            {
                return;
            }

            this.ActivateDeactiveModelAttachment(this.SelectedModelAttachment, false);

            this.FinalizeSelectedAttachment();

            this.IsAttachmentPlacementActive = true;

            this.IsDeletionOfSelectedAttachmentPossible = false;
        }

        /// <summary>
        /// Unchecked event handler of add attachment button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void AddAttachmentButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Leaving add mode ends placement. Deletion is allowed again only if something is
            // still selected.
            this.IsAttachmentPlacementActive = false;
            this.IsDeletionOfSelectedAttachmentPossible =
                this.IsSelectedAttachmentAvailable;

            this.RaisePropertyChanged(nameof(this.PreviewModeIsAvailable));
        }

        /// <summary>
        /// A model attachment wins over a text attachment if both are selected. Removal is from the
        /// parent control's active guide layer.
        /// </summary>
        private void DeleteSelectedAttachmentButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Processor == null)
            {
                return;
            }

            if (this.SelectedModelAttachment != null)
            {
                this.Processor.RemoveModelAttachmentFromLayer(this.ProcessorControl.ActiveGuideLayer, this.SelectedModelAttachment);

                this.SelectedModelAttachment = null;

                // Once the layer-to-attachments map has no entries left, both touch screen buttons
                // are disabled.
                if (this.Processor.GuideLayersToTheirModelAttachments.Count() == 0)
                {
                    this.ProcessorControl.SetTouchScreenButtonActivationStates(DentalBaseDotNet.TouchScreenButtonActivationStates.Disabled, DentalBaseDotNet.TouchScreenButtonActivationStates.Disabled);
                }
            }
            else if (this.SelectedTextAttachment != null)
            {
                this.Processor.RemoveTextAttachment(this.SelectedTextAttachment);
                // The processor drops the text attachment first, then the attachment object
                // removes itself.
                this.SelectedTextAttachment?.Remove();
                this.SelectedTextAttachment = null;
            }

            this.RaisePropertyChanged(nameof(this.HasAnyAttachmentForCurrentWorkingJaw));
            this.RaisePropertyChanged(nameof(this.IsDeletionOfSelectedAttachmentPossible));
            this.RaisePropertyChanged(nameof(this.IsDeletionOfAllAttachmentsPossible));
        }

        /// <summary>
        /// Only the current working jaw's layers are cleared. Both selections are reset and add
        /// mode is left.
        /// </summary>
        private void DeleteAllAttachmentsButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Processor == null)
            {
                return;
            }

            this.Processor.RemoveAllAttachments(this.Processor.AllSurgicalGuideLayersForCurrentWorkingJaw);
            this.SelectedModelAttachment = null;
            this.SelectedTextAttachment = null;
            this.addAttachmentButton.IsChecked = false;

            this.RaisePropertyChanged(nameof(this.IsDeletionOfAllAttachmentsPossible));
            this.RaisePropertyChanged(nameof(this.PreviewModeIsAvailable));
        }

        /// <summary>
        /// Occurs when a model attachment parameter slider changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CustomParameterValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Applies a slider move to the attachments live. Which attachments change depends on
            // the parameter's scope, and socket-related changes then recompute the hidden socket
            // diameter.
            if (this.Processor == null || this.ProcessorControl == null || this.Processor.GetScene() == null)
            {
                return;
            }

            DentalGUIHelper.ValueSlider vs = sender as DentalGUIHelper.ValueSlider;
            DentalData.ModelAttachmentLibraryEntry.Parameter param = vs.Tag as DentalData.ModelAttachmentLibraryEntry.Parameter;
            // A slider cleared to null, for example after mixed radial offsets were detected,
            // changes nothing.
            if (vs.Value.HasValue == false)
            {
                return;
            }

            double paramValue = vs.Value.Value;
            bool radialOffsetSocketSliderChanged = false;

            switch (param.Scope)
            {
                // The attached-instance scope changes only the selected attachment, and the
                // opposing scope changes its peer as well. With nothing selected no attachment
                // changes, and the value waits on the slider until placement.
                case DentalData.ModelAttachmentLibraryEntry.Parameter.ScopeType.GlobalAttachedInstance:
                case DentalData.ModelAttachmentLibraryEntry.Parameter.ScopeType.GlobalOpposingInstance:
                {
                    if (param.Scope == DentalData.ModelAttachmentLibraryEntry.Parameter.ScopeType.GlobalOpposingInstance)
                    {
                        // any change on all shell peer instances
                        this.SelectedModelAttachment?.Peer?.SetParameter(param.Id, paramValue);
                    }

                    this.SelectedModelAttachment?.SetParameter(param.Id, paramValue);

                    // Ids are compared ignoring case. A change to either value requires the
                    // combined hidden socket diameter to be recomputed.
                    if (string.Equals(param.Id, ModelAttachmentParameterIDs.SocketDiameter.ToString(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(param.Id, ModelAttachmentParameterIDs.RadialOffsetSocket.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        radialOffsetSocketSliderChanged = true;
                    }

                    break;
                }

                // Updates every attachment of the same library entry on the current working jaw's
                // layers. This scope never triggers the hidden socket diameter update.
                case DentalData.ModelAttachmentLibraryEntry.Parameter.ScopeType.GlobalAllInstances:
                {
                    // any change on any attachment instance
                    DentalData.ModelAttachmentLibraryEntry selectedAttachmentFromLibrary = this.modelAttachmentsSelectionComboBox.SelectedItem as DentalData.ModelAttachmentLibraryEntry;

                    // iterate all and update every parameter
                    foreach (DentalData.SurgicalGuideData.SurgicalGuideLayerInformation guideLayer in this.Processor.AllSurgicalGuideLayersForCurrentWorkingJaw)
                    {
                        if (this.Processor.GuideLayersToTheirModelAttachments.ContainsKey(guideLayer) == false)
                        {
                            continue;
                        }

                        // iterate the attachments on this GuideLayer
                        foreach (DentalProcessors.ModelAttachment modelAttachment in this.Processor.GuideLayersToTheirModelAttachments[guideLayer])
                        {
                            if (modelAttachment.LibraryEntry == selectedAttachmentFromLibrary)
                            {
                                modelAttachment.SetParameter(param.Id, paramValue);
                            }
                        }
                    }

                    break;
                }

                default:
                {
                    // An unsupported scope throws only while a debugger is attached. Otherwise the
                    // change is ignored.
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        throw new Exception($"Dear developer: the ScopeType ({param.Scope}) of the passed parameter is not supported in SurgicalGuideAttachmentsControl yet!");
                    }

                    break;
                }
            }

            // If changed, we need to update all model attachments
            if (radialOffsetSocketSliderChanged)
            {
                // When the offset itself changed, the old and new values come from the event. This
                // comparison is case-sensitive, unlike the one above.
                if (string.Equals(param.Id, ModelAttachmentParameterIDs.RadialOffsetSocket.ToString()))
                {
                    this.UpdateSocketDiameterWithRadialOffsetForModelAttachments(e.OldValue.Value, e.NewValue.Value, this.SelectedModelAttachment);
                }
                else
                {
                    // The variable holds the RadialOffsetSocket slider. Passing 0 as the old
                    // offset means a socket diameter of 3.5 with offset 0.2 gives a hidden value
                    // of 3.7.
                    var socketDiameterSlider = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.RadialOffsetSocket.ToString());
                    if (socketDiameterSlider != null)
                    {
                        this.UpdateSocketDiameterWithRadialOffsetForModelAttachments(0, socketDiameterSlider.Value.Value, this.SelectedModelAttachment);
                    }
                }
            }

            DentalHelperLib.PrinterPresetLibrary.SingleInstance.ReevaluateIsSelectedPresetModified();

            // Asks the scene to redraw soon so the changed geometry appears while dragging.
            this.Processor.GetScene().EnforceDrawSoon();
        }

        /// <summary>
        /// Runs once a change is finished. Only the wall thickness group of the changed slider is
        /// checked, then all attachments are validated again.
        /// </summary>
        public void CustomParameterValueChangeCompleted(object sender, RoutedEventArgs e)
        {
            if (this.Processor == null || sender == null ||
                (sender as DentalGUIHelper.ValueSlider) == null)
            {
                return;
            }

            DentalGUIHelper.ValueSlider vs = sender as DentalGUIHelper.ValueSlider;

            this.CheckAndUpdateSliderBoundariesForMinimumWallThicknessOfSocketComponents(vsCurrentParameter: vs);

            this.Processor.UpdateAttachmentValidity();
        }

        /// <summary>
        /// Deals with key down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Scene_OnViewerKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // The Delete key removes the selected model attachment. A text attachment is removed
            // only on the text tab and only if the processor reports success. Handled stops other
            // listeners from deleting as well.
            if (this.Processor == null || this.Processor.GetScene() == null || this.ProcessorControl == null)
            {
                return;
            }

            DentalBaseDotNet.Viewer viewerScene = this.Processor.GetScene();
            if (e == null || e.Handled)
            {
                return;
            }

            if (e.KeyCode == System.Windows.Forms.Keys.Delete)
            {
                if (this.SelectedModelAttachment != null)
                {
                    this.Processor.RemoveModelAttachmentFromLayer(this.ProcessorControl.ActiveGuideLayer, this.SelectedModelAttachment);
                    this.SelectedModelAttachment = null;
                    e.Handled = true;
                }
                else if (this.textAttachmentTab != null && this.textAttachmentTab.IsSelected && this.textAttachmentControl != null && this.textAttachmentControl.SelectedTextAttachment != null && this.Processor.RemoveTextAttachment(this.textAttachmentControl.SelectedTextAttachment))
                {
                    this.textAttachmentControl.SelectedTextAttachment = null;
                    e.Handled = true;
                }

                // Raised whether or not anything was deleted. Raising with no change is harmless.
                this.RaisePropertyChanged(nameof(this.HasAnyAttachmentForCurrentWorkingJaw));
                this.RaisePropertyChanged(nameof(this.IsDeletionOfSelectedAttachmentPossible));
                this.RaisePropertyChanged(nameof(this.IsDeletionOfAllAttachmentsPossible));
            }
        }

        /// <summary>
        /// Handles tab selection changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as the combo box, so only
            // changes from this tab control itself are handled.
            if (this.Processor == null || e == null || !object.Equals(e.OriginalSource, this.tabControl))
            {
                return;
            }

            // Switching to the tab of the other attachment kind finalizes the selection, so a
            // hidden attachment does not stay selected.
            if ((e.AddedItems.Contains(this.modelAttachmentTab) && this.SelectedTextAttachment != null) ||
                (e.AddedItems.Contains(this.textAttachmentTab) && this.SelectedModelAttachment != null))
            {
                this.FinalizeSelectedAttachment();
            }

            this.RaisePropertyChanged(nameof(this.CanAttachmentButtonsBeShown));
        }

        /// <summary>
        /// Double clicking on a currently placed attachment selects and activates it.
        /// Double clicking elsewhere finalizes the selected attachment and ends placement.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Scene_OnMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Double clicks are ignored while preview runs. Otherwise the ray decides between
            // selecting an attachment and ending the selection.
            if (this.Processor == null || this.Processor.GetScene() == null || this.PreviewModeIsRunning || this.ProcessorControl == null)
            {
                return;
            }

            var ov = this.Processor.GetScene().castRay(this.Processor.GetScene().MouseRay);

            var objectsUnderCursor = ov.FindAll(
                partInfo =>
                    this.Processor.FindModelAttachmentByViewerObject(partInfo.obj) != null ||
                    this.Processor.FindTextAttachmentByViewerObject(partInfo.obj) != null);

            // A double click on empty space deselects and ends placement. It writes the processor
            // flag directly, so no PropertyChanged is raised for IsAttachmentPlacementActive.
            if (objectsUnderCursor.Count == 0)
            {
                this.FinalizeSelectedAttachment();
                this.Processor.IsAttachmentPlacementActive = false;
                this.addAttachmentButton.IsChecked = false;
                return;
            }

            DentalBaseDotNet.ViewerObject objInActiveLayer = objectsUnderCursor[0].ViewerObject;
            DentalProcessors.ModelAttachment ma = this.Processor.FindModelAttachmentByViewerObject(objInActiveLayer);
            DentalProcessors.SurgicalGuideTextAttachment ta = this.Processor.FindTextAttachmentByViewerObject(objInActiveLayer);
            // Recorded even if the selection below is refused.
            this.ProcessorControl.ViewerObjectOfLastSelectedAttachmentBeforeMergePreview = objInActiveLayer;

            // if tube attachment is active, then its connector attachment should not be selectable
            // if the Control is down then we want to select this attachment.
            if (this.Processor.IsActiveTubeAttachment(this.SelectedModelAttachment) &&
                (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control) &&
                (this.SelectedModelAttachment == this.Processor.FindModelAttachmentByViewerObject(objInActiveLayer)))
            {
                // do not swictch selection to connector attachment component (MAI-37315)
                // click-through not possible
                return;
            }

            if (ma != null)
            {
                // OPDEV-2392: Select attachment library entry which matches double clicked attachment.
                // Only allow entries applicable for current guide layer and model jaw (preventing that "any" user is able to edit / delete an attachment for another jaw)
                if (this.Processor.IsApplicableAttachmentEntry(ma.LibraryEntry, this.Processor.ActiveGuideLayer, this.ProcessorControl.IsAnyBaseLayerDefined))
                {
                    // Switches to the model tab, selects the attachment's layer in the layer list,
                    // then sets and activates the attachment.
                    this.modelAttachmentTab.IsSelected = true;
                    var guideLayer = this.Processor.GetLayerForComponent(objInActiveLayer);
                    this.ProcessorControl.surgicalGuideLayerCreatorControl.SelectedLayerViewModel = this.ProcessorControl.surgicalGuideLayerCreatorControl.GetLayerViewModelByName(guideLayer?.Name);
                    this.SelectedModelAttachment = ma;
                    this.ActivateAttachment(objInActiveLayer);
                }
            }
            else if (ta != null && this.textAttachmentControl != null)
            {
                // Switches to the text tab and selects the first layer of the working jaw that
                // holds this text attachment.
                this.textAttachmentTab.IsSelected = true;
                this.ActivateAttachment(objInActiveLayer);
                foreach (DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer in this.Processor.AllSurgicalGuideLayersForCurrentWorkingJaw)
                {
                    if (this.Processor.GuideLayersToTheirTextAttachments.ContainsKey(layer) && this.Processor.GuideLayersToTheirTextAttachments[layer].Contains(ta))
                    {
                        this.ProcessorControl.surgicalGuideLayerCreatorControl.SelectedLayerViewModel = this.ProcessorControl.surgicalGuideLayerCreatorControl.GetLayerViewModelByName(layer?.Name);
                        break;
                    }
                }
            }

            // The selection may have rebuilt the sliders, so the preset's modified state is
            // checked again.
            DentalHelperLib.PrinterPresetLibrary.SingleInstance.ReevaluateIsSelectedPresetModified();
        }

        /// <summary>
        /// Triggers the creation of the processing item by the processor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void PreviewToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // An async void handler, so every exception is caught here. Starting again while
            // preview already runs is refused.
            if (this.Processor == null || this.ProcessorControl == null || this.PreviewModeIsRunning)
            {
                return;
            }

            bool success = true;
            _ = this._previewWasCancelled = false;
            try
            {
                // Set before the work starts, which disables both delete buttons through their
                // getters.
                this.PreviewModeIsRunning = true;

                // All model attachments need to be hidden to allow newly shown processing item to be visible
                success = await this.ProcessorControl.AsyncAwaitHelper.callFuncAsync(() =>
                {
                    // Earlier previews are deleted before the active layer's preview is built and
                    // stored. A null result counts as failure.
                    this.Processor.DeleteAllMergedGuidesForPreview();

                    var item = this.Processor.CreateMergedGuideForPreview(this.ProcessorControl.ActiveGuideLayer, this.ProcessorControl.AsyncAwaitHelper.WatchDog);
                    if (item != null)
                    {
                        this.Processor.SurgicalGuideLayersToMergedGuidePreviews.Add(this.ProcessorControl.ActiveGuideLayer, item);
                    }
                    else
                    {
                        return false;
                    }

                    return this.Processor.SurgicalGuideLayersToMergedGuidePreviews.Count > 0;
                });
            }
            catch (DentalBaseDotNet.UserBreakException)
            {
                // A user break is a cancellation, not an error, so the flag suppresses the failure
                // message.
                success = false;
                this._previewWasCancelled = true;
            }
            catch (OutOfMemoryException exc)
            {
                // Out of memory is only logged as a session event. The generic failure message
                // still appears in finally.
                success = false;

                DentalConfig.ErrorReporting.AddSessionEvent("PreviewToggleButton_Checked(...) failed due to OutOfMemoryException! Details: " + exc.Message);
            }
            catch (Exception exc)
            {
                success = false;

                DentalConfig.ErrorReporting.HandleException(exc, true);

                DentalConfig.ErrorReporting.AddSessionEvent("PreviewToggleButton_Checked(...) failed due to an exception! Details: " + exc.Message);
            }
            finally
            {
                // On failure, unchecking the toggle runs PreviewToggleButton_Unchecked. After a
                // cancellation that handler only resets the flag; otherwise it cancels the helper.
                // Both paths end preview mode.
                if (success == false)
                {
                    if (this._previewWasCancelled == false)
                    {
                        DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["SurgicalGuideAttachmentsControl.Failed.Message"],
                            DentalConfig.ConfigBase.Translation["SurgicalGuideAttachmentsControl.Failed.Title"],
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }

                    this.previewToggleButton.IsChecked = false;
                    this.PreviewModeIsRunning = false;
                }
                else
                {
                    // Only a successful run switches the views to the merged preview.
                    this.ProcessorControl.UpdateViewsWithMergedGuidePreview(true);
                }
            }
        }

        /// <summary>
        /// Checkbox is unchecked, delete merged guides
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreviewToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // After a cancellation the helper has already stopped, so only the flag is reset. A
            // manual uncheck cancels work that may still be running.
            if (this._previewWasCancelled)
            {
                // handle cancellation down in PreviewToggleButton_Checked(...)
                _ = this._previewWasCancelled = false;
            }
            else
            {
                // force cancellation if needed (button is active until last created processingItems are shown)
                if (this.ProcessorControl?.AsyncAwaitHelper != null)
                {
                    this.ProcessorControl.AsyncAwaitHelper.cancelWait(true);
                }
            }

            // Whatever the cause, preview ends and the views go back to the unmerged guide.
            this.PreviewModeIsRunning = false;
            this.ProcessorControl.UpdateViewsWithMergedGuidePreview(false);
        }

        /// <summary>
        /// After a free-form edit with a prism controller, its length is copied into the Length
        /// slider. Connector attachments and states without an active selection are skipped.
        /// </summary>
        private void OnFreeformingEnd()
        {
            if (this.Processor == null || !this.Processor.IsAttachmentPlacementActive || this.SelectedModelAttachment == null || DentalProcessors.SurgicalGuideAddRemoveStructuresProcessor.IsConnectorAttachmentLibrary(this.SelectedModelAttachment.LibraryEntry))
            {
                return;
            }

            ModelAttachmentsDotNet.IMeshController focusedController = this.Processor.AttachmentControllerManager?.GetFocusedController();
            string paramID = ModelAttachmentParameterIDs.Length.ToString();
            if (focusedController is DentalBaseDotNet.PrismEditInterface)
            {
                var slider = this.GetValueSliderForThisModelAttachmentParameterID(paramID);
                if (slider != null)
                {
                    slider.Value = ((DentalBaseDotNet.PrismEditInterface)focusedController).Length;
                }
            }
        }

        /// <summary>
        /// Shows/updates the mouse wheel shortcut of the parameters of the selected attachment from the attachment library
        /// </summary>
        private void SetMouseWheelShortcutsToParametersOfSelectedAttachment()
        {
            // The Control-wheel slider is picked by priority. TubeDiameter is used only in tube
            // contexts, then Thickness, then Diameter. If none exists the shortcut is cleared.
            if (this.Processor == null || this.Processor.GetScene() == null || this.SelectedModelAttachment == null || this._modelAttachmentParametersToSliders?.Count == 0)
            {
                return;
            }

            DentalGUIHelper.ValueSlider controlWheelControlledSlider = null;
            if (this.Processor.IsConnectorAttachmentWithActiveTubeAttachment(this.SelectedModelAttachment) || this.Processor.IsActiveTubeAttachment(this.SelectedModelAttachment))
            {
                controlWheelControlledSlider = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.TubeDiameter.ToString());
            }

            if (controlWheelControlledSlider == null)
            {
                controlWheelControlledSlider = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.Thickness.ToString());
            }

            if (controlWheelControlledSlider == null)
            {
                controlWheelControlledSlider = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.Diameter.ToString());
            }

            this.Processor.GetScene().MouseWheelControlSlider = controlWheelControlledSlider;

            var ballDiameter = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.BallDiameter.ToString());
            if (ballDiameter != null)
            {
                // The ball diameter is editable only for tube, connector-with-tube or prism
                // attachments.
                ballDiameter.IsEnabled = this.Processor.IsConnectorAttachmentWithActiveTubeAttachment(this.SelectedModelAttachment) || this.Processor.IsActiveTubeAttachment(this.SelectedModelAttachment) || this.Processor.IsActivePrismAttachment(this.SelectedModelAttachment);
            }

            // Set the shift mouse wheel slider to the length slider (if there is one)
            var shiftWheelControlledSlider = this.GetValueSliderForThisModelAttachmentParameterID(ModelAttachmentParameterIDs.Length.ToString());
            // Without a Length slider, the previous Shift-wheel assignment is left unchanged.
            if (shiftWheelControlledSlider != null)
            {
                this.Processor.GetScene().MouseWheelShiftSlider = shiftWheelControlledSlider;
            }
        }

        /// <summary>
        /// Update sliders for all system construction parameters => So user defined value changes are overwritten.
        /// </summary>
        private void PrinterPresetConstructionParametersChanged(DentalHelperLib.PrinterPresetLibrary.ConstructionParamSettingChangedArguments args)
        {
            // Sliders are matched to construction parameters by name. Each match is reconfigured
            // with the preset's value, which overwrites user edits, and that value becomes the new
            // default.
            if (args == null || this._modelAttachmentParametersToSliders?.Count == 0 || this.Processor is null || this.ProcessorControl is null)
            {
                return;
            }

            foreach (DentalData.ConstructionParam param in args.constructionParams)
            {
                string paramName = param.ToString();
                var kvp = this._modelAttachmentParametersToSliders.FirstOrNull(p => p.Key.ConstructionParam.ToString() == paramName);
                DentalGUIHelper.ValueSlider vsParam = kvp != null ? kvp.Value.Value : null;

                if (vsParam != null)
                {
                    this.ProcessorControl.ConfigureValueSliderFromParam(this.Processor.ApplicableTeeth, param, vsParam, applyValueFromConstructionParameter: true);

                    // OPDEV-3142: Store static default for comparison during evaluation.
                    vsParam.DefaultValue = vsParam.Value!.Value;
                    vsParam.ChangeColorWhenNonDefaultValue = this.PrinterPresetViewModel?.SelectedPrinterPreset != null;
                }
            }

            // The preset values may break the minimum wall thickness, so both groups are checked
            // again.
            this.CheckAndUpdateSliderBoundariesForMinimumWallThicknessOfSocketComponents(null);

            DentalHelperLib.PrinterPresetLibrary.SingleInstance.ReevaluateIsSelectedPresetModified();
        }

        /// <summary>
        /// OnAddRemoveTextAttachmentEvent,
        /// Invoked by processor if some attachment was added/removed.
        /// Updates the enable state of the print preset tab.
        /// </summary>
        private void OnAddRemoveAttachment(bool trueAddFalseRemove)
        {
            // Adding or removing attachments can change whether a base layer exists, which decides
            // if presets can be applied.
            this.RaisePropertyChanged(nameof(this.PrinterPresetsCanBeApplied));
        }

        /// <summary>
        /// Returns the offset that lifts a tooltip from the target's top to the parent's top. For
        /// example, a parent at 100 and a target at 250 with a scale of 1.5 give -100. It returns 0
        /// with no target or no parent.
        /// </summary>
        private double ComputeVerticalOffsetForToolTipAlignedToControlTop(FrameworkElement placementTarget)
        {
            if (placementTarget == null || this.ParentControl == null)
            {
                return 0;
            }

            var parentScreenPosition = this.ParentControl.PointToScreen(new System.Windows.Point(0, 0));
            var placementTargetScreenPosition = placementTarget.PointToScreen(new System.Windows.Point(0, 0));

            // Screen coordinates is device indepentent resolution. Placement.VerticalOffset is relative to screen resolution dpi.
            var dpi = VisualTreeHelper.GetDpi(this.ParentControl);
            var verticalOffset = (parentScreenPosition.Y - placementTargetScreenPosition.Y) / dpi.DpiScaleY;
            return verticalOffset;
        }

        /// <summary>
        /// Configure tooltip of ComboBoxItems: Align top of Tooltip with top of SurgicalGuideControl.
        /// </summary>
        private void ModelAttachmentsComboBox_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Places each dropdown item's tooltip 50 units to the right, with its top aligned to
            // the parent control.
            if (sender is ComboBoxItem item && item.ToolTip is ToolTip tooltip)
            {
                tooltip.PlacementTarget = item;
                tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                tooltip.HorizontalOffset = 50;
                tooltip.VerticalOffset = this.ComputeVerticalOffsetForToolTipAlignedToControlTop(item);
            }
        }

        /// <summary>
        /// Configure tooltip of ComboBox: Shows SelectedAttachment tooltip and align left of Tooltip with right of SurgicalGuideControl.
        /// </summary>
        private void ModelAttachmentsSelectionComboBox_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Only show tooltips when dropdown is closed
            if (this.modelAttachmentsSelectionComboBox.IsDropDownOpen ||
                this.modelAttachmentsSelectionComboBox.SelectedItem is not DentalData.ModelAttachmentLibraryEntry selectedAttachment)
            {
                // Marking the event handled suppresses the tooltip while the dropdown is open or
                // nothing is selected.
                e.Handled = true;
                return;
            }

            if (this.modelAttachmentsSelectionComboBox.ToolTip is ToolTip tooltip)
            {
                // The tooltip binds to the selected library entry, so its template shows that
                // entry's details.
                tooltip.DataContext = selectedAttachment;
                tooltip.PlacementTarget = this.modelAttachmentsSelectionComboBox;
                tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                tooltip.HorizontalOffset = 50;
                tooltip.VerticalOffset = this.ComputeVerticalOffsetForToolTipAlignedToControlTop(this.modelAttachmentsSelectionComboBox);
            }
        }
        #endregion // Events
    }
}
