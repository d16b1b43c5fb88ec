using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;

namespace DentalProcessorControls.SurgicalGuide
{
    /// <summary>
    /// Provides a user interface control for configuring, adding, and removing text attachments on a surgical guide within a dental modeling workflow.
    /// </summary>
    /// <remarks>SurgicalGuideTextAttachmentsControl enables users to interactively add, edit, or remove text labels on 3D surgical guide models. The control integrates with a processor and scene to manage text attachment placement, properties, and backplate options. Text attachments can be configured for font, size, thickness, and additional features such as backplates with various snap modes. The user interface provides controls for manipulating attachments directly within the 3D viewer, including support for keyboard shortcuts and mouse interactions. This control is intended for use within Dental Processor Controls applications that require text annotation on surgical guides, typically in conjunction with related attachment controls and processor implementations.</remarks>
    public partial class SurgicalGuideTextAttachmentsControl : System.Windows.Controls.UserControl, INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Defaults to false, so placement normally requires the control to be visible.
        /// </summary>
        public static readonly DependencyProperty IgnoreAttachmentControlVisibilityProperty = DependencyProperty.Register("IgnoreAttachmentControlVisibility", typeof(bool), typeof(SurgicalGuideTextAttachmentsControl), new PropertyMetadata(false));

        private SurgicalGuideAddRemoveStructuresProcessorControl _processorControl;
        private SurgicalGuideAttachmentsControl _attachmentControl;
        private TextAttachmentConfiguratorControl _textAttachmentControl;
        /// <summary>
        /// Set around programmatic text box changes so OnTextBoxTextChanged neither deselects nor
        /// rewrites the attachment.
        /// </summary>
        private bool _skipTextChangedAttachmentDeselect;
        /// <summary>
        /// True from the press that starts a drag until the left button is released.
        /// </summary>
        private bool _moveTextAttachment;
        /// <summary>
        /// Alignment captured on mouse down, applied and cleared on the first drag move.
        /// </summary>
        private ObjectPartInfo _nextTextAttachmentAlignmentInfo;
        /// <summary>
        /// Baseline for incremental Ctrl rotation, advanced after each rotation step.
        /// </summary>
        private Ray _mouseStartRay;
        /// <summary>
        /// True until the first key press after a mouse move without exactly Ctrl held.
        /// </summary>
        private bool _reinitTextRotation = true;


        #region Constructor, Dispose, Init

        /// <summary>
        /// Initializes a new instance of the SurgicalGuideTextAttachmentsControl class.
        /// </summary>
        /// <remarks>This constructor sets up the control for user interaction with text attachments on a
        /// surgical guide, including initializing the component, applying visual tree configuration, and detaching event
        /// handlers for interactive operations. Call this constructor to create a new text attachment control before
        /// integrating it into a surgical planning workflow.</remarks>
        public SurgicalGuideTextAttachmentsControl()
        {
            InitializeComponent();
            VisualTreeConfigurator.Walk(this);
            DataContext = this;

            AddRemoveEvents(false);
        }

        /// <summary>
        /// Releases all resources used by the current instance of the SurgicalGuideTextAttachmentsControl class.
        /// </summary>
        /// <remarks>Call this method when the control is no longer needed to ensure that all managed
        /// resources are properly released. After calling Dispose, the object should not be used.</remarks>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases the resources used by the current instance of the SurgicalGuideTextAttachmentsControl class.
        /// </summary>
        /// <remarks>Override this method in derived classes to release both managed and unmanaged resources. Callers must not call this method directly; use Dispose() instead.</remarks>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Handlers are detached before the configurator is disposed, because AddRemoveEvents
            // reads its sliders and text box.
            AddRemoveEvents(false);

            TextAttachmentControl?.Dispose();
        }

        /// <summary>
        /// Initializes the control and its associated text attachment editor based on the current processor and available data.
        /// </summary>
        /// <remarks>Call this method to configure the text attachment editor for use with the current surgical guide processor. The method must be called before enabling or showing the control in the user interface. If required components are missing, the method exits without performing any initialization.</remarks>
        private void Init()
        {
            if (Processor == null || ProcessorControl == null || textAttachmentControlParent == null || AttachmentControl == null || textAttachmentControlPanel == null)
                return;
            // Loaded can fire each time the control re-enters the visual tree. The configurator is
            // removed before being re-added, because a WPF element cannot be added as a child
            // twice.
            textAttachmentControlParent.Children.Clear();

            // The configurator is created once and reused, so slider values persist across later
            // loads.
            if (TextAttachmentControl == null)
            {
                TextAttachmentControl = new TextAttachmentConfiguratorControl(ProcessorControl.ProcessorControlHostWindow, Processor.GetScene(), Processor.GetJaw(), Processor.GetAllApplicableToothPartsForTextAttachments(), true, false);
                // The default thickness is set only at creation; later loads keep the user's
                // value.
                TextAttachmentControl.ThicknessSlider.Value = 1.0;
                TextAttachmentControl.ThicknessSlider.Description = ConfigBase.Translation[$"DentalProcessorControls.SurgicalGuideAddRemoveStructuresProcessorControl.StructureThickness"];
                TextAttachmentControl.ThicknessSlider.Unit = "mm";

                TextAttachmentControl.TextSizeSlider.Description = ConfigBase.Translation[$"DentalProcessorControls.SurgicalGuideAddRemoveStructuresProcessorControl.TextSize"];
                TextAttachmentControl.TextSizeSlider.Unit = "mm";

                TextAttachmentControl.BackplateOutwardExtensionSlider.Description = ConfigBase.Translation[$"DentalProcessorControls.SurgicalGuideAddRemoveStructuresProcessorControl.TextBackplateOutwardExtension"];
                TextAttachmentControl.BackplateOutwardExtensionSlider.Unit = "mm";

                TextAttachmentControl.IsLockedForMovement = true;
            }
            textAttachmentControlParent.Children.Add(TextAttachmentControl);

            // This must follow the configurator assignment, because AddRemoveEvents returns
            // without subscribing while TextAttachmentControl is null.
            AddRemoveEvents(true);

            // overwrite the mouse wheel slider to be the control slider
            Processor.GetScene().MouseWheelShiftSlider = TextAttachmentControl.TextSizeSlider;
            // Shift+wheel now drives text size and Ctrl+wheel drives thickness.
            Processor.GetScene().MouseWheelControlSlider = TextAttachmentControl.ThicknessSlider;

            // make sure IsEnabled is true so that PreviewMode can get disabled by setting it to false
            BindingOperations.ClearBinding(textAttachmentControlPanel, UIElement.IsEnabledProperty);
            // With the inverse converter, the panel is disabled exactly while AttachmentControl
            // reports PreviewModeIsRunning as true.
            System.Windows.Data.Binding b = new System.Windows.Data.Binding()
            {
                Path = new PropertyPath("PreviewModeIsRunning"),
                Source = AttachmentControl,
                Mode = BindingMode.OneWay,
                Converter = new InverseBooleanConverter(),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            BindingOperations.SetBinding(textAttachmentControlPanel, UIElement.IsEnabledProperty, b);
        }
        #endregion

        #region Processor, ProcessorControl

        /// <summary>
        /// Gets the surgical guide processor of the assigned processor control, or null if none is available.
        /// </summary>
        public SurgicalGuideAddRemoveStructuresProcessor Processor
        {
            // This is null when no processor control is assigned or its processor is of another
            // type.
            get { return ProcessorControl?.Processor as SurgicalGuideAddRemoveStructuresProcessor; }
        }

        /// <summary>
        /// Gets or sets the processor control hosting this control.
        /// </summary>
        public SurgicalGuideAddRemoveStructuresProcessorControl ProcessorControl
        {
            get { return _processorControl; }
            set { _processorControl = value; }
        }
        #endregion

        #region Visibility properties

        /// <summary>
        /// Gets a value indicating whether the current instance is active for attachment placement operations.
        /// </summary>
        /// <remarks>The return value reflects both the current state of the underlying processor and the visibility of the user interface. Attachment placement is considered active only if the processor is in the appropriate state and the control is visible to the user.</remarks>
        private bool IsAttachmentPlacementActive
        {
            // Reading can return false right after setting true: the getter also requires the
            // control to be visible, unless IgnoreAttachmentControlVisibility is set. The setter
            // only writes the processor flag.
            get { return (Processor?.IsAttachmentPlacementActive ?? false) && (IsVisible || IgnoreAttachmentControlVisibility); }
            set
            {
                if (Processor != null)
                {
                    Processor.IsAttachmentPlacementActive = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the attachment control's visibility should be ignored.
        /// </summary>
        /// <remarks>Set this property to <see langword="true"/> to keep attachment placement active
        /// even when the control is not visible.</remarks>
        public bool IgnoreAttachmentControlVisibility
        {
            get { return (bool)GetValue(IgnoreAttachmentControlVisibilityProperty); }
            set { SetValue(IgnoreAttachmentControlVisibilityProperty, value); }
        }
        #endregion

        #region AttachmentControl, TextAttachementControl

        /// <summary>
        /// Gets or sets the text attachment to which the current instance is selected.
        /// </summary>
        /// <remarks>Setting this property updates the selection state and related event subscriptions for
        /// both the previously selected and newly selected text attachment. Changing the selected attachment triggers
        /// internal handlers to synchronize the editing interface with the new selection. Setting the value to <see
        /// langword="null"/> clears the selection.</remarks>
        public SurgicalGuideTextAttachment SelectedTextAttachment
        {
            get { return AttachmentControl?.SelectedTextAttachment; }
            set
            {
                // Without an AttachmentControl the assignment is silently ignored. The selection
                // lives there, not in this control.
                if (AttachmentControl == null)
                    return;
                // The previous attachment is unsubscribed first, so TextAttachmentPropertyChanged
                // only ever listens to the current selection. Reassigning the same attachment
                // unsubscribes and resubscribes, so it never doubles the handler.
                if (AttachmentControl.SelectedTextAttachment != null)
                {
                    AttachmentControl.SelectedTextAttachment.IsSelectedAttachment = false;
                    AttachmentControl.SelectedTextAttachment.PropertyChanged -= TextAttachmentPropertyChanged;
                }
                AttachmentControl.SelectedTextAttachment = value;
                if (value != null)
                {
                    AttachmentControl.SelectedTextAttachment.IsSelectedAttachment = true;
                    AttachmentControl.SelectedTextAttachment.PropertyChanged += TextAttachmentPropertyChanged;
                }
                // When the value is null this returns early, so the panel keeps showing the last
                // attachment's values.
                UpdateSettingsFromSelectedEntry();
            }
        }

        /// <summary>
        /// Gets or sets the control that manages the display and interaction of surgical guide attachments.
        /// </summary>
        /// <remarks>This property allows you to specify or retrieve the attachments control instance
        /// responsible for handling surgical guide attachments in the user interface. Setting this property enables the
        /// control to participate in attachment management workflows within the larger application.</remarks>
        public SurgicalGuideAttachmentsControl AttachmentControl
        {
            get { return _attachmentControl; }
            set { _attachmentControl = value; }
        }

        /// <summary>
        /// Gets or sets the configurator control used for managing text attachment properties in the user interface.
        /// </summary>
        /// <remarks>Setting this property initializes the provided configurator control and updates the
        /// visibility of backplate settings. This property is typically used to associate a configuration UI with the
        /// current object, enabling dynamic adjustment of text attachment parameters at runtime.</remarks>
        public TextAttachmentConfiguratorControl TextAttachmentControl
        {
            get { return _textAttachmentControl; }
            set
            {
                _textAttachmentControl = value;
                // Every configurator assigned here gets its backplate settings shown.
                _textAttachmentControl.SetBackplateSettingsVisibility(true);
            }
        }
        #endregion

        #region Event handler

        /// <summary>
        /// Synchronizes the configurator controls when a property of the selected text attachment changes.
        /// </summary>
        /// <param name="sender">Event sender (the selected text attachment)</param>
        /// <param name="e">Event data</param>
        private void TextAttachmentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectedTextAttachment == null)
                return;

            // Only these three properties are mirrored back. Other changes made on the attachment
            // appear only after the next UpdateSettingsFromSelectedEntry.
            switch (e.PropertyName)
            {
                case "Thickness":
                    TextAttachmentControl.ThicknessSlider.Value = SelectedTextAttachment.Thickness;
                    break;
                case "BackplateEnabled":
                    TextAttachmentControl.BackplateEnabledCheckBox.IsChecked = SelectedTextAttachment.BackplateEnabled;
                    break;
                case "BackplateSnapMode":
                    TextAttachmentControl.BackplateSnapMode = SelectedTextAttachment.BackplateSnapMode;
                    break;
            }
        }

        /// <summary>
        /// Manages the subscription and unsubscription of event handlers for text attachment user interface elements and scene interactions.
        /// </summary>
        /// <remarks>Call this method to enable or disable event handling for text attachment controls. Enabling event handlers allows the application to respond to user actions such as text changes, slider adjustments, and scene mouse events. Disabling event handlers is recommended when the control is not in use to prevent unnecessary event processing. Existing handlers are always removed first, so repeated calls do not subscribe twice.</remarks>
        /// <param name="trueAddFalseRemove">true to add event handlers for interactive features; false to remove all previously added event handlers. This enables or disables user interaction with text attachments and related controls.</param>
        private void AddRemoveEvents(bool trueAddFalseRemove)
        {
            // Until Processor and the configurator exist this does nothing. Calls from the
            // constructor or an early Activate subscribe nothing.
            if (Processor == null || Processor.GetScene() == null ||
                TextAttachmentControl == null || TextAttachmentControl.TextProperties == null)
                return;

            // Keep this removal list identical to the add list below. Any handler added without a
            // matching removal would accumulate over repeated Activate and Init calls.
            Processor.GetScene().OnMouseMoveOverObject -= Scene_OnMouseMoveOverObject;
            Processor.GetScene().OnMouseLeaveObject -= Scene_OnMouseLeaveObject;
            Processor.GetScene().OnMouseDownObject -= Scene_OnMouseDownObject;
            Processor.GetScene().MouseMove -= Scene_OnMouseMove;
            Processor.GetScene().MouseUp -= Scene_OnMouseUp;
            Processor.GetScene().MouseDown -= Scene_OnMouseDown;
            Processor.GetScene().OnViewerKeyDown -= Scene_OnViewerKeyDown;
            Processor.GetScene().MouseDoubleClick -= Scene_OnMouseDoubleClick;

            TextAttachmentControl.TextProperties.AttachmentTextBox.TextChanged -= OnTextBoxTextChanged;

            TextAttachmentControl.TextSizeSlider.ValueChanged -= TextSizeSlider_ValueChanged;
            TextAttachmentControl.ThicknessSlider.ValueChanged -= TextThicknessSlider_ValueChanged;

            TextAttachmentControl.TextProperties.FontChanged -= OnTextPropertiesFontChanged;
            TextAttachmentControl.TextProperties.BoldChanged -= OnTextPropertiesBoldChanged;
            TextAttachmentControl.TextProperties.ItalicChanged -= OnTextPropertiesItalicChanged;

            TextAttachmentControl.BackplateEnabledCheckBox.Checked -= BackplateCheckBox_ValueChanged;
            TextAttachmentControl.BackplateEnabledCheckBox.Unchecked -= BackplateCheckBox_ValueChanged;
            TextAttachmentControl.BackplateSnapModeRadioButtonFullSnap.Checked -= BackplateSnapModeRadioButton_ValueChanged;
            TextAttachmentControl.BackplateSnapModeRadioButtonFlatSurfaceSnap.Checked -= BackplateSnapModeRadioButton_ValueChanged;
            TextAttachmentControl.BackplateSnapModeRadioButtonHalfSnap.Checked -= BackplateSnapModeRadioButton_ValueChanged;
            TextAttachmentControl.BackplateSnapModeRadioButtonNoSnap.Checked -= BackplateSnapModeRadioButton_ValueChanged;
            TextAttachmentControl.BackplateOutwardExtensionSlider.ValueChanged -= BackplateOutwardExtensionSlider_ValueChanged;

            TextAttachmentControl.TextSizeSlider.ValueChangeCompleted -= ValueChangeCompleted;
            TextAttachmentControl.ThicknessSlider.ValueChangeCompleted -= ValueChangeCompleted;
            TextAttachmentControl.BackplateOutwardExtensionSlider.ValueChangeCompleted -= ValueChangeCompleted;

            if (trueAddFalseRemove)
            {
                Processor.GetScene().OnMouseMoveOverObject += Scene_OnMouseMoveOverObject;
                Processor.GetScene().OnMouseLeaveObject += Scene_OnMouseLeaveObject;
                Processor.GetScene().OnMouseDownObject += Scene_OnMouseDownObject;

                Processor.GetScene().OnViewerKeyDown += Scene_OnViewerKeyDown;

                Processor.GetScene().MouseMove += Scene_OnMouseMove;
                Processor.GetScene().MouseUp += Scene_OnMouseUp;
                Processor.GetScene().MouseDown += Scene_OnMouseDown;

                Processor.GetScene().MouseDoubleClick += Scene_OnMouseDoubleClick;

                TextAttachmentControl.TextProperties.AttachmentTextBox.TextChanged += OnTextBoxTextChanged;

                // Wrapping in an explicit delegate is equivalent to the method group. The removals
                // above still match, because delegate equality compares the target and the method.
                TextAttachmentControl.TextSizeSlider.ValueChanged += new ValueSliderChangedEventHandler(TextSizeSlider_ValueChanged);
                TextAttachmentControl.ThicknessSlider.ValueChanged += new ValueSliderChangedEventHandler(TextThicknessSlider_ValueChanged);

                TextAttachmentControl.TextProperties.FontChanged += OnTextPropertiesFontChanged;
                TextAttachmentControl.TextProperties.BoldChanged += OnTextPropertiesBoldChanged;
                TextAttachmentControl.TextProperties.ItalicChanged += OnTextPropertiesItalicChanged;

                TextAttachmentControl.BackplateEnabledCheckBox.Checked += BackplateCheckBox_ValueChanged;
                TextAttachmentControl.BackplateEnabledCheckBox.Unchecked += BackplateCheckBox_ValueChanged;
                TextAttachmentControl.BackplateSnapModeRadioButtonFullSnap.Checked += BackplateSnapModeRadioButton_ValueChanged;
                TextAttachmentControl.BackplateSnapModeRadioButtonFlatSurfaceSnap.Checked += BackplateSnapModeRadioButton_ValueChanged;
                TextAttachmentControl.BackplateSnapModeRadioButtonHalfSnap.Checked += BackplateSnapModeRadioButton_ValueChanged;
                TextAttachmentControl.BackplateSnapModeRadioButtonNoSnap.Checked += BackplateSnapModeRadioButton_ValueChanged;
                TextAttachmentControl.BackplateOutwardExtensionSlider.ValueChanged += new ValueSliderChangedEventHandler(BackplateOutwardExtensionSlider_ValueChanged);

                TextAttachmentControl.TextSizeSlider.ValueChangeCompleted += new ValueSliderChangeCompletedEventHandler(ValueChangeCompleted);
                TextAttachmentControl.ThicknessSlider.ValueChangeCompleted += new ValueSliderChangeCompletedEventHandler(ValueChangeCompleted);
                TextAttachmentControl.BackplateOutwardExtensionSlider.ValueChangeCompleted += new ValueSliderChangeCompletedEventHandler(ValueChangeCompleted);
            }
        }

        /// <summary>
        /// Removes all attachments from the processor.
        /// </summary>
        public void CleanUp()
        {
            Processor?.RemoveAllAttachments();
        }

        /// <summary>
        /// Activates the control by adding its event handlers.
        /// </summary>
        public void Activate()
        {
            AddRemoveEvents(true);
        }

        /// <summary>
        /// Deactivates the control by removing its event handlers and clearing the selected text attachment.
        /// </summary>
        public void Deactivate()
        {
            AddRemoveEvents(false);
            // Handlers are removed before clearing the selection. Clearing it also unsubscribes
            // from the old attachment's PropertyChanged.
            SelectedTextAttachment = null;
        }

        /// <summary>
        /// Updates the UI controls to reflect the properties of the currently selected text attachment.
        /// </summary>
        /// <remarks>Call this method to synchronize the UI with the selected text attachment's
        /// properties, such as font, size, thickness, and backplate options. If no text attachment is selected, the
        /// method returns immediately without making changes.</remarks>
        private void UpdateSettingsFromSelectedEntry()
        {
            if (SelectedTextAttachment == null || TextAttachmentControl == null || TextAttachmentControl.TextProperties == null)
                return;

            // Text and font are copied from the attachment only in textbox-editing mode; the
            // sliders, backplate and mode are always copied.
            if (Config.ApplicationSettings.ModelBuilderTextAttachmentUseTextboxForEditing)
            {
                // The flag keeps OnTextBoxTextChanged from treating this programmatic assignment
                // as user input.
                _skipTextChangedAttachmentDeselect = true;
                TextAttachmentControl.TextProperties.AttachmentTextBox.Text = SelectedTextAttachment.Text;
                _skipTextChangedAttachmentDeselect = false;

                if (TextAttachmentControl.TextProperties.AppliedFontFormatSettings != null && TextAttachmentControl.TextProperties.PreviewFontFormatSettings != null)
                {
                    // Applied settings are filled first because the preview settings are copied
                    // from them on the next line.
                    TextAttachmentControl.TextProperties.AppliedFontFormatSettings.FontName = SelectedTextAttachment.FontName;
                    TextAttachmentControl.TextProperties.AppliedFontFormatSettings.IsBold = SelectedTextAttachment.IsBold;
                    TextAttachmentControl.TextProperties.AppliedFontFormatSettings.IsItalic = SelectedTextAttachment.IsItalic;
                    TextAttachmentControl.TextProperties.PreviewFontFormatSettings.ApplyOtherSettings(TextAttachmentControl.TextProperties.AppliedFontFormatSettings);
                }
            }
            // The new attachment is already stored in AttachmentControl when this runs. So the
            // slider, checkbox and radio handlers fired by these assignments write the same values
            // back into it, not into the previous one.
            TextAttachmentControl.ThicknessSlider.Value = SelectedTextAttachment.Thickness;
            TextAttachmentControl.TextSizeSlider.Value = SelectedTextAttachment.Size;
            TextAttachmentControl.BackplateEnabledCheckBox.IsChecked = SelectedTextAttachment.BackplateEnabled;

            // Checking a radio button raises its Checked handler, which writes the snap mode back
            // and recomputes attachment validity. Unchecking raises nothing, because only Checked
            // is subscribed.
            TextAttachmentControl.BackplateSnapModeRadioButtonFullSnap.IsChecked = (SelectedTextAttachment.BackplateSnapMode == TextAttachment.SnapMode.FullSnap);
            TextAttachmentControl.BackplateSnapModeRadioButtonFlatSurfaceSnap.IsChecked = (SelectedTextAttachment.BackplateSnapMode == TextAttachment.SnapMode.FlatSurfaceSnap);
            TextAttachmentControl.BackplateSnapModeRadioButtonHalfSnap.IsChecked = (SelectedTextAttachment.BackplateSnapMode == TextAttachment.SnapMode.HalfSnap);
            TextAttachmentControl.BackplateSnapModeRadioButtonNoSnap.IsChecked = (SelectedTextAttachment.BackplateSnapMode == TextAttachment.SnapMode.NoSnap);

            TextAttachmentControl.BackplateOutwardExtensionSlider.Value = SelectedTextAttachment.BackplateOutwardExtension;

            // The mode handlers are detached while the buttons are set. If
            // AdditiveSubtractiveMode_Changed ran here, it would write the displayed backplate
            // value into IsSubtractive.
            additiveTextButton.Selected -= AdditiveSubtractiveMode_Changed;
            additiveTextButton.Unselected -= AdditiveSubtractiveMode_Changed;
            subtractTextButton.Selected -= AdditiveSubtractiveMode_Changed;
            subtractTextButton.Unselected -= AdditiveSubtractiveMode_Changed;

            // With a backplate the buttons show BackplateTextIsSubtractive, otherwise
            // IsSubtractive. For example, with BackplateEnabled true, BackplateTextIsSubtractive
            // true and IsSubtractive false, Subtractive is shown selected.
            additiveTextButton.IsSelected = SelectedTextAttachment.BackplateEnabled ? !SelectedTextAttachment.BackplateTextIsSubtractive : !SelectedTextAttachment.IsSubtractive;
            subtractTextButton.IsSelected = SelectedTextAttachment.BackplateEnabled ? SelectedTextAttachment.BackplateTextIsSubtractive : SelectedTextAttachment.IsSubtractive;

            additiveTextButton.Selected += AdditiveSubtractiveMode_Changed;
            additiveTextButton.Unselected += AdditiveSubtractiveMode_Changed;
            subtractTextButton.Selected += AdditiveSubtractiveMode_Changed;
            subtractTextButton.Unselected += AdditiveSubtractiveMode_Changed;
        }

        /// <summary>
        /// Updates the position of the currently selected text attachment based on mouse interaction and scene context.
        /// </summary>
        /// <remarks>Call this method to reposition or rotate the selected text attachment in response to
        /// mouse movement within the modeling scene. The method requires a valid selected text attachment and an active
        /// guide layer to perform the update. If required modifier keys are pressed, the method adjusts the rotation of
        /// the text attachment instead of its position.</remarks>
        /// <returns>True if the position of the selected text attachment was successfully updated; otherwise, false.</returns>
        private bool UpdateSelectedTextAttachmentPosition()
        {
            // _moveTextAttachment is set by a left mouse down or a double click and cleared on
            // left mouse up. Outside a drag this method does nothing.
            if (SelectedTextAttachment == null || SelectedTextAttachment.AdaptedMesh == null || Processor == null || Processor.GetScene() == null || !_moveTextAttachment || Processor.ActiveGuideLayer == null)
                return false;

            // handle the freeforming cases
            if (SelectedTextAttachment.UpdateTextPositionForFreeforming())
                return true;

            Scene scene = Processor.GetScene();

            // Only Ctrl alone rotates; Ctrl+Shift falls through to moving. The start ray is
            // advanced after each step, so UpdateTextRotation always receives the delta since the
            // previous mouse event.
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
            {
                SelectedTextAttachment.UpdateTextRotation(_mouseStartRay, Processor.GetScene().MouseRay);
                _mouseStartRay = scene.MouseRay;
                // This returns false even though a rotation was applied.
                return false;
            }
            else
            {
                // get mesh that is hit with the ray
                List<ObjectPartInfo> objects = scene.castRay(scene.MouseRay).Where(x => Processor.FindTextAttachmentByViewerObject(x.obj) == null).ToList();
                if (objects.Count == 0)
                    return false;

                objects.Sort(ObjectPartInfo.CompareObjectPartInfoByDistanceToRayOrigin);

                // Only the nearest remaining hit counts. If it is not on the active guide layer,
                // the attachment stays put and farther hits are not tried.
                if (!Processor.IsViewerObjectPartOfLayer(Processor.ActiveGuideLayer, objects[0].obj))
                    return false;

                Processor.UpdateTextPosition(Processor.ActiveGuideLayer, objects[0], SelectedTextAttachment);
                // The mesh is regenerated after every position update so the drawn text follows
                // the new placement.
                SelectedTextAttachment.AdaptMesh();
                return true;
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event for the specified property.
        /// </summary>
        /// <remarks>This method is typically used by derived classes to notify data-binding clients that a property value has changed. Call this method after a property value is modified to ensure proper synchronization with user interface elements and other observers.</remarks>
        /// <param name="propertyName">The name of the property that has changed. This parameter is optional and will default to the name of the calling member if not specified.</param>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Form user interaction

        /// <summary>
        /// Responds to the Loaded event for a surgical guide text attachments control and initializes related UI elements.
        /// </summary>
        /// <remarks>This method ensures that the control and its processor are ready before proceeding
        /// with initialization. It should be used as an event handler for the control's Loaded event in a dental
        /// processing application.</remarks>
        /// <param name="sender">The source of the event, typically the control that was loaded.</param>
        /// <param name="e">The event data associated with the Loaded event.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without implant planning data Init never runs, so the control stays empty and no
            // handlers are attached.
            if (Processor == null || Processor.GetJaw() == null || Processor.GetJaw().ImplantPlanningData == null)
                return;

            Init();
        }

        #region viewer events

        /// <summary>
        /// Handles the event when the mouse button is pressed down on a 3D object in the scene, enabling interactive manipulation of text attachments on surgical guides.
        /// </summary>
        /// <remarks>This method supports adding, removing, or repositioning text attachments on surgical guide models in response to user mouse actions within a 3D scene. It checks control visibility and tab selection before performing attachment operations. If the required imaging objects are missing or attachment placement is not active, the method exits without making changes.</remarks>
        /// <param name="argsMayBeNull">An object containing event data for the mouse down action that occurred on a 3D object, including the pressed button and the identified object part. Can be null if no object is under the cursor.</param>
        private void Scene_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            // With this setting, clicks are ignored while the control is hidden or its TabItem is
            // not selected. That keeps a background tab from recording changes.
            if (DentalData.Config.ApplicationSettings.AvoidLossOfUndoButtonRecordedChanges)
            {
                if (IsVisible == false)
                    return;
                // This only applies when the direct parent is a TabItem; any other parent passes.
                if (Parent as TabItem is { IsSelected: false } tabItem)
                    return;
            }

            if (Processor == null ||
                Processor.GetScene() == null ||
                ProcessorControl == null ||
                argsMayBeNull == null ||
                argsMayBeNull.IgnoreFurtherEvents ||
                argsMayBeNull.ViewerObject == null)
                return;

            // Hits without a finite global location are rejected before anything is placed or
            // removed.
            if (Processor.GetScene().ObjectsUnderCursorCount == 0 ||
                argsMayBeNull.ObjectPartInfo.LocationGlobal.isNaN_Or_Infinity ||
                !IsAttachmentPlacementActive)
                return;

            // The cursor hit list is refreshed before indexing it, and it can still come back
            // empty.
            Processor.GetScene().UpdateObjectsUnderMouseCursor(true);
            List<ObjectPartInfo> objectPartsUnderCursor = Processor.GetScene().ObjectsUnderCursor;

            if (objectPartsUnderCursor.Count == 0)
                return;
            if (objectPartsUnderCursor[0].obj == null)
                return;

            // right mouse button pressed to remove text attachment or to end move
            bool needUpdateAttachmentValidity = false;
            // Removal needs right pressed while left is still held, so a plain right click never
            // deletes. The first try removes the attachment under the cursor. Otherwise, during a
            // drag, it removes the attachment being dragged.
            if ((argsMayBeNull.Button == MouseButtons.Right) && ((System.Windows.Forms.Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left))
            {
                if (Processor.RemoveTextAttachment(objectPartsUnderCursor[0].obj))
                {
                    // A selected attachment left without an AdaptedMesh is treated as the one just
                    // removed, so the selection is dropped.
                    if ((SelectedTextAttachment != null) && (SelectedTextAttachment.AdaptedMesh == null))
                        SelectedTextAttachment = null;

                    needUpdateAttachmentValidity = true;
                }
                else if (_moveTextAttachment)
                {
                    // This keeps the release of the right button from opening the scene context
                    // menu after a removal.
                    Processor.GetScene().SetContextMenuDisabledForNextMouseUpEvent();
                    Processor.RemoveTextAttachment(SelectedTextAttachment);
                    Processor.UpdateAttachmentValidity();
                    needUpdateAttachmentValidity = true;
                }
            }
            // left mouse button pressed to add or select text attachment
            else if ((argsMayBeNull.Button == MouseButtons.Left) && ((System.Windows.Forms.Control.MouseButtons & MouseButtons.Right) != MouseButtons.Right))
            {
                SurgicalGuideTextAttachment foundAttachment = Processor.FindTextAttachmentByViewerObject(objectPartsUnderCursor[0].obj);

                // add text attachment
                if (AttachmentControl.addAttachmentButton.IsChecked ?? false)
                {
                    if (TextAttachmentControl.TextProperties.AppliedFontFormatSettings != null)
                    {
                        string text = TextAttachmentControl.TextProperties.AttachmentTextBox.Text;
                        // Empty or whitespace-only text falls back to the configurator's
                        // DefaultText.
                        if (String.IsNullOrWhiteSpace(text))
                            text = TextAttachmentControl.DefaultText;
                        // Sliders without a value fall back to the configured defaults for size,
                        // thickness and outward extension.
                        if (Processor.AttachText(Processor.ActiveGuideLayer, objectPartsUnderCursor[0], text, TextAttachmentControl.TextProperties.PreviewFontFormatSettings.FontName, TextAttachmentControl.TextSizeSlider.Value ?? DentalData.Config.ApplicationSettings.ModelBuilderTextAttachmentDefaultSize,
                            TextAttachmentControl.ThicknessSlider.Value ?? DentalData.Config.ApplicationSettings.ModelBuilderTextAttachmentDefaultThickness, subtractTextButton.IsSelected, TextAttachmentControl.TextProperties.PreviewFontFormatSettings.IsBold, TextAttachmentControl.TextProperties.PreviewFontFormatSettings.IsItalic, TextAttachmentControl.BackplateEnabledCheckBox.IsChecked ?? false,
                            TextAttachmentControl.BackplateSnapMode, TextAttachmentControl.BackplateOutwardExtensionSlider.Value ?? DentalData.Config.ApplicationSettings.ModelBuilderTextAttachmentDefaultBackplateOutwardExtension) != null)
                        {
                            // Unchecking the add button makes the next left click select or drag
                            // instead of adding another attachment.
                            AttachmentControl.addAttachmentButton.IsChecked = false;
                            IsAttachmentPlacementActive = true;
                            // The last entry in the active layer's list is taken as the attachment
                            // AttachText just created.
                            SelectedTextAttachment = Processor.GuideLayersToTheirTextAttachments[Processor.ActiveGuideLayer].Last();
                            if (SelectedTextAttachment != null)
                            {
                                needUpdateAttachmentValidity = true;
                                if (!Config.ApplicationSettings.ModelBuilderTextAttachmentUseTextboxForEditing)
                                {
                                    _skipTextChangedAttachmentDeselect = true;
                                    // Outside textbox-editing mode the box is emptied after
                                    // placing. The flag prevents that change from deselecting the
                                    // attachment just created.
                                    TextAttachmentControl.TextProperties.AttachmentTextBox.Text = "";
                                    _skipTextChangedAttachmentDeselect = false;
                                }
                                // Dragging starts immediately, so holding the button after placing
                                // moves the new attachment until the left button is released.
                                _moveTextAttachment = true;

                                // backplate enabled? -> nextTextAttachmentAlignmentInfo = null
                                if (!SelectedTextAttachment.BackplateEnabled)
                                    _nextTextAttachmentAlignmentInfo = objectPartsUnderCursor[0];
                            }
                        }
                    }
                }
                else if (foundAttachment != null)
                {
                    // move the selected attachment
                    if (foundAttachment == SelectedTextAttachment)
                    {
                        _moveTextAttachment = true;

                        // Holding exactly Ctrl skips realignment, so the drag rotates the
                        // attachment instead.
                        if (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control)
                        {
                            _nextTextAttachmentAlignmentInfo = objectPartsUnderCursor[0];

                            SelectedTextAttachment.SetAlignment(_nextTextAttachmentAlignmentInfo);
                        }
                    }
                }
            }

            if (needUpdateAttachmentValidity)
            {
                // taking this reference should be enough in order to be independent from ProcessorControl.SelectedAttachment, because alignment preview should not always consider the last attachment
                ProcessorControl.ViewerObjectOfLastSelectedAttachmentBeforeMergePreview = SelectedTextAttachment?.AdaptedMesh;
                Processor.UpdateAttachmentValidity();
                // This is set only when something changed. Later handlers that honour
                // IgnoreFurtherEvents, including this one, then skip the event.
                argsMayBeNull.IgnoreFurtherEvents = true;
            }
        }
            #endregion

        #region Attachment buttons

        /// <summary>
        /// Handles the OnMouseMoveOverObject event.
        /// </summary>
        /// <param name="argsMayBeNull">The event args determining the object that the mouse is over.</param>
        private void Scene_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
        {

        }

        /// <summary>
        /// Handles the OnMouseLeaveObject event.
        /// </summary>
        /// <param name="argsMayBeNull">The event args determining the object that the mouse has left.</param>
        private void Scene_OnMouseLeaveObject(ViewerMouseEventArgs argsMayBeNull)
        {

        }

        /// <summary>
        /// Handles the Click event of the AddTextToggleButton to clear the selection and start the attachment process.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void AddTextToggleButton_Click(object sender, RoutedEventArgs e)
        {
            _nextTextAttachmentAlignmentInfo = null;
            // With nothing selected, the typed text is kept so it becomes the text of the next new
            // attachment.
            if (SelectedTextAttachment != null)
            {
                // The box is cleared while the old attachment is still selected. The flag stops
                // the textbox-editing mode from writing an empty string into that attachment's
                // Text.
                _skipTextChangedAttachmentDeselect = true;
                TextAttachmentControl.TextProperties.AttachmentTextBox.Text = string.Empty;
                _skipTextChangedAttachmentDeselect = false;
            }
            SelectedTextAttachment = null;
        }

        /// <summary>
        /// Event raised when text is typed into text box
        /// </summary>
        /// <param name="sender">Event sender (AttachmentTextBox)</param>
        /// <param name="e">Event data</param>
        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // In textbox-editing mode typing edits the selected attachment live. Otherwise typing
            // deselects it, so the text is meant for the next attachment to be added.
            if (Config.ApplicationSettings.ModelBuilderTextAttachmentUseTextboxForEditing)
            {
                if (_skipTextChangedAttachmentDeselect == false)
                    if (SelectedTextAttachment != null && SelectedTextAttachment.Text != TextAttachmentControl.TextProperties.AttachmentTextBox.Text)
                        SelectedTextAttachment.Text = TextAttachmentControl.TextProperties.AttachmentTextBox.Text;
            }
            else
            {
                if (_skipTextChangedAttachmentDeselect == false)
                    SelectedTextAttachment = null;
            }
        }

        /// <summary>
        /// Event raised on TextSize slider value changes
        /// </summary>
        /// <param name="sender">Event sender (TextSizeSlider)</param>
        /// <param name="e">Event data</param>
        private void TextSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (SelectedTextAttachment == null || Processor == null || ProcessorControl == null)
                return;

            if (SelectedTextAttachment != null)
            {
                // A null slider value leaves the attachment's size unchanged.
                if (TextAttachmentControl.TextSizeSlider.Value != null)
                    SelectedTextAttachment.Size = (double)TextAttachmentControl.TextSizeSlider.Value;
            }

            Processor.GetScene().EnforceDrawSoon(); 
        }


        /// <summary>
        /// Event raised when the backplate check box is checked or unchecked
        /// </summary>
        /// <param name="sender">Event sender (BackplateEnabledCheckBox)</param>
        /// <param name="e">Event data</param>
        private void BackplateCheckBox_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (SelectedTextAttachment == null || Processor == null || ProcessorControl == null)
                return;

            if (SelectedTextAttachment != null)
            {
                // The value is read from the configurator's IsBackplateEnabled rather than from
                // the checkbox that raised the event.
                SelectedTextAttachment.BackplateEnabled = TextAttachmentControl.IsBackplateEnabled;
                Processor.UpdateAttachmentValidity();
            }

            Processor.GetScene().EnforceDrawSoon();
        }

        /// <summary>
        /// Event raised when a backplate snap mode radio button is checked
        /// </summary>
        /// <param name="sender">Event sender (snap mode radio button)</param>
        /// <param name="e">Event data</param>
        private void BackplateSnapModeRadioButton_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (SelectedTextAttachment == null || Processor == null || ProcessorControl == null)
                return;

            if (SelectedTextAttachment != null)
            {
                SelectedTextAttachment.BackplateSnapMode = TextAttachmentControl.BackplateSnapMode;
                Processor.UpdateAttachmentValidity();
            }
            Processor.GetScene().EnforceDrawSoon();
        }

        /// <summary>
        /// Event raised when the backplate outward extension slider is changed
        /// </summary>
        /// <param name="sender">Event sender (BackplateOutwardExtensionSlider)</param>
        /// <param name="e">Event data</param>
        private void BackplateOutwardExtensionSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (SelectedTextAttachment == null || Processor == null || ProcessorControl == null)
                return;

            if (SelectedTextAttachment != null)
            {
                if (TextAttachmentControl.BackplateOutwardExtensionSlider.Value != null)
                    SelectedTextAttachment.BackplateOutwardExtension = (double)TextAttachmentControl.BackplateOutwardExtensionSlider.Value;
            }

            Processor.GetScene().EnforceDrawSoon();
        }

        /// <summary>
        /// Event raised on TextSize, Thickness and backplate outward extension slider value changes completed
        /// </summary>
        /// <param name="sender">Event sender (TextSizeSlider, ThicknessSlider, BackplateOutwardExtensionSlider)</param>
        /// <param name="e">Event data</param>
        private void ValueChangeCompleted(object sender, RoutedEventArgs e)
        {
            // Validity is recomputed once when a slider drag finishes rather than on every
            // ValueChanged tick.
            if (SelectedTextAttachment != null)
                Processor.UpdateAttachmentValidity();
        }

        /// <summary>
        /// Event raised when additive or subtractive mode changes
        /// </summary>
        /// <param name="sender">Event sender (the selected list box item)</param>
        /// <param name="e">Event data</param>
        private void AdditiveSubtractiveMode_Changed(object sender, RoutedEventArgs e)
        {
            if (SelectedTextAttachment == null || Processor == null)
                return;

            // no update attachment validity needed when changing mode
            SelectedTextAttachment.IsSubtractive = subtractTextButton.IsSelected;
        }

        /// <summary>
        /// Event raised when a new font has been selected
        /// </summary>
        /// <param name="sender">Event sender (TextProperties)</param>
        /// <param name="e">Event data</param>
        private void OnTextPropertiesFontChanged(object sender, RoutedEventArgs e)
        {
            if (SelectedTextAttachment == null || TextAttachmentControl == null || TextAttachmentControl.TextProperties.PreviewFontFormatSettings == null)
                return;

            // The attachment is assigned only when the value actually differs.
            if (SelectedTextAttachment.FontName != TextAttachmentControl.TextProperties.PreviewFontFormatSettings.FontName)
                SelectedTextAttachment.FontName = TextAttachmentControl.TextProperties.PreviewFontFormatSettings.FontName;
        }

        /// <summary>
        /// Event raised when bold font flag has changed
        /// </summary>
        /// <param name="sender">Event sender (TextPropertiesControl)</param>
        /// <param name="e">Event data</param>
        private void OnTextPropertiesBoldChanged(object sender, RoutedEventArgs e)
        {
            if (SelectedTextAttachment == null || TextAttachmentControl == null || TextAttachmentControl.TextProperties.PreviewFontFormatSettings == null)
                return;

            if (SelectedTextAttachment.IsBold != TextAttachmentControl.TextProperties.PreviewFontFormatSettings.IsBold)
                SelectedTextAttachment.IsBold = TextAttachmentControl.TextProperties.PreviewFontFormatSettings.IsBold;
        }

        /// <summary>
        /// Event raised when italic font flag has changed
        /// </summary>
        /// <param name="sender">Event sender (TextPropertiesControl)</param>
        /// <param name="e">Event data</param>
        private void OnTextPropertiesItalicChanged(object sender, RoutedEventArgs e)
        {
            if (SelectedTextAttachment == null || TextAttachmentControl == null || TextAttachmentControl.TextProperties.PreviewFontFormatSettings == null)
                return;

            if (SelectedTextAttachment.IsItalic != TextAttachmentControl.TextProperties.PreviewFontFormatSettings.IsItalic)
                SelectedTextAttachment.IsItalic = TextAttachmentControl.TextProperties.PreviewFontFormatSettings.IsItalic;
        }

        /// <summary>
        /// Event raised on TextThickness slider value changes
        /// </summary>
        /// <param name="sender">Event sender (TextThicknessSlider)</param>
        /// <param name="e">Event data</param>
        private void TextThicknessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (SelectedTextAttachment == null || Processor == null || ProcessorControl == null)
                return;

            if (SelectedTextAttachment != null)
            {
                if (TextAttachmentControl.ThicknessSlider.Value != null)
                    SelectedTextAttachment.Thickness = (double)TextAttachmentControl.ThicknessSlider.Value;
            }

            Processor.GetScene().EnforceDrawSoon();
        }
        #endregion




        /// <summary>
        /// Event raised when the mouse was pressed down in the scene
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void Scene_OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (Processor == null || Processor.GetScene() == null)
                return;

            // The ray at press time is the baseline for the first Ctrl-rotation delta.
            _mouseStartRay = Processor.GetScene().MouseRay;
        }

        /// <summary>
        /// Event raised when the mouse was moved in the scene
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void Scene_OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (Processor == null || Processor.GetScene() == null)
                return;

            Scene scene = Processor.GetScene();

            // No dragging happens while view navigation is active or nothing is selected.
            if (scene.IsMouseViewIsActivated || SelectedTextAttachment == null)
                return;

            // Any mouse move without exactly Ctrl held arms a rotation re-init for the next key
            // press.
            if (Keyboard.Modifiers != ModifierKeys.Control)
                _reinitTextRotation = true;

            // Only a left drag without the right button moves the attachment; the right button is
            // used for removal.
            if ((e.Button == MouseButtons.Left) && ((System.Windows.Forms.Control.MouseButtons & MouseButtons.Right) != MouseButtons.Right))
            {
                // A pending alignment is applied once, on the first drag move after the press, and
                // then cleared.
                if (_nextTextAttachmentAlignmentInfo != null)
                {
                    SelectedTextAttachment.SetAlignment(_nextTextAttachmentAlignmentInfo);
                    _nextTextAttachmentAlignmentInfo = null;
                }

                UpdateSelectedTextAttachmentPosition();
            }
        }

        /// <summary>
        /// Event raised when the mouse was released in the scene
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void Scene_OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (Processor == null)
                return;

            if (e.Button == MouseButtons.Left)
            {
                // Validity is refreshed only when the current working jaw has text attachments.
                if (Processor.HasTextAttachmentsForGuideLayersForCurrentWorkingJaw)
                    Processor.UpdateAttachmentValidity();

                // The drag ends on every left release, even when validity is not refreshed.
                _moveTextAttachment = false;
            }
        }

        /// <summary>
        /// Event raised when a key is pressed in the viewer
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void Scene_OnViewerKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (Processor == null || Processor.GetScene() == null || SelectedTextAttachment == null)
                return;

            Scene scene = Processor.GetScene();

            // reinit text rotation on the first key press after the mouse moved without control key
            if (SelectedTextAttachment != null && _reinitTextRotation)
            {
                _mouseStartRay = scene.MouseRay;
                SelectedTextAttachment.InitTextRotation();
                _reinitTextRotation = false;
            }

            if (e == null || e.Handled)
                return;

            if (e.KeyCode != System.Windows.Forms.Keys.Delete)
                return;

            if (scene.IsMouseViewIsActivated)
                return;

            scene.UpdateObjectsUnderMouseCursor(true);
            List<ObjectPartInfo> hitsBeforeMove = scene.ObjectsUnderCursor;
            if (hitsBeforeMove.Count == 0)
                return;
            bool hitObjectIsVisible = hitsBeforeMove[0].obj.Visible;
        }

        /// <summary>
        /// Event raised when the mouse was double clicked in the scene
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void Scene_OnMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (Processor == null || Processor.GetScene() == null || !IsAttachmentPlacementActive)
                return;

            Scene scene = Processor.GetScene();

            scene.UpdateObjectsUnderMouseCursor(true);
            List<ObjectPartInfo> hitsBeforeMove = scene.ObjectsUnderCursor;
            if (hitsBeforeMove.Count == 0)
                return;
            if (hitsBeforeMove[0].obj == null)
                return;
            ViewerObject hitViewerObject = hitsBeforeMove[0].obj;

            SurgicalGuideTextAttachment foundAttachment = Processor.FindTextAttachmentByViewerObject(hitViewerObject);
            if (foundAttachment != null)
            {
                // A double click both selects the attachment and starts dragging it. The alignment
                // is captured unless exactly Ctrl is held, in which case the drag rotates.
                _moveTextAttachment = true;
                SelectedTextAttachment = foundAttachment;
           
                if (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control)
                    _nextTextAttachmentAlignmentInfo = hitsBeforeMove[0];
            }
        }
        #endregion
    }
}
