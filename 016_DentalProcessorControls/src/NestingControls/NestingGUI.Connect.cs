/*
 * Attaches the elements of the nesting screen's XAML layout to this control's fields, hooks their
 * events to handler methods, and adds a few small handlers that pass requests on to the Nesting
 * object. WPF's XAML loader calls Connect once for each connection id while it builds the element
 * tree. Each call either stores the element in a field, subscribes handlers, or both. Fields set
 * here stay null until the layout has been loaded, so code that reads them has to run after that.
 * The trailing handlers share the control's Nesting object, and most of them call into it with no
 * null check.
 */
using DentalBaseDotNet;
using DentalGUIHelper;
using DentalHelperLib;
using DentalNesting;
using MaterialDesignThemes.Wpf;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// Interaction logic for NestingGUI.xaml
    /// </summary>
    public partial class NestingGUI : UserControl, IDisposable, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Implements IComponentConnector.Connect, the hook WPF uses to link elements named or
        /// given event handlers in the markup. Each connection id from 1 to 119 selects exactly one
        /// case, and every case returns at once, so one call touches one element. The casts are
        /// hard casts: if the markup puts a different element type at an id, the call throws
        /// InvalidCastException rather than leaving a field null. The attributes make the debugger
        /// step over this method and hide it from editor completion lists.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // The switch is keyed only by the numeric id, so ids and element order in the markup
            // must match these cases exactly. Moving or inserting an element in the layout without
            // the matching case here would cast the wrong element.
            switch (connectionId)
            {
                // Id 1 is the control itself, which is why target is cast to NestingGUI. The KeyUp
                // handler is attached to the root rather than to one child, so it sees key
                // releases that bubble up from any focused element inside the control.
                case 1:
                    ((NestingGUI)(target)).KeyUp += new System.Windows.Input.KeyEventHandler(this.UserControl_KeyUp);
                    // Returning here rather than breaking keeps each id from falling into any
                    // later case or into the default branch.
                    return;
                // Ids that only assign a field, like this one, wire no events; they exist so the
                // code-behind can reach the element by name, for example to change visibility or
                // layout.
                case 2:
                    this.mainGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 3:
                    this.navigationMenu = ((System.Windows.Controls.DockPanel)(target));
                    return;
                case 4:
                    this.loadSaveButtonContainer = ((System.Windows.Controls.StackPanel)(target));
                    return;
                // The save button is the first element here with two handlers: a normal Click and
                // a separate right mouse press. Right-clicking does not raise Click on a button,
                // so the two paths stay apart.
                case 5:
                    this.buttonSaveScene = ((DentalGUIHelper.ImageAndTextButton)(target));
                    this.buttonSaveScene.Click += new System.Windows.RoutedEventHandler(this.buttonSaveScene_Click);
                    this.buttonSaveScene.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.buttonSaveScene_MouseRightButtonDown);
                    return;
                case 6:
                    this.toolbarButtonContainer = ((System.Windows.Controls.StackPanel)(target));
                    return;
                // This toggle and the toggle at id 75 both call OnButtonMaterialLibraryClick, so
                // the library can be opened from two places in the layout and one handler must
                // serve both senders.
                case 7:
                    this.buttonMaterialLibrary2 = ((DentalGUIHelper.ImageAndTextToggleButton)(target));
                    this.buttonMaterialLibrary2.Click += new System.Windows.RoutedEventHandler(this.OnButtonMaterialLibraryClick);
                    return;
                // The queue toggle here and the one at id 64 share both their Drop and Click
                // handlers. A drag dropped on either button goes through
                // _NestingQueueView_NestingQueueDropEvent, so that handler should not assume which
                // button received the drop.
                case 8:
                    this.buttonShowNestingQueue2 = ((DentalGUIHelper.ImageAndTextToggleButton)(target));
                    this.buttonShowNestingQueue2.Drop += new System.Windows.DragEventHandler(this._NestingQueueView_NestingQueueDropEvent);
                    this.buttonShowNestingQueue2.Click += new System.Windows.RoutedEventHandler(this.buttonShowNestingQueue_Click);
                    return;
                // Besides its Click handler, the import button accepts drops, so content can reach
                // the import path by drag as well as by clicking.
                case 9:
                    this.buttonImportConstruction = ((DentalGUIHelper.ImageAndTextButton)(target));
                    this.buttonImportConstruction.Drop += new System.Windows.DragEventHandler(this.buttonImportConstruction_Drop);
                    this.buttonImportConstruction.Click += new System.Windows.RoutedEventHandler(this.buttonImportConstruction_Click);
                    return;
                case 10:
                    this.clearNestingButton = ((DentalGUIHelper.ImageAndTextButton)(target));
                    this.clearNestingButton.Click += new System.Windows.RoutedEventHandler(this.clearNestingButton_Click);
                    this.clearNestingButton.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.clearNestingButton_MouseRightButtonDown);
                    return;
                // OnButtonToolsClick is bound to both a RoutedEventHandler and a
                // MouseButtonEventHandler. C# delegate contravariance allows that only when the
                // method's second parameter is a type that MouseButtonEventArgs also converts to,
                // such as RoutedEventArgs, so narrowing that parameter would break this line.
                case 11:
                    this.actionButtonTools = ((DentalGUIHelper.ImageAndTextButton)(target));
                    this.actionButtonTools.Click += new System.Windows.RoutedEventHandler(this.OnButtonToolsClick);
                    this.actionButtonTools.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnButtonToolsClick);
                    return;
                // The actionButtonSollaDor toggle splits left click (Click) and right mouse press
                // into two handlers, as the save and clear buttons do.
                case 12:
                    this.actionButtonSollaDor = ((DentalGUIHelper.ImageAndTextToggleButton)(target));
                    this.actionButtonSollaDor.Click += new System.Windows.RoutedEventHandler(this.actionButtonSollaDor_Click);
                    this.actionButtonSollaDor.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.actionButtonSollaDor_RightClick);
                    return;
                case 13:
                    this.actionButtonCustomerHelp = ((DentalGUIHelper.ImageAndTextToggleButton)(target));
                    this.actionButtonCustomerHelp.Click += new System.Windows.RoutedEventHandler(this.actionButtonCustomerHelp_Click);
                    return;
                case 14:
                    this.viewButtonGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 15:
                    this.gridDefaultView = ((System.Windows.Controls.Primitives.UniformGrid)(target));
                    return;
                // Ids 16 to 21 are buttons that get no field, only a Click subscription to
                // OnButtonDefaultViewClick. Because they share one handler and none is stored, the
                // handler can tell them apart only through its sender or event args.
                case 16:
                    ((DentalGUIHelper.ImageAndTextButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                case 17:
                    ((DentalGUIHelper.ImageAndTextButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                case 18:
                    ((DentalGUIHelper.ImageAndTextButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                case 19:
                    ((DentalGUIHelper.ImageAndTextButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                // Six anonymous buttons in a row reach the same handler, which is why the case
                // bodies from 16 to 21 are identical apart from the id.
                case 20:
                    ((DentalGUIHelper.ImageAndTextButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                case 21:
                    ((DentalGUIHelper.ImageAndTextButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                case 22:
                    this.viewNavigation = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 23:
                    this.ViewNavGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 24:
                    this.ViewNavBox = ((System.Windows.Controls.Image)(target));
                    return;
                // The seven named navigation buttons from id 25 to 31 also call
                // OnButtonDefaultViewClick, on top of the six anonymous ones, so that one handler
                // serves thirteen buttons. Any new view button has to be recognizable by that
                // handler from its sender.
                case 25:
                    this.defaultViewLeftButton = ((System.Windows.Controls.Button)(target));
                    this.defaultViewLeftButton.Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                case 26:
                    this.defaultViewInButton = ((System.Windows.Controls.Button)(target));
                    this.defaultViewInButton.Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                case 27:
                    this.defaultViewDownButton = ((System.Windows.Controls.Button)(target));
                    this.defaultViewDownButton.Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                case 28:
                    this.defaultViewUpButton = ((System.Windows.Controls.Button)(target));
                    this.defaultViewUpButton.Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                case 29:
                    this.defaultViewOutButton = ((System.Windows.Controls.Button)(target));
                    this.defaultViewOutButton.Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                case 30:
                    this.defaultViewRightButton = ((System.Windows.Controls.Button)(target));
                    this.defaultViewRightButton.Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                case 31:
                    this.defaultViewFull = ((System.Windows.Controls.Button)(target));
                    this.defaultViewFull.Click += new System.Windows.RoutedEventHandler(this.OnButtonDefaultViewClick);
                    return;
                case 32:
                    this.panelLeftAndMiddle = ((System.Windows.Controls.DockPanel)(target));
                    return;
                case 33:
                    this.panelLeftSide = ((System.Windows.Controls.Grid)(target));
                    return;
                case 34:
                    this.buttonBackAtTop = ((System.Windows.Controls.Grid)(target));
                    return;
                case 35:
                    this.closeNestingButton = ((System.Windows.Controls.Button)(target));
                    this.closeNestingButton.Click += new System.Windows.RoutedEventHandler(this.closeNestingButton_Click);
                    return;
                // Checked and Unchecked both route to one handler, so it runs on every toggle in
                // either direction and must find out for itself which way the state went.
                case 36:
                    this.extremeCompactButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.extremeCompactButton.Checked += new System.Windows.RoutedEventHandler(this.extremeCompactButton_CheckedChanged);
                    this.extremeCompactButton.Unchecked += new System.Windows.RoutedEventHandler(this.extremeCompactButton_CheckedChanged);
                    return;
                case 37:
                    this.boxNestingControls = ((System.Windows.Controls.Grid)(target));
                    return;
                case 38:
                    this.saveNestingButton = ((DentalGUIHelper.ImageAndTextButton)(target));
                    this.saveNestingButton.Click += new System.Windows.RoutedEventHandler(this.saveNestingButton_Click);
                    return;
                case 39:
                    this.machineCard = ((MaterialDesignThemes.Wpf.Card)(target));
                    return;
                // The expander toggle here and the tools button at id 41 are stored without any
                // event wired in this method.
                case 40:
                    this.machineExpanderToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    return;
                case 41:
                    this.toolsButton = ((System.Windows.Controls.Button)(target));
                    return;
                case 42:
                    this.cncSelectorContainer = ((System.Windows.Controls.ContentControl)(target));
                    return;
                // The show-parts and show-colliders check boxes at ids 43 and 44 share
                // checkBoxShowParts_CheckedChanged for both states, so four different events reach
                // that one handler.
                case 43:
                    this.checkBoxShowMachineParts = ((System.Windows.Controls.CheckBox)(target));
                    this.checkBoxShowMachineParts.Checked += new System.Windows.RoutedEventHandler(this.checkBoxShowParts_CheckedChanged);
                    this.checkBoxShowMachineParts.Unchecked += new System.Windows.RoutedEventHandler(this.checkBoxShowParts_CheckedChanged);
                    return;
                case 44:
                    this.checkBoxShowColliders = ((System.Windows.Controls.CheckBox)(target));
                    this.checkBoxShowColliders.Checked += new System.Windows.RoutedEventHandler(this.checkBoxShowParts_CheckedChanged);
                    this.checkBoxShowColliders.Unchecked += new System.Windows.RoutedEventHandler(this.checkBoxShowParts_CheckedChanged);
                    return;
                // Unlike the check boxes around it, the simulation check box gets distinct Checked
                // and Unchecked handlers, so each direction has its own method.
                case 45:
                    this.checkBoxShowCNCSimulation = ((System.Windows.Controls.CheckBox)(target));
                    this.checkBoxShowCNCSimulation.Checked += new System.Windows.RoutedEventHandler(this.checkBoxShowCNCSimulation_Checked);
                    this.checkBoxShowCNCSimulation.Unchecked += new System.Windows.RoutedEventHandler(this.checkBoxShowCNCSimulation_Unchecked);
                    return;
                // The two filter check boxes at ids 46 and 47 each have their own handler, each
                // bound to both Checked and Unchecked.
                case 46:
                    this.checkBoxFilterByCurrentMachine = ((System.Windows.Controls.CheckBox)(target));
                    this.checkBoxFilterByCurrentMachine.Checked += new System.Windows.RoutedEventHandler(this.checkBoxFilterByCurrentMachine_CheckedChanged);
                    this.checkBoxFilterByCurrentMachine.Unchecked += new System.Windows.RoutedEventHandler(this.checkBoxFilterByCurrentMachine_CheckedChanged);
                    return;
                case 47:
                    this.checkBoxFilterByNestedInCurrentMachine = ((System.Windows.Controls.CheckBox)(target));
                    this.checkBoxFilterByNestedInCurrentMachine.Checked += new System.Windows.RoutedEventHandler(this.checkBoxFilterByNestedInCurrentMachine_CheckedChanged);
                    this.checkBoxFilterByNestedInCurrentMachine.Unchecked += new System.Windows.RoutedEventHandler(this.checkBoxFilterByNestedInCurrentMachine_CheckedChanged);
                    return;
                case 48:
                    this.blankInfoCard = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 49:
                    this.panelMaterial = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 50:
                    this.imageMaterialBlock = ((System.Windows.Controls.Image)(target));
                    return;
                case 51:
                    this.materialBlockControl = ((MaterialBlockControl)(target));
                    return;
                case 52:
                    this.boxHolderConfigurations = ((System.Windows.Controls.Grid)(target));
                    return;
                // Both holder combo boxes, here and at id 56, react through SelectionChanged. That
                // event also fires when the selection is changed from code, not only by the user.
                case 53:
                    this.comboBoxHolderConfiguration = ((System.Windows.Controls.ComboBox)(target));
                    this.comboBoxHolderConfiguration.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.comboBoxHolderConfiguration_SelectionChanged);
                    return;
                case 54:
                    this.comboBoxHolderConfigurationImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 55:
                    this.boxHolderSlots = ((System.Windows.Controls.Grid)(target));
                    return;
                case 56:
                    this.comboBoxHolderSlots = ((System.Windows.Controls.ComboBox)(target));
                    this.comboBoxHolderSlots.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.comboBoxHolderSlots_SelectionChanged);
                    return;
                case 57:
                    this.boxHolderSlotImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 58:
                    this.panelHeightOfReconstructions = ((System.Windows.Controls.StackPanel)(target));
                    return;
                // Ids 59 to 61 are three labels wired to the same LabelHeight_MouseDown handler.
                // Only the middle one is kept in a field, so the handler can single it out by
                // reference and otherwise has to rely on the sender.
                case 59:
                    ((System.Windows.Controls.Label)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LabelHeight_MouseDown);
                    return;
                case 60:
                    this.labelMaxReconstructionHeight = ((System.Windows.Controls.Label)(target));
                    this.labelMaxReconstructionHeight.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LabelHeight_MouseDown);
                    return;
                case 61:
                    ((System.Windows.Controls.Label)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LabelHeight_MouseDown);
                    return;
                case 62:
                    this.panelNestingActionsAndViewButton = ((System.Windows.Controls.GroupBox)(target));
                    return;
                case 63:
                    this.menuScrollViewer = ((System.Windows.Controls.ScrollViewer)(target));
                    return;
                // This second queue toggle duplicates the wiring of id 8, both Drop and Click, so
                // the queue can be shown and fed by drop from either place.
                case 64:
                    this.buttonShowNestingQueue = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.buttonShowNestingQueue.Drop += new System.Windows.DragEventHandler(this._NestingQueueView_NestingQueueDropEvent);
                    this.buttonShowNestingQueue.Click += new System.Windows.RoutedEventHandler(this.buttonShowNestingQueue_Click);
                    return;
                case 65:
                    this.progressNestingQueue = ((DentalGUIHelper.ExostyleProgressBar)(target));
                    return;
                case 66:
                    this.panelDefaultView = ((System.Windows.Controls.Grid)(target));
                    return;
                // This unnamed button goes to buttonDefaultViewGUI_Click, not to
                // OnButtonDefaultViewClick like the view buttons above.
                case 67:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.buttonDefaultViewGUI_Click);
                    return;
                case 68:
                    this.NestingDefaultViewGUI = ((System.Windows.Controls.Image)(target));
                    return;
                // Of the three mode radio buttons at ids 69, 71 and 73, all three send Checked to
                // ModeRadioButton_Checked. Only arrange mode also has an Unchecked handler, so
                // leaving it is the only mode exit that runs extra code.
                case 69:
                    this.buttonArrangeObjects = ((System.Windows.Controls.RadioButton)(target));
                    this.buttonArrangeObjects.Unchecked += new System.Windows.RoutedEventHandler(this.buttonArrangeObjects_Unchecked);
                    this.buttonArrangeObjects.Checked += new System.Windows.RoutedEventHandler(this.ModeRadioButton_Checked);
                    return;
                case 70:
                    this.ArrangeNestingObjects = ((System.Windows.Controls.Image)(target));
                    return;
                case 71:
                    this.buttonSupportMode = ((System.Windows.Controls.RadioButton)(target));
                    this.buttonSupportMode.Checked += new System.Windows.RoutedEventHandler(this.ModeRadioButton_Checked);
                    return;
                case 72:
                    this.ArrangeNestingSupports = ((System.Windows.Controls.Image)(target));
                    return;
                case 73:
                    this.buttonDefineHolderClampOpenAreaDefinitionOnReconstructions = ((System.Windows.Controls.RadioButton)(target));
                    this.buttonDefineHolderClampOpenAreaDefinitionOnReconstructions.Checked += new System.Windows.RoutedEventHandler(this.ModeRadioButton_Checked);
                    return;
                case 74:
                    this.NestingDefineHolderClampOpenAreaDefinitionOnReconstructions = ((System.Windows.Controls.Image)(target));
                    return;
                case 75:
                    this.buttonMaterialLibrary = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.buttonMaterialLibrary.Click += new System.Windows.RoutedEventHandler(this.OnButtonMaterialLibraryClick);
                    return;
                case 76:
                    this.panelMachineAndPreformPlacement = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 77:
                    this.panelApplyPreformPlacements = ((System.Windows.Controls.StackPanel)(target));
                    return;
                // The preform, premill and external placement buttons from 78 to 80 each have
                // their own Click handler and no other events.
                case 78:
                    this.createPreformBlankDentureNesting = ((System.Windows.Controls.Button)(target));
                    this.createPreformBlankDentureNesting.Click += new System.Windows.RoutedEventHandler(this.createPreformBlankDentureNesting_Click);
                    return;
                case 79:
                    this.createPremillAbutmentNesting = ((System.Windows.Controls.Button)(target));
                    this.createPremillAbutmentNesting.Click += new System.Windows.RoutedEventHandler(this.createPremillAbutmentNesting_Click);
                    return;
                case 80:
                    this.buttonApplyExternalNestingPlacement = ((System.Windows.Controls.Button)(target));
                    this.buttonApplyExternalNestingPlacement.Click += new System.Windows.RoutedEventHandler(this.buttonApplyExternalNestingPlacement_Click);
                    return;
                case 81:
                    this.panelArrangeOptions = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 82:
                    this.checkBoxRestrictToZ = ((System.Windows.Controls.CheckBox)(target));
                    this.checkBoxRestrictToZ.Checked += new System.Windows.RoutedEventHandler(this.checkBoxRestrictToZChanged);
                    this.checkBoxRestrictToZ.Unchecked += new System.Windows.RoutedEventHandler(this.checkBoxRestrictToZChanged);
                    return;
                case 83:
                    this.checkBoxShowAxes = ((System.Windows.Controls.CheckBox)(target));
                    this.checkBoxShowAxes.Checked += new System.Windows.RoutedEventHandler(this.checkBoxShowAxesChanged);
                    this.checkBoxShowAxes.Unchecked += new System.Windows.RoutedEventHandler(this.checkBoxShowAxesChanged);
                    return;
                case 84:
                    this.buttonResetAxesGlobal = ((System.Windows.Controls.Button)(target));
                    this.buttonResetAxesGlobal.Click += new System.Windows.RoutedEventHandler(this.buttonResetAxesGlobal_Click);
                    return;
                case 85:
                    this.checkBoxKeep4AxisFixed = ((System.Windows.Controls.CheckBox)(target));
                    this.checkBoxKeep4AxisFixed.Checked += new System.Windows.RoutedEventHandler(this.checkBoxKeep4AxisFixed_CheckedChanged);
                    this.checkBoxKeep4AxisFixed.Unchecked += new System.Windows.RoutedEventHandler(this.checkBoxKeep4AxisFixed_CheckedChanged);
                    return;
                case 86:
                    this.nesting4AxisRotationWarningIcon = ((System.Windows.Controls.Image)(target));
                    return;
                // The rotate and minimize-height buttons at ids 87 and 88 are plain Click buttons.
                // The warning icon stored just before them gets no handler.
                case 87:
                    this.buttonRotate4Axis = ((System.Windows.Controls.Button)(target));
                    this.buttonRotate4Axis.Click += new System.Windows.RoutedEventHandler(this.buttonRotate4Axis_Click);
                    return;
                case 88:
                    this.buttonMinimizeHeigh = ((System.Windows.Controls.Button)(target));
                    this.buttonMinimizeHeigh.Click += new System.Windows.RoutedEventHandler(this.buttonMinimizeHeigh_Click);
                    return;
                case 89:
                    this.panelSupportOptions = ((System.Windows.Controls.StackPanel)(target));
                    return;
                // The ValueSlider controls use their own ValueSliderChangedEventHandler delegate,
                // not the standard routed event. Each of the three support sliders from 90 to 92
                // has its own handler method.
                case 90:
                    this.valueSliderSupportDiameter = ((DentalGUIHelper.ValueSlider)(target));
                    this.valueSliderSupportDiameter.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.valueSliderSupportDiameter_changed);
                    return;
                case 91:
                    this.valueSliderSupportDiameterToTopOrBottom = ((DentalGUIHelper.ValueSlider)(target));
                    this.valueSliderSupportDiameterToTopOrBottom.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.valueSliderSupportDiameterFromTopOrBottom_changed);
                    return;
                case 92:
                    this.valueSliderSupportDiameterStabilizerToBlank = ((DentalGUIHelper.ValueSlider)(target));
                    this.valueSliderSupportDiameterStabilizerToBlank.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.valueSliderSupportDiameterStabilizerToBlank_ValueChanged);
                    return;
                // The two disconnect check boxes at ids 93 and 94 each bind their own handler to
                // both directions. The slider at id 95 that follows has a separate value handler.
                case 93:
                    this.cbDisconnectAfterMilling = ((System.Windows.Controls.CheckBox)(target));
                    this.cbDisconnectAfterMilling.Checked += new System.Windows.RoutedEventHandler(this.cbDisconnectAfterMilling_CheckedChanged);
                    this.cbDisconnectAfterMilling.Unchecked += new System.Windows.RoutedEventHandler(this.cbDisconnectAfterMilling_CheckedChanged);
                    return;
                case 94:
                    this.cbDisconnectAfterMillingOnReconstruction = ((System.Windows.Controls.CheckBox)(target));
                    this.cbDisconnectAfterMillingOnReconstruction.Checked += new System.Windows.RoutedEventHandler(this.cbDisconnectAfterMillingOnReconstruction_CheckedChanged);
                    this.cbDisconnectAfterMillingOnReconstruction.Unchecked += new System.Windows.RoutedEventHandler(this.cbDisconnectAfterMillingOnReconstruction_CheckedChanged);
                    return;
                case 95:
                    this.valueSliderDisconnectAfterMilling = ((DentalGUIHelper.ValueSlider)(target));
                    this.valueSliderDisconnectAfterMilling.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.valueSliderDisconnectAfterMilling_changed);
                    return;
                case 96:
                    this.panelDefineHolderClampOpenAreaDefinitionOnReconstructions = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 97:
                    this.panelMultiLayer = ((System.Windows.Controls.StackPanel)(target));
                    return;
                // The discrete-layers slider's handler uses the spelling Visibility, while its
                // field is spelled Visiblity; a rename has to follow each spelling where it
                // stands.
                case 98:
                    this.sliderDiscreteLayersVisiblity = ((DentalGUIHelper.ValueSlider)(target));
                    this.sliderDiscreteLayersVisiblity.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.sliderDiscreteLayersVisibility_ValueChanged);
                    return;
                case 99:
                    this.productionBlankVisualizeOnConstruction = ((System.Windows.Controls.CheckBox)(target));
                    this.productionBlankVisualizeOnConstruction.Checked += new System.Windows.RoutedEventHandler(this.productionBlankVisualizeOnConstruction_CheckedChanged);
                    this.productionBlankVisualizeOnConstruction.Unchecked += new System.Windows.RoutedEventHandler(this.productionBlankVisualizeOnConstruction_CheckedChanged);
                    return;
                // A right mouse press on this panel and on the color bar at id 119 both go to
                // AngleColorBar_MouseRightButtonDown, so that handler can be reached from two
                // different senders.
                case 100:
                    this.boxEstimateMillingAngles = ((System.Windows.Controls.StackPanel)(target));
                    this.boxEstimateMillingAngles.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AngleColorBar_MouseRightButtonDown);
                    return;
                case 101:
                    this.visualizationExpanderHeader = ((System.Windows.Controls.TextBlock)(target));
                    return;
                // The under-cut ListBox itself is not stored; only its four items from ids 103 to
                // 106 are. A SelectionChanged handler can identify the chosen option by comparing
                // the selected item against those fields.
                case 102:
                    ((System.Windows.Controls.ListBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.toggleUnderCuts_Changed);
                    return;
                case 103:
                    this.toggleUnderCutsNone = ((System.Windows.Controls.ListBoxItem)(target));
                    return;
                case 104:
                    this.toggleUnderCutsTop = ((System.Windows.Controls.ListBoxItem)(target));
                    return;
                case 105:
                    this.toggleUnderCutsBottom = ((System.Windows.Controls.ListBoxItem)(target));
                    return;
                case 106:
                    this.toggleUnderCutsBoth = ((System.Windows.Controls.ListBoxItem)(target));
                    return;
                case 107:
                    this.panelRunCNCControlEmbeddedInNestingGUI = ((System.Windows.Controls.Grid)(target));
                    return;
                case 108:
                    this.nestingMainArea = ((System.Windows.Controls.DockPanel)(target));
                    return;
                case 109:
                    this.expMaterialLibrary = ((System.Windows.Controls.ContentControl)(target));
                    return;
                case 110:
                    this.nestingQueueContainer = ((System.Windows.Controls.ContentControl)(target));
                    return;
                case 111:
                    this.expReconstructionView = ((System.Windows.Controls.Expander)(target));
                    return;
                case 112:
                    this._NestingReconstructionsView = ((DentalProcessorControls.NestingControls.NestingReconstructionsView)(target));
                    return;
                // This grid has no field, only a SizeChanged subscription, so the angle color
                // handler is told about every resize of that area without holding a reference to
                // it.
                case 113:
                    ((System.Windows.Controls.Grid)(target)).SizeChanged += new System.Windows.SizeChangedEventHandler(this.AngleColorGridRoot_SizeChanged);
                    return;
                case 114:
                    this.openGLView = ((System.Windows.Controls.ContentControl)(target));
                    return;
                case 115:
                    this.AngleColorPopup = ((System.Windows.Controls.Primitives.Popup)(target));
                    return;
                case 116:
                    this.AngleColorPopupGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 117:
                    this.AngleColorGrid = ((MaterialDesignThemes.Wpf.Card)(target));
                    return;
                case 118:
                    this.AngleColorBarLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 119:
                    this.AngleColorBar = ((DentalHelperLib.FalseColorBar)(target));
                    this.AngleColorBar.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AngleColorBar_MouseRightButtonDown);
                    return;
                // Any id with no case of its own, for example 0 or 120, only sets _contentLoaded
                // to true and connects nothing.
                default:
                    this._contentLoaded = true;
                    return;
            }
        }

        /// <summary>
        /// Runs when the material block opacity changes and copies the MaterialBlockOpacity nesting
        /// parameter into the block. Math.Max sets a floor of 0.01: a stored 0 or any negative
        /// value becomes 0.01, while 0.5 stays 0.5. Nesting and its MaterialBlock must both be set,
        /// because neither is checked for null here.
        /// </summary>
        private void OnMaterialBlockOpacityChanged(object sender, EventArgs args)
        {
            Nesting.MaterialBlock.OpacitySignedWithVisibility = Math.Max(0.01, Nesting.GetNestingParameterOrDefault(NestingParam.MaterialBlockOpacity));
        }

        /// <summary>
        /// Passes every reconstruction of the current nesting to EnqueueToNestingQueueFromNesting
        /// with true as the second argument. The whole Reconstructions collection goes in, not a
        /// selection.
        /// </summary>
        private void OnEnqueueReconstructionsRequested(object sender, EventArgs args)
        {
            EnqueueToNestingQueueFromNesting(Nesting.Reconstructions, true);
        }

        /// <summary>
        /// Asks Nesting to update its supports with fixed flags (true, false, false) and null for
        /// the last argument. The sender and event args are ignored, so every caller gets the same
        /// update.
        /// </summary>
        private void OnUpdateSupportsRequested(object sender, EventArgs args)
        {
            Nesting.UpdateSupports(true, false, false, null);
        }

        /// <summary>
        /// Forwards the request to ShowSpaceRuler with no arguments; nothing about the sender is
        /// passed on.
        /// </summary>
        private void OnShowSpaceRulerRequested(object sender, EventArgs args)
        {
            ShowSpaceRuler();
        }

        /// <summary>
        /// This is the only request handler here that checks Nesting for null; when it is null the
        /// request does nothing. EnforceDrawNow comes after ShowHideAllParts so the scene is
        /// redrawn at once with the new visibility and does not wait for the next regular redraw.
        /// </summary>
        private void OnShowHidePartsRequested(object sender, EventArgs args)
        {
            if (Nesting != null)
            {
                Nesting.ShowHideAllParts();
                Nesting.Scene.EnforceDrawNow();
            }
        }

        /// <summary>
        /// Calls CreateSupports on Nesting directly, with no arguments and no null check.
        /// </summary>
        private void OnCreateSupportsRequested(object sender, EventArgs args)
        {
            Nesting.CreateSupports();
        }
    }
}
