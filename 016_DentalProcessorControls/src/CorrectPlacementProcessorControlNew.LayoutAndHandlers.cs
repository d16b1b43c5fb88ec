/*
 * Builds the correct-placement panel entirely in code, as a simple tab, an on-the-fly tab and a
 * chain-mode tab, and wires every control to a handler. Most handlers write to shared state rather
 * than to this control: the static ServiceControlModel.referencedModel with its chain-mode and
 * library-key objects, the static AssignmentDialogProvider, or the bit mask
 * onTheFlyDataControl.activeOnTheFlyFunctionalities. Because referencedModel is static, the
 * three-argument constructor must publish its model before building the controls, while the
 * parameterless one depends on an earlier publication. Chain-mode handlers set the pause and tube
 * flags, and visualizeAdjustmentChain reapplies the MD, BL and OC features for each focused arch
 * before bridging and redrawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Media3D;

using DentalConfig;

using DentalRequest;
using DentalJaw;

using DentalHelperLib;
using System.ComponentModel;

using DentalData;
using DentalGUIHelper;


using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für ProcessorControl.xaml
    /// </summary>
    public partial class CorrectPlacementProcessorControlNew : IProcessorControl, IUserControlRegistrationObserver
    {
        DentalGUIHelper.UserControl_ExtraScrollViews userControl_ExtraScrollViews;

        /// <summary>
        /// Set once the library combo box has been filled, so
        /// ToothLibrraySwitchSimpleTab_Initialize never adds the entries twice.
        /// </summary>
        bool ToothLibrarySwitchSimpleTabIsInitialized = false;

        /// <summary>
        /// Reentrancy guard for the setter of Current_Config_AllowedInterToothReactionOffset.
        /// </summary>
        bool SuspendSimpleTabReactionOffsetUpdates = false;
        /// <summary>
        /// While true, the front and posterior abrasion sliders stop mirroring each other.
        /// </summary>
        bool SuspendSimpleTabToothAbrasionRatioUpdate = false;


        // -----------------------------------------------------------
        #region Layout
        internal TabControl tabControl;
        /// <summary>
        /// This is the first of three tabs, added in the order simple, on-the-fly, chain mode. Its
        /// scroll viewer holds the move, rotate and scale buttons, the freeform and tooth-reaction
        /// groups, the library expander and two info boxes.
        /// </summary>
        internal TabItem tabItemSimple;
        /// <summary>
        /// Each tab has its own undo/redo control. This one belongs to the simple tab;
        /// undoRedoControl_OnTheFly and undoRedoControlChainMode serve the other two.
        /// </summary>
        internal UndoRedoControl undoRedoControl;
        /// <summary>
        /// One of the two targets that registerAllUserControls gives the shared OuterReg_MouseWheel
        /// handler. The other target is tabControl.
        /// </summary>
        internal ScrollViewer simpleTabScrollViewer;
        internal RadioButton buttonMove;
        /// <summary>
        /// Of the move, rotate and scale buttons, only this one has an Unchecked handler as well as
        /// a Checked one.
        /// </summary>
        internal RadioButton buttonRotate;
        internal RadioButton buttonScale;
        /// <summary>
        /// This is a GroupBox even though its name says StackPanel. It holds the two image buttons,
        /// the five direction radio buttons and checkBoxAllSame.
        /// </summary>
        internal GroupBox StackPanelSimpleTabFreeformOptions;
        /// <summary>
        /// Clicking it re-calls the TM processor and then updates the landmarks, in that order.
        /// </summary>
        internal System.Windows.Controls.Button buttonResetToCustomTMProcessor;
        /// <summary>
        /// InitializeComponent creates the icon images without setting any Source. Each image only
        /// becomes the Content of its button.
        /// </summary>
        internal Image ChainModeReset_30x30;
        internal System.Windows.Controls.Button buttonOrthoCreateRestorativeToothModels;
        internal Image OrthoCreateRestorativeToothModels_30x30;
        /// <summary>
        /// Each of the five direction buttons, buttonAny through buttonMDBL, has only a Checked
        /// handler. Moving away from a direction therefore runs no code for the direction that was
        /// left.
        /// </summary>
        internal RadioButton buttonAny;
        internal RadioButton buttonMD;
        internal RadioButton buttonBL;
        internal RadioButton buttonOC;
        internal RadioButton buttonMDBL;
        /// <summary>
        /// It shares a panel with the direction buttons, but as a CheckBox it is not part of their
        /// radio group.
        /// </summary>
        internal CheckBox checkBoxAllSame;
        /// <summary>
        /// Holds six toggles, each with a Checked and an Unchecked handler, and the two reaction
        /// offset sliders. Those sliders are read and written through the Config_ properties
        /// further down.
        /// </summary>
        internal GroupBox StackPanelSimpleTabToothReaction;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonSimpleTabKeepTeethInContactWithNeighbors;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonSimpleTabStickTeethToAntagonist;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonSimpleTabAdvancedReactionWithAntagonistA2;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2;
        /// <summary>
        /// Read and written through Current_Config_AllowedInterToothReactionOffset. Its
        /// ValueChanged handler has an empty body, so the value is taken from the slider only when
        /// it is needed.
        /// </summary>
        internal DentalGUIHelper.ValueSlider SliderAllowedInterToothReactionOffset;
        /// <summary>
        /// Read and written through Current_Config_AllowedAntagonistReactionOffset. Its
        /// ValueChanged handler is empty too.
        /// </summary>
        internal DentalGUIHelper.ValueSlider SliderAllowedAntagonistReactionOffset;
        /// <summary>
        /// Holds the plus and minus buttons, the library combo box, the three-column toggle grid,
        /// the reload button, and the test-options and debug-options expanders.
        /// </summary>
        internal Expander expanderToothLibrraySwitch;
        /// <summary>
        /// buttonPlus shows the down_80x80 image and buttonMinus shows the up_80x80 image.
        /// </summary>
        internal System.Windows.Controls.Button buttonPlus;
        internal Image down_80x80;
        internal System.Windows.Controls.Button buttonMinus;
        internal Image up_80x80;
        /// <summary>
        /// ToothLibrraySwitchSimpleTab_Initialize fills this box once per instance. Wheel input
        /// over it goes to HelperToothLibSwitch_librarySelectionBox_MouseWheel.
        /// </summary>
        internal ComboBox librarySelectionBox;
        /// <summary>
        /// Has three columns: the single toggle in column 0, ToggleSimpleTabLibSwitchMode in column
        /// 1 and the bridge toggle in column 2. Only the middle toggle is kept in a field.
        /// </summary>
        internal Grid GridToggleSimpleTabLibSwitchMode;
        /// <summary>
        /// This middle toggle reacts to Checked and Unchecked. The outer single and bridge toggles
        /// react only to Click.
        /// </summary>
        internal ToggleButton ToggleSimpleTabLibSwitchMode;
        internal System.Windows.Controls.Button buttonReload;
        internal Image ChainModeReloadLibrary_30x30;
        /// <summary>
        /// buttonDebugClearAllLoaddedTeeth_buttonClick expands this expander together with the
        /// debug expander.
        /// </summary>
        internal Expander ToothLibrraySwitchSimpleTabTestOptions;
        /// <summary>
        /// Its handlers write KeepCurrentTeeth on the static AssignmentDialogProvider, so the
        /// setting is shared by every instance of this control.
        /// </summary>
        internal CheckBox checkBoxKeepAllLoadedTeeth;
        internal System.Windows.Controls.Button buttonDebugClearAllLoaddedTeeth;
        internal Image ClearIcon_31x31;
        internal CheckBox checkBoxReloadKeepCurrentRemoveLast;
        /// <summary>
        /// Its handlers toggle ControlFlow.Nesting3DBackground on the shared referenced model.
        /// </summary>
        internal CheckBox checkBoxBridgeReloadOnMouseUp;
        internal Expander ToothLibrraySwitchSimpleTabDebugOptions;
        /// <summary>
        /// When checked it sets BridgeConstructionIsIndependentOfPreps to true; when unchecked it
        /// sets it to false.
        /// </summary>
        internal CheckBox checkBoxBridgeTakePrepsIntoAccount;
        internal CheckBox checkBoxBridgeConsiderFrontTwoIncisorsAsReference;
        internal CheckBox checkBoxReplaceAsLoadCustomToothmodelProcessor;
        /// <summary>
        /// bridgeSwitch_v1 writes false and bridgeSwitch_v2 writes true into both version and
        /// BridgeUseV1ConstructionLib.
        /// </summary>
        internal RadioButton bridgeSwitch_v1;
        internal RadioButton bridgeSwitch_v2;
        internal RadioButton individualSwitch_v1;
        internal RadioButton individualSwitch_v2;
        internal RadioButton individualSwitch_v3;
        internal RadioButton individualSwitch_v4;
        /// <summary>
        /// Both info boxes are added to simpleTabContent after the library expander, so they come
        /// last in the simple tab.
        /// </summary>
        internal DentalGUIHelper.InfoBox helpEditContactPoint;
        internal DentalGUIHelper.InfoBox ChangeToothLibraryTip;
        /// <summary>
        /// The second tab holds the four mode buttons, the symmetry expander, the upper-jaw and
        /// lower-jaw option stacks, the segmented offset sliders and the abrasion sliders, in that
        /// order.
        /// </summary>
        internal TabItem tabItemOnTheFly;
        internal UndoRedoControl undoRedoControl_OnTheFly;
        /// <summary>
        /// Parent of the four on-the-fly mode buttons. Each of those buttons shows only its icon
        /// image as content.
        /// </summary>
        internal StackPanel TabOnTheFly_Options1;
        internal RadioButton buttonOnTheFlyUniformScaling_ToothAxis;
        internal Image OnTheFlyAxisBasedScaling_36x36;
        internal RadioButton buttonOnTheFlyUniformScaling_FreeAxis;
        internal Image OnTheFlyFreeAxisScaling_36x36;
        internal RadioButton buttonOnTheFlyToothFeatureFreeforming;
        internal Image OnTheFlyFeatureFreeformLarge_32x32;
        internal RadioButton buttonOnTheFlyToothPartsDeform;
        internal Image OnTheFlyToothPartsDeform_32x32;
        /// <summary>
        /// Its content is the symmetry expander itself rather than a panel.
        /// </summary>
        internal ScrollViewer SymmetryContentScroller;
        internal Expander stackPanelOnTheFlySymmetryOptions;
        internal UniformGrid gridOnTheFlySymmetry;
        /// <summary>
        /// This option and the keep-exact-shape option are IconAndTextToggleButtons placed in a
        /// UniformGrid.
        /// </summary>
        internal DentalGUIHelper.IconAndTextToggleButton checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry;
        internal DentalGUIHelper.IconAndTextToggleButton checkBoxOnTheFlySymmetryKeepExactShape;
        /// <summary>
        /// A MaterialDesignThemes card holding the three symmetry-plane radio buttons. Each of them
        /// has both a Checked and an Unchecked handler.
        /// </summary>
        internal MaterialDesignThemes.Wpf.Card gridOnTheFlySymmetrySymmetryPlanesOptions;
        internal RadioButton buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly;
        internal RadioButton buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws;
        internal RadioButton buttonOnTheFlySymmetryOneSymmetryPlaneProJaw;
        /// <summary>
        /// This checkbox sits outside the card, directly in symmetryOptionsPanel, so it is not tied
        /// to the plane radio buttons.
        /// </summary>
        internal CheckBox checkBoxOnTheFlySymmetryEnforceFrontSymmetry;
        /// <summary>
        /// The four options in this panel report their state only through
        /// UpdateTransferBasedOnAction.
        /// </summary>
        internal StackPanel onTheFlySymmetryPrototypeOptions;
        internal DentalGUIHelper.IconAndTextToggleButton checkBoxOnTheFlySymmetryKeepExactScale;
        internal DentalGUIHelper.IconAndTextToggleButton checkBoxOnTheFlySymmetryMirrorDuringScalingOnly;
        internal CheckBox checkBoxOnTheFlySymmetryKeepRelativeScale;
        internal CheckBox checkBoxOnTheFlySymmetryKeepExactMirroredIncisal;
        /// <summary>
        /// Holds two parallel stacks, one per jaw. Each stack has an update button and four toggles
        /// for cutting, antagonist deformation, minimum thickness and the virtual imprint.
        /// </summary>
        internal GroupBox groupBoxLowerUpperJawOptions;
        internal StackPanel StackPanelOnTheFlyOptionsForUpperJaw;
        /// <summary>
        /// Has a Click handler only. The four toggles below it set flags that take effect without
        /// this button.
        /// </summary>
        internal System.Windows.Controls.Button buttonOnTheFlyUpdateUJ;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonOnTheFlyCuttingWithAntagonistsUJ;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonOnTheFlyDeformationWithAntagonistUJ;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonOnTheFlyDeformationWithMinThicknessUJ;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ;
        internal StackPanel StackPanelOnTheFlyOptionsForLowerJaw;
        internal System.Windows.Controls.Button buttonOnTheFlyUpdateLJ;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonOnTheFlyCuttingWithAntagonistsLJ;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonOnTheFlyDeformationWithAntagonistLJ;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonOnTheFlyDeformationWithMinThicknessLJ;
        internal DentalGUIHelper.IconAndTextToggleButton toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ;
        internal GroupBox boxSegmentedToothOffset;
        /// <summary>
        /// Both segmented sliders use the same ValueChanged handler, so a change to either one
        /// re-evaluates both sliders.
        /// </summary>
        internal DentalGUIHelper.ValueSlider sliderOnTheFlyOffsetSegmentedToothOffset;
        internal DentalGUIHelper.ValueSlider sliderOnTheFlyOffsetSegmentedToothOffsetMolars;
        /// <summary>
        /// Its Click is wired to btnApplySegmentedToothOffset_Click. Changing a slider alone does
        /// not call it.
        /// </summary>
        internal System.Windows.Controls.Button btnApplySegmentedToothOffset;
        /// <summary>
        /// A two-item ListBox picks which of the two slider panels is visible. Only one panel is
        /// shown at a time.
        /// </summary>
        internal GroupBox groupBoxAbrassion;
        /// <summary>
        /// Selecting this item shows PanelToothAbrasionRatioFront and collapses the posterior
        /// panel, and the posterior item does the reverse.
        /// </summary>
        internal ListBoxItem ListBoxItemToothAbrasionRatioFront;
        internal ListBoxItem ListBoxItemToothAbrasionRatioPosterior;
        internal StackPanel PanelToothAbrasionRatioFront;
        /// <summary>
        /// Mirrors SliderToothAbrasionRatioPosterior in both directions unless
        /// SuspendSimpleTabToothAbrasionRatioUpdate is true.
        /// </summary>
        internal DentalGUIHelper.ValueSlider SliderToothAbrasionRatioFront;
        internal StackPanel PanelToothAbrasionRatioPosterior;
        internal DentalGUIHelper.ValueSlider SliderToothAbrasionRatioPosterior;
        /// <summary>
        /// The third tab. The parameterless constructor collapses it, and each of its three mode
        /// buttons shows two explanation images, an icon and a label.
        /// </summary>
        internal TabItem tabItemChainMode;
        /// <summary>
        /// Of the three interaction buttons, only this one has no Unchecked handler.
        /// </summary>
        internal RadioButton RadioButtonChainInteractionInChainMode;
        internal Image ChainControlExplanationUnlocked__1;
        internal Image ChainControlExplanationLocked__1;
        internal Image ChainModeChainInteraction_80x80;
        /// <summary>
        /// Only this label's text is changed by the symmetry buttons' hover handlers. The single
        /// and tube labels only have their Effect cleared.
        /// </summary>
        internal TextBlock labelChainInteractionInChainMode;
        internal RadioButton RadioButtonSingleInteractionInChainMode;
        internal Image ChainControlExplanationUnlocked__2;
        internal Image ChainControlExplanationLocked__2;
        internal Image ChainModeSingleInteraction_80x80;
        internal TextBlock labelSingleInteractionInChainMode;
        internal RadioButton RadioButtonTubeInteractionInChainMode;
        internal Image ChainControlExplanationUnlocked__3;
        internal Image ChainControlExplanationLocked__3;
        internal Image ChainModeTubeInteraction_80x80;
        internal TextBlock labelTubeInteractionInChainMode;
        /// <summary>
        /// A toggle with a logical left and right side. It raises separate CheckedLeft and
        /// CheckedRight events, one Unchecked event, and a mouse-enter event for each side.
        /// </summary>
        internal DentalGUIHelper.IconAndTextToggleButtonWithLogicalLeftRightSide buttonOverallSymmetryInChainOnly;
        internal DentalGUIHelper.IconAndTextToggleButtonWithLogicalLeftRightSide buttonFrontSymmetryInChainOnly;
        /// <summary>
        /// A four-quadrant toggle. Besides its four per-quadrant Checked events, it also raises a
        /// plain Checked event, and both kinds are wired.
        /// </summary>
        internal DentalGUIHelper.IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide buttonBothOverallAndFrontSymmetryInChain;
        /// <summary>
        /// Its content is a stack of the ChainModeReset_80x80 image and the ChainModeReset_text
        /// block.
        /// </summary>
        internal System.Windows.Controls.Button buttonReset;
        internal Image ChainModeReset_80x80;
        internal TextBlock ChainModeReset_text;
        /// <summary>
        /// Despite the button prefix, this control and the next four are CheckBoxes, each with a
        /// Checked and an Unchecked handler.
        /// </summary>
        internal CheckBox buttonChainTeethScalable;
        internal CheckBox buttonKeepTeethInContact;
        internal CheckBox checkboxShowControls;
        internal CheckBox checkboxForceMesialRotationOnly;
        internal CheckBox checkBoxChainModeWithOnTheFly;
        /// <summary>
        /// Added last, so it sits below all other chain-mode controls rather than at the top, as on
        /// the other two tabs.
        /// </summary>
        internal UndoRedoControl undoRedoControlChainMode;

        /// <summary>
        /// Builds the whole panel in code, and no control is checked here, so no Checked handler
        /// fires during construction. Radio buttons without a GroupName are grouped by parent
        /// panel, which gives six groups: move, rotate and scale; the five freeform directions; the
        /// six library version switches; the four on-the-fly modes; the three symmetry-plane
        /// options; and the three chain interaction buttons.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl = new TabControl();

            // ---- Simple tab
            tabItemSimple = new TabItem();
            tabControl.Items.Add(tabItemSimple);
            StackPanel simpleTabPanel = new StackPanel();
            tabItemSimple.Content = simpleTabPanel;

            undoRedoControl = new UndoRedoControl();
            simpleTabPanel.Children.Add(undoRedoControl);

            simpleTabScrollViewer = new ScrollViewer();
            simpleTabPanel.Children.Add(simpleTabScrollViewer);
            StackPanel simpleTabContent = new StackPanel();
            simpleTabScrollViewer.Content = simpleTabContent;

            buttonMove = new RadioButton();
            buttonMove.Checked += buttonMove_Checked;
            simpleTabContent.Children.Add(buttonMove);

            buttonRotate = new RadioButton();
            buttonRotate.Unchecked += buttonRotate_Unchecked;
            buttonRotate.Checked += buttonRotate_Checked;
            simpleTabContent.Children.Add(buttonRotate);

            buttonScale = new RadioButton();
            buttonScale.Checked += buttonScale_Checked;
            simpleTabContent.Children.Add(buttonScale);

            StackPanelSimpleTabFreeformOptions = new GroupBox();
            simpleTabContent.Children.Add(StackPanelSimpleTabFreeformOptions);
            StackPanel freeformOptionsPanel = new StackPanel();
            StackPanelSimpleTabFreeformOptions.Content = freeformOptionsPanel;

            ChainModeReset_30x30 = new Image();
            buttonResetToCustomTMProcessor = new System.Windows.Controls.Button { Content = ChainModeReset_30x30 };
            buttonResetToCustomTMProcessor.Click += buttonResetToCustomTMProcessor_buttonClick;
            freeformOptionsPanel.Children.Add(buttonResetToCustomTMProcessor);

            OrthoCreateRestorativeToothModels_30x30 = new Image();
            buttonOrthoCreateRestorativeToothModels = new System.Windows.Controls.Button { Content = OrthoCreateRestorativeToothModels_30x30 };
            buttonOrthoCreateRestorativeToothModels.Click += buttonOrthoCreateRestorativeToothModels_Click;
            freeformOptionsPanel.Children.Add(buttonOrthoCreateRestorativeToothModels);

            buttonAny = new RadioButton();
            buttonAny.Checked += buttonAny_Checked;
            freeformOptionsPanel.Children.Add(buttonAny);

            buttonMD = new RadioButton();
            buttonMD.Checked += buttonMD_Checked;
            freeformOptionsPanel.Children.Add(buttonMD);

            buttonBL = new RadioButton();
            buttonBL.Checked += buttonBL_Checked;
            freeformOptionsPanel.Children.Add(buttonBL);

            buttonOC = new RadioButton();
            buttonOC.Checked += buttonOC_Checked;
            freeformOptionsPanel.Children.Add(buttonOC);

            buttonMDBL = new RadioButton();
            buttonMDBL.Checked += buttonMDBL_Checked;
            freeformOptionsPanel.Children.Add(buttonMDBL);

            checkBoxAllSame = new CheckBox();
            checkBoxAllSame.Unchecked += checkBoxAllSame_Unchecked;
            checkBoxAllSame.Checked += checkBoxAllSame_Checked;
            freeformOptionsPanel.Children.Add(checkBoxAllSame);

            StackPanelSimpleTabToothReaction = new GroupBox();
            simpleTabContent.Children.Add(StackPanelSimpleTabToothReaction);
            StackPanel toothReactionPanel = new StackPanel();
            StackPanelSimpleTabToothReaction.Content = toothReactionPanel;

            toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors.Checked += toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors_Checked;
            toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors.Unchecked += toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors_Unchecked;
            toothReactionPanel.Children.Add(toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors);

            toggleButtonSimpleTabKeepTeethInContactWithNeighbors = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonSimpleTabKeepTeethInContactWithNeighbors.Checked += toggleButtonSimpleTabKeepTeethInContactWithNeighbors_Checked;
            toggleButtonSimpleTabKeepTeethInContactWithNeighbors.Unchecked += toggleButtonSimpleTabKeepTeethInContactWithNeighbors_Unchecked;
            toothReactionPanel.Children.Add(toggleButtonSimpleTabKeepTeethInContactWithNeighbors);

            toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist.Checked += toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist_Checked;
            toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist.Unchecked += toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist_Unchecked;
            toothReactionPanel.Children.Add(toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist);

            toggleButtonSimpleTabStickTeethToAntagonist = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonSimpleTabStickTeethToAntagonist.Checked += toggleButtonSimpleTabStickTeethToAntagonist_Checked;
            toggleButtonSimpleTabStickTeethToAntagonist.Unchecked += toggleButtonSimpleTabStickTeethToAntagonist_Unchecked;
            toothReactionPanel.Children.Add(toggleButtonSimpleTabStickTeethToAntagonist);

            toggleButtonSimpleTabAdvancedReactionWithAntagonistA2 = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonSimpleTabAdvancedReactionWithAntagonistA2.Checked += toggleButtonSimpleTabAdvancedReactionWithAntagonistA2_Checked;
            toggleButtonSimpleTabAdvancedReactionWithAntagonistA2.Unchecked += toggleButtonSimpleTabAdvancedReactionWithAntagonistA2_Unchecked;
            toothReactionPanel.Children.Add(toggleButtonSimpleTabAdvancedReactionWithAntagonistA2);

            toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2 = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2.Checked += toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2_Checked;
            toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2.Unchecked += toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2_Unchecked;
            toothReactionPanel.Children.Add(toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2);

            SliderAllowedInterToothReactionOffset = new DentalGUIHelper.ValueSlider();
            SliderAllowedInterToothReactionOffset.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(SliderAllowedInterToothReactionOffset_ValueChanged);
            toothReactionPanel.Children.Add(SliderAllowedInterToothReactionOffset);

            SliderAllowedAntagonistReactionOffset = new DentalGUIHelper.ValueSlider();
            SliderAllowedAntagonistReactionOffset.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(SliderAllowedAntagonistReactionOffset_ValueChanged);
            toothReactionPanel.Children.Add(SliderAllowedAntagonistReactionOffset);

            expanderToothLibrraySwitch = new Expander();
            simpleTabContent.Children.Add(expanderToothLibrraySwitch);
            StackPanel toothLibrarySwitchPanel = new StackPanel();
            expanderToothLibrraySwitch.Content = toothLibrarySwitchPanel;

            down_80x80 = new Image();
            buttonPlus = new System.Windows.Controls.Button { Content = down_80x80 };
            buttonPlus.Click += HelperToothLibSwitch_buttonClick_Plus;
            toothLibrarySwitchPanel.Children.Add(buttonPlus);

            up_80x80 = new Image();
            buttonMinus = new System.Windows.Controls.Button { Content = up_80x80 };
            buttonMinus.Click += HelperToothLibSwitch_buttonClick_Minus;
            toothLibrarySwitchPanel.Children.Add(buttonMinus);

            librarySelectionBox = new ComboBox();
            librarySelectionBox.MouseWheel += HelperToothLibSwitch_librarySelectionBox_MouseWheel;
            toothLibrarySwitchPanel.Children.Add(librarySelectionBox);

            GridToggleSimpleTabLibSwitchMode = new Grid();
            GridToggleSimpleTabLibSwitchMode.ColumnDefinitions.Add(new ColumnDefinition());
            GridToggleSimpleTabLibSwitchMode.ColumnDefinitions.Add(new ColumnDefinition());
            GridToggleSimpleTabLibSwitchMode.ColumnDefinitions.Add(new ColumnDefinition());
            toothLibrarySwitchPanel.Children.Add(GridToggleSimpleTabLibSwitchMode);

            ToggleButton toggleSimpleTabLibSwitchSingle = new ToggleButton();
            toggleSimpleTabLibSwitchSingle.Click += buttonSimpleTabLibSwitchSingle_Click;
            Grid.SetColumn(toggleSimpleTabLibSwitchSingle, 0);
            GridToggleSimpleTabLibSwitchMode.Children.Add(toggleSimpleTabLibSwitchSingle);

            ToggleSimpleTabLibSwitchMode = new ToggleButton();
            ToggleSimpleTabLibSwitchMode.Checked += ToggleButtonSimpleTabLibSwitchMode_Checked;
            ToggleSimpleTabLibSwitchMode.Unchecked += ToggleButtonSimpleTabLibSwitchMode_Unchecked;
            Grid.SetColumn(ToggleSimpleTabLibSwitchMode, 1);
            GridToggleSimpleTabLibSwitchMode.Children.Add(ToggleSimpleTabLibSwitchMode);

            ToggleButton toggleSimpleTabLibSwitchBridge = new ToggleButton();
            toggleSimpleTabLibSwitchBridge.Click += buttonSimpleTabLibSwitchBridge_Click;
            Grid.SetColumn(toggleSimpleTabLibSwitchBridge, 2);
            GridToggleSimpleTabLibSwitchMode.Children.Add(toggleSimpleTabLibSwitchBridge);

            ChainModeReloadLibrary_30x30 = new Image();
            buttonReload = new System.Windows.Controls.Button { Content = ChainModeReloadLibrary_30x30 };
            buttonReload.Click += HelperToothLibSwitch_buttonClick_Reload;
            toothLibrarySwitchPanel.Children.Add(buttonReload);

            ToothLibrraySwitchSimpleTabTestOptions = new Expander();
            toothLibrarySwitchPanel.Children.Add(ToothLibrraySwitchSimpleTabTestOptions);
            StackPanel testOptionsPanel = new StackPanel();
            ToothLibrraySwitchSimpleTabTestOptions.Content = testOptionsPanel;

            checkBoxKeepAllLoadedTeeth = new CheckBox();
            checkBoxKeepAllLoadedTeeth.Checked += checkBoxKeepAllLoadedTeeth_Checked;
            checkBoxKeepAllLoadedTeeth.Unchecked += checkBoxKeepAllLoadedTeeth_Unchecked;
            testOptionsPanel.Children.Add(checkBoxKeepAllLoadedTeeth);

            ClearIcon_31x31 = new Image();
            buttonDebugClearAllLoaddedTeeth = new System.Windows.Controls.Button { Content = ClearIcon_31x31 };
            buttonDebugClearAllLoaddedTeeth.Click += buttonDebugClearAllLoaddedTeeth_buttonClick;
            testOptionsPanel.Children.Add(buttonDebugClearAllLoaddedTeeth);

            checkBoxReloadKeepCurrentRemoveLast = new CheckBox();
            checkBoxReloadKeepCurrentRemoveLast.Checked += checkBoxReloadKeepCurrentRemoveLast_Checked;
            checkBoxReloadKeepCurrentRemoveLast.Unchecked += checkBoxReloadKeepCurrentRemoveLast_Unchecked;
            testOptionsPanel.Children.Add(checkBoxReloadKeepCurrentRemoveLast);

            checkBoxBridgeReloadOnMouseUp = new CheckBox();
            checkBoxBridgeReloadOnMouseUp.Checked += checkBoxBridgeReloadOnMouseUp_Checked;
            checkBoxBridgeReloadOnMouseUp.Unchecked += checkBoxBridgeReloadOnMouseUp_Unchecked;
            testOptionsPanel.Children.Add(checkBoxBridgeReloadOnMouseUp);

            ToothLibrraySwitchSimpleTabDebugOptions = new Expander();
            toothLibrarySwitchPanel.Children.Add(ToothLibrraySwitchSimpleTabDebugOptions);
            StackPanel debugOptionsPanel = new StackPanel();
            ToothLibrraySwitchSimpleTabDebugOptions.Content = debugOptionsPanel;

            checkBoxBridgeTakePrepsIntoAccount = new CheckBox();
            checkBoxBridgeTakePrepsIntoAccount.Checked += checkBoxBridgeTakePrepsIntoAccount_Checked;
            checkBoxBridgeTakePrepsIntoAccount.Unchecked += checkBoxBridgeTakePrepsIntoAccount_Unchecked;
            debugOptionsPanel.Children.Add(checkBoxBridgeTakePrepsIntoAccount);

            checkBoxBridgeConsiderFrontTwoIncisorsAsReference = new CheckBox();
            checkBoxBridgeConsiderFrontTwoIncisorsAsReference.Checked += checkBoxBridgeConsiderFrontTwoIncisorsAsReference_Checked;
            checkBoxBridgeConsiderFrontTwoIncisorsAsReference.Unchecked += checkBoxBridgeConsiderFrontTwoIncisorsAsReference_Unchecked;
            debugOptionsPanel.Children.Add(checkBoxBridgeConsiderFrontTwoIncisorsAsReference);

            checkBoxReplaceAsLoadCustomToothmodelProcessor = new CheckBox();
            checkBoxReplaceAsLoadCustomToothmodelProcessor.Checked += checkBoxReplaceAsLoadCustomToothmodelProcessor_Checked;
            checkBoxReplaceAsLoadCustomToothmodelProcessor.Unchecked += checkBoxReplaceAsLoadCustomToothmodelProcessor_Unchecked;
            debugOptionsPanel.Children.Add(checkBoxReplaceAsLoadCustomToothmodelProcessor);

            bridgeSwitch_v1 = new RadioButton();
            bridgeSwitch_v1.Checked += bridgeSwitch_v1_Checked;
            debugOptionsPanel.Children.Add(bridgeSwitch_v1);

            bridgeSwitch_v2 = new RadioButton();
            bridgeSwitch_v2.Checked += bridgeSwitch_v2_Checked;
            debugOptionsPanel.Children.Add(bridgeSwitch_v2);

            individualSwitch_v1 = new RadioButton();
            individualSwitch_v1.Checked += individualSwitch_v1_Checked;
            debugOptionsPanel.Children.Add(individualSwitch_v1);

            individualSwitch_v2 = new RadioButton();
            individualSwitch_v2.Checked += individualSwitch_v2_Checked;
            debugOptionsPanel.Children.Add(individualSwitch_v2);

            individualSwitch_v3 = new RadioButton();
            individualSwitch_v3.Checked += individualSwitch_v3_Checked;
            debugOptionsPanel.Children.Add(individualSwitch_v3);

            individualSwitch_v4 = new RadioButton();
            individualSwitch_v4.Checked += individualSwitch_v4_Checked;
            debugOptionsPanel.Children.Add(individualSwitch_v4);

            helpEditContactPoint = new DentalGUIHelper.InfoBox();
            simpleTabContent.Children.Add(helpEditContactPoint);

            ChangeToothLibraryTip = new DentalGUIHelper.InfoBox();
            simpleTabContent.Children.Add(ChangeToothLibraryTip);

            // ---- On-the-fly tab
            tabItemOnTheFly = new TabItem();
            tabControl.Items.Add(tabItemOnTheFly);
            StackPanel onTheFlyPanel = new StackPanel();
            tabItemOnTheFly.Content = onTheFlyPanel;

            undoRedoControl_OnTheFly = new UndoRedoControl();
            onTheFlyPanel.Children.Add(undoRedoControl_OnTheFly);

            TabOnTheFly_Options1 = new StackPanel();
            onTheFlyPanel.Children.Add(TabOnTheFly_Options1);

            OnTheFlyAxisBasedScaling_36x36 = new Image();
            buttonOnTheFlyUniformScaling_ToothAxis = new RadioButton { Content = OnTheFlyAxisBasedScaling_36x36 };
            buttonOnTheFlyUniformScaling_ToothAxis.Checked += buttonOnTheFlyUniformScaling_ToothAxis_Checked;
            TabOnTheFly_Options1.Children.Add(buttonOnTheFlyUniformScaling_ToothAxis);

            OnTheFlyFreeAxisScaling_36x36 = new Image();
            buttonOnTheFlyUniformScaling_FreeAxis = new RadioButton { Content = OnTheFlyFreeAxisScaling_36x36 };
            buttonOnTheFlyUniformScaling_FreeAxis.Checked += buttonOnTheFlyUniformScaling_AnyDirectionNormalToViewDir_Checked;
            TabOnTheFly_Options1.Children.Add(buttonOnTheFlyUniformScaling_FreeAxis);

            OnTheFlyFeatureFreeformLarge_32x32 = new Image();
            buttonOnTheFlyToothFeatureFreeforming = new RadioButton { Content = OnTheFlyFeatureFreeformLarge_32x32 };
            buttonOnTheFlyToothFeatureFreeforming.Unchecked += buttonOnTheFlyToothFeatureFreeforming_Unchecked;
            buttonOnTheFlyToothFeatureFreeforming.Checked += buttonOnTheFlyToothFeatureFreeforming_Checked;
            TabOnTheFly_Options1.Children.Add(buttonOnTheFlyToothFeatureFreeforming);

            OnTheFlyToothPartsDeform_32x32 = new Image();
            buttonOnTheFlyToothPartsDeform = new RadioButton { Content = OnTheFlyToothPartsDeform_32x32 };
            buttonOnTheFlyToothPartsDeform.Unchecked += buttonOnTheFlyToothPartsDeform_Unchecked;
            buttonOnTheFlyToothPartsDeform.Checked += buttonOnTheFlyToothPartsDeform_Checked;
            TabOnTheFly_Options1.Children.Add(buttonOnTheFlyToothPartsDeform);

            SymmetryContentScroller = new ScrollViewer();
            onTheFlyPanel.Children.Add(SymmetryContentScroller);

            stackPanelOnTheFlySymmetryOptions = new Expander();
            SymmetryContentScroller.Content = stackPanelOnTheFlySymmetryOptions;
            StackPanel symmetryOptionsPanel = new StackPanel();
            stackPanelOnTheFlySymmetryOptions.Content = symmetryOptionsPanel;

            gridOnTheFlySymmetry = new UniformGrid();
            symmetryOptionsPanel.Children.Add(gridOnTheFlySymmetry);

            checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry = new DentalGUIHelper.IconAndTextToggleButton();
            checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.Checked += checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry_Checked;
            checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.Unchecked += checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry_Unchecked;
            gridOnTheFlySymmetry.Children.Add(checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry);

            checkBoxOnTheFlySymmetryKeepExactShape = new DentalGUIHelper.IconAndTextToggleButton();
            checkBoxOnTheFlySymmetryKeepExactShape.Checked += checkBoxOnTheFlySymmetryKeepExactShape_Checked;
            checkBoxOnTheFlySymmetryKeepExactShape.Unchecked += checkBoxOnTheFlySymmetryKeepExactShape_Unchecked;
            gridOnTheFlySymmetry.Children.Add(checkBoxOnTheFlySymmetryKeepExactShape);

            gridOnTheFlySymmetrySymmetryPlanesOptions = new MaterialDesignThemes.Wpf.Card();
            symmetryOptionsPanel.Children.Add(gridOnTheFlySymmetrySymmetryPlanesOptions);
            StackPanel symmetryPlanesPanel = new StackPanel();
            gridOnTheFlySymmetrySymmetryPlanesOptions.Content = symmetryPlanesPanel;

            buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly = new RadioButton();
            buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly.Checked += buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly_Checked;
            buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly.Unchecked += buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly_Unchecked;
            symmetryPlanesPanel.Children.Add(buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly);

            buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws = new RadioButton();
            buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws.Checked += buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws_Checked;
            buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws.Unchecked += buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws_Unchecked;
            symmetryPlanesPanel.Children.Add(buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws);

            buttonOnTheFlySymmetryOneSymmetryPlaneProJaw = new RadioButton();
            buttonOnTheFlySymmetryOneSymmetryPlaneProJaw.Checked += buttonOnTheFlySymmetryOneSymmetryPlaneProJaw_Checked;
            buttonOnTheFlySymmetryOneSymmetryPlaneProJaw.Unchecked += buttonOnTheFlySymmetryOneSymmetryPlaneProJaw_Unchecked;
            symmetryPlanesPanel.Children.Add(buttonOnTheFlySymmetryOneSymmetryPlaneProJaw);

            checkBoxOnTheFlySymmetryEnforceFrontSymmetry = new CheckBox();
            checkBoxOnTheFlySymmetryEnforceFrontSymmetry.Checked += checkBoxOnTheFlySymmetryEnforceFrontSymmetry_Checked;
            checkBoxOnTheFlySymmetryEnforceFrontSymmetry.Unchecked += checkBoxOnTheFlySymmetryEnforceFrontSymmetry_Unchecked;
            symmetryOptionsPanel.Children.Add(checkBoxOnTheFlySymmetryEnforceFrontSymmetry);

            onTheFlySymmetryPrototypeOptions = new StackPanel();
            symmetryOptionsPanel.Children.Add(onTheFlySymmetryPrototypeOptions);

            checkBoxOnTheFlySymmetryKeepExactScale = new DentalGUIHelper.IconAndTextToggleButton();
            checkBoxOnTheFlySymmetryKeepExactScale.Checked += checkBoxOnTheFlySymmetryKeepExactScale_Checked;
            checkBoxOnTheFlySymmetryKeepExactScale.Unchecked += checkBoxOnTheFlySymmetryKeepExactScale_Unchecked;
            onTheFlySymmetryPrototypeOptions.Children.Add(checkBoxOnTheFlySymmetryKeepExactScale);

            checkBoxOnTheFlySymmetryMirrorDuringScalingOnly = new DentalGUIHelper.IconAndTextToggleButton();
            checkBoxOnTheFlySymmetryMirrorDuringScalingOnly.Checked += checkBoxOnTheFlySymmetryMirrorDuringScalingOnly_Checked;
            checkBoxOnTheFlySymmetryMirrorDuringScalingOnly.Unchecked += checkBoxOnTheFlySymmetryMirrorDuringScalingOnly_Unchecked;
            onTheFlySymmetryPrototypeOptions.Children.Add(checkBoxOnTheFlySymmetryMirrorDuringScalingOnly);

            checkBoxOnTheFlySymmetryKeepRelativeScale = new CheckBox();
            checkBoxOnTheFlySymmetryKeepRelativeScale.Checked += checkBoxOnTheFlySymmetryKeepRelativeScale_Checked;
            checkBoxOnTheFlySymmetryKeepRelativeScale.Unchecked += checkBoxOnTheFlySymmetryKeepRelativeScale_Unchecked;
            onTheFlySymmetryPrototypeOptions.Children.Add(checkBoxOnTheFlySymmetryKeepRelativeScale);

            checkBoxOnTheFlySymmetryKeepExactMirroredIncisal = new CheckBox();
            checkBoxOnTheFlySymmetryKeepExactMirroredIncisal.Checked += checkBoxOnTheFlySymmetryKeepExactMirroredIncisal_Checked;
            checkBoxOnTheFlySymmetryKeepExactMirroredIncisal.Unchecked += checkBoxOnTheFlySymmetryKeepExactMirroredIncisal_Unchecked;
            onTheFlySymmetryPrototypeOptions.Children.Add(checkBoxOnTheFlySymmetryKeepExactMirroredIncisal);

            groupBoxLowerUpperJawOptions = new GroupBox();
            onTheFlyPanel.Children.Add(groupBoxLowerUpperJawOptions);
            StackPanel jawOptionsPanel = new StackPanel();
            groupBoxLowerUpperJawOptions.Content = jawOptionsPanel;

            StackPanelOnTheFlyOptionsForUpperJaw = new StackPanel();
            jawOptionsPanel.Children.Add(StackPanelOnTheFlyOptionsForUpperJaw);

            buttonOnTheFlyUpdateUJ = new System.Windows.Controls.Button();
            buttonOnTheFlyUpdateUJ.Click += buttonOnTheFlyUpdateUJ_Click;
            StackPanelOnTheFlyOptionsForUpperJaw.Children.Add(buttonOnTheFlyUpdateUJ);

            toggleButtonOnTheFlyCuttingWithAntagonistsUJ = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonOnTheFlyCuttingWithAntagonistsUJ.Checked += toggleButtonOnTheFlyCuttingWithAntagonistsUJ_Checked;
            toggleButtonOnTheFlyCuttingWithAntagonistsUJ.Unchecked += toggleButtonOnTheFlyCuttingWithAntagonistsUJ_Unchecked;
            StackPanelOnTheFlyOptionsForUpperJaw.Children.Add(toggleButtonOnTheFlyCuttingWithAntagonistsUJ);

            toggleButtonOnTheFlyDeformationWithAntagonistUJ = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonOnTheFlyDeformationWithAntagonistUJ.Checked += toggleButtonOnTheFlyDeformationWithAntagonistUJ_Checked;
            toggleButtonOnTheFlyDeformationWithAntagonistUJ.Unchecked += toggleButtonOnTheFlyDeformationWithAntagonistUJ_Unchecked;
            StackPanelOnTheFlyOptionsForUpperJaw.Children.Add(toggleButtonOnTheFlyDeformationWithAntagonistUJ);

            toggleButtonOnTheFlyDeformationWithMinThicknessUJ = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonOnTheFlyDeformationWithMinThicknessUJ.Checked += toggleButtonOnTheFlyDeformationWithMinThicknessUJ_Checked;
            toggleButtonOnTheFlyDeformationWithMinThicknessUJ.Unchecked += toggleButtonOnTheFlyDeformationWithMinThicknessUJ_Unchecked;
            StackPanelOnTheFlyOptionsForUpperJaw.Children.Add(toggleButtonOnTheFlyDeformationWithMinThicknessUJ);

            toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.Checked += toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ_Checked;
            toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.Unchecked += toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ_Unchecked;
            StackPanelOnTheFlyOptionsForUpperJaw.Children.Add(toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ);

            StackPanelOnTheFlyOptionsForLowerJaw = new StackPanel();
            jawOptionsPanel.Children.Add(StackPanelOnTheFlyOptionsForLowerJaw);

            buttonOnTheFlyUpdateLJ = new System.Windows.Controls.Button();
            buttonOnTheFlyUpdateLJ.Click += buttonOnTheFlyUpdateLJ_Click;
            StackPanelOnTheFlyOptionsForLowerJaw.Children.Add(buttonOnTheFlyUpdateLJ);

            toggleButtonOnTheFlyCuttingWithAntagonistsLJ = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonOnTheFlyCuttingWithAntagonistsLJ.Checked += toggleButtonOnTheFlyCuttingWithAntagonistsLJ_Checked;
            toggleButtonOnTheFlyCuttingWithAntagonistsLJ.Unchecked += toggleButtonOnTheFlyCuttingWithAntagonistsLJ_Unchecked;
            StackPanelOnTheFlyOptionsForLowerJaw.Children.Add(toggleButtonOnTheFlyCuttingWithAntagonistsLJ);

            toggleButtonOnTheFlyDeformationWithAntagonistLJ = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonOnTheFlyDeformationWithAntagonistLJ.Checked += toggleButtonOnTheFlyDeformationWithAntagonistLJ_Checked;
            toggleButtonOnTheFlyDeformationWithAntagonistLJ.Unchecked += toggleButtonOnTheFlyDeformationWithAntagonistLJ_Unchecked;
            StackPanelOnTheFlyOptionsForLowerJaw.Children.Add(toggleButtonOnTheFlyDeformationWithAntagonistLJ);

            toggleButtonOnTheFlyDeformationWithMinThicknessLJ = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonOnTheFlyDeformationWithMinThicknessLJ.Checked += toggleButtonOnTheFlyDeformationWithMinThicknessLJ_Checked;
            toggleButtonOnTheFlyDeformationWithMinThicknessLJ.Unchecked += toggleButtonOnTheFlyDeformationWithMinThicknessLJ_Unchecked;
            StackPanelOnTheFlyOptionsForLowerJaw.Children.Add(toggleButtonOnTheFlyDeformationWithMinThicknessLJ);

            toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ = new DentalGUIHelper.IconAndTextToggleButton();
            toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.Checked += toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ_Checked;
            toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.Unchecked += toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ_Unchecked;
            StackPanelOnTheFlyOptionsForLowerJaw.Children.Add(toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ);

            boxSegmentedToothOffset = new GroupBox();
            onTheFlyPanel.Children.Add(boxSegmentedToothOffset);
            StackPanel segmentedToothOffsetPanel = new StackPanel();
            boxSegmentedToothOffset.Content = segmentedToothOffsetPanel;

            sliderOnTheFlyOffsetSegmentedToothOffset = new DentalGUIHelper.ValueSlider();
            sliderOnTheFlyOffsetSegmentedToothOffset.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(sliderOnTheFlyOffsetSegmentedToothOffset_ValueChanged);
            segmentedToothOffsetPanel.Children.Add(sliderOnTheFlyOffsetSegmentedToothOffset);

            sliderOnTheFlyOffsetSegmentedToothOffsetMolars = new DentalGUIHelper.ValueSlider();
            sliderOnTheFlyOffsetSegmentedToothOffsetMolars.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(sliderOnTheFlyOffsetSegmentedToothOffset_ValueChanged);
            segmentedToothOffsetPanel.Children.Add(sliderOnTheFlyOffsetSegmentedToothOffsetMolars);

            btnApplySegmentedToothOffset = new System.Windows.Controls.Button();
            btnApplySegmentedToothOffset.Click += btnApplySegmentedToothOffset_Click;
            segmentedToothOffsetPanel.Children.Add(btnApplySegmentedToothOffset);

            groupBoxAbrassion = new GroupBox();
            onTheFlyPanel.Children.Add(groupBoxAbrassion);
            StackPanel abrasionPanel = new StackPanel();
            groupBoxAbrassion.Content = abrasionPanel;

            ListBox abrasionListBox = new ListBox();
            abrasionPanel.Children.Add(abrasionListBox);

            ListBoxItemToothAbrasionRatioFront = new ListBoxItem();
            ListBoxItemToothAbrasionRatioFront.Selected += ListBoxItemToothAbrasionRatioFront_Selected;
            abrasionListBox.Items.Add(ListBoxItemToothAbrasionRatioFront);

            ListBoxItemToothAbrasionRatioPosterior = new ListBoxItem();
            ListBoxItemToothAbrasionRatioPosterior.Selected += ListBoxItemToothAbrasionRatioPosterior_Selected;
            abrasionListBox.Items.Add(ListBoxItemToothAbrasionRatioPosterior);

            PanelToothAbrasionRatioFront = new StackPanel();
            abrasionPanel.Children.Add(PanelToothAbrasionRatioFront);

            SliderToothAbrasionRatioFront = new DentalGUIHelper.ValueSlider();
            SliderToothAbrasionRatioFront.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(SliderToothAbrasionRatioFront_ValueChanged);
            PanelToothAbrasionRatioFront.Children.Add(SliderToothAbrasionRatioFront);

            PanelToothAbrasionRatioPosterior = new StackPanel();
            abrasionPanel.Children.Add(PanelToothAbrasionRatioPosterior);

            SliderToothAbrasionRatioPosterior = new DentalGUIHelper.ValueSlider();
            SliderToothAbrasionRatioPosterior.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(SliderToothAbrasionRatioPosterior_ValueChanged);
            PanelToothAbrasionRatioPosterior.Children.Add(SliderToothAbrasionRatioPosterior);

            // ---- Chain-mode tab
            tabItemChainMode = new TabItem();
            tabControl.Items.Add(tabItemChainMode);
            StackPanel chainModePanel = new StackPanel();
            tabItemChainMode.Content = chainModePanel;

            ChainControlExplanationUnlocked__1 = new Image();
            ChainControlExplanationLocked__1 = new Image();
            ChainModeChainInteraction_80x80 = new Image();
            labelChainInteractionInChainMode = new TextBlock();
            StackPanel chainInteractionContent = new StackPanel();
            chainInteractionContent.Children.Add(ChainControlExplanationUnlocked__1);
            chainInteractionContent.Children.Add(ChainControlExplanationLocked__1);
            chainInteractionContent.Children.Add(ChainModeChainInteraction_80x80);
            chainInteractionContent.Children.Add(labelChainInteractionInChainMode);
            RadioButtonChainInteractionInChainMode = new RadioButton { Content = chainInteractionContent };
            RadioButtonChainInteractionInChainMode.Checked += RadioButtonChainInteractionInChainMode_Checked;
            chainModePanel.Children.Add(RadioButtonChainInteractionInChainMode);

            ChainControlExplanationUnlocked__2 = new Image();
            ChainControlExplanationLocked__2 = new Image();
            ChainModeSingleInteraction_80x80 = new Image();
            labelSingleInteractionInChainMode = new TextBlock();
            StackPanel singleInteractionContent = new StackPanel();
            singleInteractionContent.Children.Add(ChainControlExplanationUnlocked__2);
            singleInteractionContent.Children.Add(ChainControlExplanationLocked__2);
            singleInteractionContent.Children.Add(ChainModeSingleInteraction_80x80);
            singleInteractionContent.Children.Add(labelSingleInteractionInChainMode);
            RadioButtonSingleInteractionInChainMode = new RadioButton { Content = singleInteractionContent };
            RadioButtonSingleInteractionInChainMode.Checked += RadioButtonSingleInteractionInChainMode_Checked;
            RadioButtonSingleInteractionInChainMode.Unchecked += RadioButtonSingleInteractionInChainMode_Unchecked;
            chainModePanel.Children.Add(RadioButtonSingleInteractionInChainMode);

            ChainControlExplanationUnlocked__3 = new Image();
            ChainControlExplanationLocked__3 = new Image();
            ChainModeTubeInteraction_80x80 = new Image();
            labelTubeInteractionInChainMode = new TextBlock();
            StackPanel tubeInteractionContent = new StackPanel();
            tubeInteractionContent.Children.Add(ChainControlExplanationUnlocked__3);
            tubeInteractionContent.Children.Add(ChainControlExplanationLocked__3);
            tubeInteractionContent.Children.Add(ChainModeTubeInteraction_80x80);
            tubeInteractionContent.Children.Add(labelTubeInteractionInChainMode);
            RadioButtonTubeInteractionInChainMode = new RadioButton { Content = tubeInteractionContent };
            RadioButtonTubeInteractionInChainMode.Checked += RadioButtonTubeInteractionInChainMode_Checked;
            RadioButtonTubeInteractionInChainMode.Unchecked += RadioButtonTubeInteractionInChainMode_Unchecked;
            chainModePanel.Children.Add(RadioButtonTubeInteractionInChainMode);

            buttonOverallSymmetryInChainOnly = new DentalGUIHelper.IconAndTextToggleButtonWithLogicalLeftRightSide();
            buttonOverallSymmetryInChainOnly.CheckedLeft += buttonOverallSymmetryInChainOnly_CheckedLeft;
            buttonOverallSymmetryInChainOnly.CheckedRight += buttonOverallSymmetryInChainOnly_CheckedRight;
            buttonOverallSymmetryInChainOnly.Unchecked += buttonOverallSymmetryInChainOnly_Unchecked;
            buttonOverallSymmetryInChainOnly.MouseEnterLeft += buttonOverallSymmetryInChainOnly_MouseEnterLeft;
            buttonOverallSymmetryInChainOnly.MouseEnterRight += buttonOverallSymmetryInChainOnly_MouseEnterRight;
            buttonOverallSymmetryInChainOnly.MouseLeave += buttonOverallSymmetryInChainOnly_MouseLeave;
            chainModePanel.Children.Add(buttonOverallSymmetryInChainOnly);

            buttonFrontSymmetryInChainOnly = new DentalGUIHelper.IconAndTextToggleButtonWithLogicalLeftRightSide();
            buttonFrontSymmetryInChainOnly.CheckedLeft += buttonFrontSymmetryInChainOnly_CheckedLeft;
            buttonFrontSymmetryInChainOnly.CheckedRight += buttonFrontSymmetryInChainOnly_CheckedRight;
            buttonFrontSymmetryInChainOnly.Unchecked += buttonFrontSymmetryInChainOnly_Unchecked;
            buttonFrontSymmetryInChainOnly.MouseEnterLeft += buttonFrontSymmetryInChainOnly_MouseEnterLeft;
            buttonFrontSymmetryInChainOnly.MouseEnterRight += buttonFrontSymmetryInChainOnly_MouseEnterRight;
            buttonFrontSymmetryInChainOnly.MouseLeave += buttonFrontSymmetryInChainOnly_MouseLeave;
            chainModePanel.Children.Add(buttonFrontSymmetryInChainOnly);

            buttonBothOverallAndFrontSymmetryInChain = new DentalGUIHelper.IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide();
            buttonBothOverallAndFrontSymmetryInChain.CheckedTopLeft += buttonBothOverallAndFrontSymmetryInChain_CheckedTopLeft;
            buttonBothOverallAndFrontSymmetryInChain.CheckedBottomLeft += buttonBothOverallAndFrontSymmetryInChain_CheckedBottomLeft;
            buttonBothOverallAndFrontSymmetryInChain.CheckedTopRight += buttonBothOverallAndFrontSymmetryInChain_CheckedTopRight;
            buttonBothOverallAndFrontSymmetryInChain.CheckedBottomRight += buttonBothOverallAndFrontSymmetryInChain_CheckedBottomRight;
            buttonBothOverallAndFrontSymmetryInChain.Unchecked += buttonBothOverallAndFrontSymmetryInChain_Unchecked;
            buttonBothOverallAndFrontSymmetryInChain.Checked += buttonBothOverallAndFrontSymmetryInChain_Checked;
            buttonBothOverallAndFrontSymmetryInChain.MouseEnterTopLeft += buttonBothOverallAndFrontSymmetryInChain_MouseEnterTopLeft;
            buttonBothOverallAndFrontSymmetryInChain.MouseEnterBottomLeft += buttonBothOverallAndFrontSymmetryInChain_MouseEnterBottomLeft;
            buttonBothOverallAndFrontSymmetryInChain.MouseEnterTopRight += buttonBothOverallAndFrontSymmetryInChain_MouseEnterTopRight;
            buttonBothOverallAndFrontSymmetryInChain.MouseEnterBottomRight += buttonBothOverallAndFrontSymmetryInChain_MouseEnterBottomRight;
            buttonBothOverallAndFrontSymmetryInChain.MouseLeave += buttonBothOverallAndFrontSymmetryInChain_MouseLeave;
            chainModePanel.Children.Add(buttonBothOverallAndFrontSymmetryInChain);

            ChainModeReset_80x80 = new Image();
            ChainModeReset_text = new TextBlock();
            StackPanel resetContent = new StackPanel();
            resetContent.Children.Add(ChainModeReset_80x80);
            resetContent.Children.Add(ChainModeReset_text);
            buttonReset = new System.Windows.Controls.Button { Content = resetContent };
            buttonReset.Click += buttonReset_Click;
            chainModePanel.Children.Add(buttonReset);

            buttonChainTeethScalable = new CheckBox();
            buttonChainTeethScalable.Checked += buttonChainTeethScalable_Checked;
            buttonChainTeethScalable.Unchecked += buttonChainTeethScalable_Unchecked;
            chainModePanel.Children.Add(buttonChainTeethScalable);

            buttonKeepTeethInContact = new CheckBox();
            buttonKeepTeethInContact.Checked += buttonKeepTeethInContact_Checked;
            buttonKeepTeethInContact.Unchecked += buttonKeepTeethInContact_Unchecked;
            chainModePanel.Children.Add(buttonKeepTeethInContact);

            checkboxShowControls = new CheckBox();
            checkboxShowControls.Checked += checkboxShowControls_Checked;
            checkboxShowControls.Unchecked += checkboxShowControls_Unchecked;
            chainModePanel.Children.Add(checkboxShowControls);

            checkboxForceMesialRotationOnly = new CheckBox();
            checkboxForceMesialRotationOnly.Checked += checkboxForceMesialRotationOnly_Checked;
            checkboxForceMesialRotationOnly.Unchecked += checkboxForceMesialRotationOnly_Unchecked;
            chainModePanel.Children.Add(checkboxForceMesialRotationOnly);

            checkBoxChainModeWithOnTheFly = new CheckBox();
            checkBoxChainModeWithOnTheFly.Checked += checkBoxChainModeWithOnTheFly_Checked;
            checkBoxChainModeWithOnTheFly.Unchecked += checkBoxChainModeWithOnTheFly_Unchecked;
            chainModePanel.Children.Add(checkBoxChainModeWithOnTheFly);

            undoRedoControlChainMode = new UndoRedoControl();
            chainModePanel.Children.Add(undoRedoControlChainMode);

            Content = tabControl;
        }
        #endregion
        // -----------------------------------------------------------

        // -----------------------------------------------------------
        #region Simple-Tab-FreeformOptions
        public string NaturalToothAppearance = "ASAP-Standard";
        /// <summary>
        /// These appearance texts are plain public fields, not constants, so any code holding the
        /// control can overwrite them.
        /// </summary>
        public string NaturalAppearance = "Natürlich abgestimmt";
        public string ModificateAppearance = "Vorschlag angepasst";
        /// <summary>
        /// The Restore fields start with the same texts as their counterparts above.
        /// </summary>
        public string NaturalToothAppearanceRestore = "ASAP-Standard";
        public string NaturalAppearanceRestore = "Natürlich abgestimmt";
        public string ModificateAppearanceRestore = "Vorschlag angepasst";
        #endregion
        // -----------------------------------------------------------

        // -----------------------------------------------------------
        #region Simple-Tab-Overriding now with on-the-fly! 
        bool UpdateToothScaling = true;

        /// <summary>
        /// Null after the parameterless constructor. The three-argument constructor sets it and
        /// publishes it as the static referencedModel.
        /// </summary>
        public ServiceControl.ServiceControlModel thisReferencedModel = null;

        /// <summary>
        /// Uses whatever ServiceControlModel.referencedModel already holds, and the library switch
        /// dereferences it, so it must be non-null before this runs. thisReferencedModel stays
        /// null.
        /// </summary>
        public CorrectPlacementProcessorControlNew()
        {
            thisReferencedModel = null;

            // Must run first: registerAllUserControls and the later steps use the fields that
            // InitializeComponent creates.
            InitializeComponent();
            registerAllUserControls();

            // ToothLibraryVersionSwitch receives version as it stands before the next line
            // refreshes it from the library key. Swapping the two lines changes what the switch
            // sees.
            ToothLibraryVersionSwitch(DentalState.GetAToothLibraryKeyVersioning(ServiceControl.ServiceControlModel.referencedModel), version);
            // Copies the library key's singles V1 flag into version. The single, bridge and clear
            // handlers later write version back to that flag.
            version = ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.SinglesUseV1ConstructionLib;

            // Runs only after version has been refreshed from the library key.
            ToothLibraryModeSwitch();

            // This constructor calls it unconditionally.
            EventControl.EventControlModel.checkAllowance();
            // The tab is restored from settings after the library switch, which is the reverse of
            // the other constructor's order.
            setCurrentTabFromSettings();
            // The chain-mode tab is collapsed last, after the tab from settings has been selected.
            tabItemChainMode.Visibility = Visibility.Collapsed;
        }

        // Class level hash set for tracking logged messages
        HashSet<string> loggedMessages = new HashSet<string>();

        /// <summary>
        /// The steps run in a different order from the parameterless constructor: the tab is
        /// restored from settings before the library switch. checkAllowance runs only when
        /// Config.ApplicationSettings.DC_STUDIENVERSION is set, and the chain-mode tab keeps its visibility.
        /// </summary>
        public CorrectPlacementProcessorControlNew(IProcessorViewModel iprovM, IModelCPP iModCP, ServiceControl.ServiceControlModel referencedModel)
        {
            thisReferencedModel = null;

            // referencedModel must not be null, because the next line dereferences it.
            thisReferencedModel = referencedModel;
            // The callback is generated from the same model object on which it is then stored.
            thisReferencedModel.callBackAndParameter = BackgroundThreadOperator.CallBackAndParameterClass.CallBackFunctionGenerator(thisReferencedModel);  // call back offset for individual threads

            // The static referencedModel is overwritten here. Every later
            // ServiceControlModel.referencedModel access in this class, including the library
            // calls below, then uses the model of the most recently constructed instance. This
            // must come before those calls.
            ServiceControl.ServiceControlModel.referencedModel = thisReferencedModel; // now simply use ServiceControlModel.referencedModel in case of conflict in liste.

            // The controls are built only after the static model has been published, so
            // InitializeComponent and registerAllUserControls already see this instance's model.
            InitializeComponent();
            registerAllUserControls();
            setCurrentTabFromSettings();

            // As in the other constructor, version is passed as it stands before the next line
            // refreshes it from the library key.
            ToothLibraryVersionSwitch(DentalState.GetAToothLibraryKeyVersioning(ServiceControl.ServiceControlModel.referencedModel), version);
            version = ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.SinglesUseV1ConstructionLib;

            ToothLibraryModeSwitch();
            if (Config.ApplicationSettings.DC_STUDIENVERSION) EventControl.EventControlModel.checkAllowance();
        }

        #region Multi-Threading supporting functions

        /// <summary>
        /// Global method to check whether view model access is needed
        /// </summary>
        private bool NeedsViewModelAccess()
        {
            // Delegates to PlanManipulationSetup.matchCFIdDuringView on the shared model. A false
            // result makes ExecuteViewModelUpdate skip its action.
            return ServiceControl.ServiceControlModel.referencedModel.PlanManipulationSetup.matchCFIdDuringView();
        }

        /// <summary>
        /// Helper method to safely execute the view model 
        /// </summary>
        private void ExecuteViewModelUpdate(Action updateAction)
        {
            // Checked before the view model lookup, so the lookup does not run at all when no
            // access is needed.
            if (!NeedsViewModelAccess())
                return;

            // The view model is read only to test it for null; the action does not receive it.
            var vm = ServiceControl.ServiceControlModel.referencedModel.CurrentFocusedIProcessorViewModel;
            if (vm == null)
                return;

            // Dispatcher.Invoke is synchronous. A background caller waits until the UI thread has
            // run the action, and a call made on the UI thread runs it inline. The action runs
            // only when both guards above pass; otherwise the update is skipped without notice.
            Application.Current.Dispatcher.Invoke(new ThreadStart(updateAction));
        }

        #endregion

        // -----------------------------------------------------------


        /* ======================================================================================= */
        #region IUserControlRegistrationObserver

        public void registerAllUserControls()
        {
            // handledEventsToo is true, so wheel notifications that an inner control such as the
            // ScrollViewer has marked handled still reach OuterReg_MouseWheel. The scroll viewer
            // sits inside the tab control, so one notch over it invokes the handler once for each
            // registration.
            this.simpleTabScrollViewer.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(this.OuterReg_MouseWheel), true);
            this.tabControl.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(this.OuterReg_MouseWheel), true);
        }

        /// <summary>
        /// An explicit interface implementation with an empty body. It can be reached only through
        /// an IUserControlRegistrationObserver reference.
        /// </summary>
        void IUserControlRegistrationObserver.DebugHandle_KeyDown(object sender, KeyEventArgs e)
        {
        }
        #endregion
        // -----------------------------------------------------------





        #region Simple-Tab

        private void OuterReg_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A new MouseWheelHandler is constructed on every wheel notification and held only in
            // a local.
            MouseWheelHandler simpleCPP_MouseWheelHandler = new MouseWheelHandler(this);
        }

        // Globaler Button zur Minimierung der Simple-Tab-Hinweise (Front(MoveTabP1), Rotate & Scale(MoveTabP0))
        public System.Windows.Controls.Button globalButtonMoveTabP0;
        public System.Windows.Controls.Button globalButtonMoveTabP1;
        MouseWheelHandler simpleCPP_MouseWheelHandler;

        /// <summary>
        /// Defaults to 10. The GlobalTasteSpeedSimple setter accepts any int without a range check,
        /// including zero or negative values.
        /// </summary>
        int globalTasteSpeedSimple = 10;

        public int GlobalTasteSpeedSimple
        {
            get { return globalTasteSpeedSimple; }
            set { globalTasteSpeedSimple = value; }
        }
        #endregion multiThreading

        /// <summary>
        /// While true, the reaction offset properties read 0 and drop writes, and
        /// ButtonReloadVersion1_26_4 does nothing.
        /// </summary>
        bool simpleTabNeedsInitialization = true;
        bool fliegendeInitialized = false;
        bool onTheFlyFunctionModesNeedToBeKilled { get; set; } // Used to reset toggle buttons for other function modes
        bool PaintLongDistanceCounterArrows;

        /// <summary>
        /// Has the PropertyChangedEventHandler signature, but its body is empty.
        /// </summary>
        public void Config_QFeature_Sensitivity(object sender, PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Wired to buttonResetToCustomTMProcessor. It passes the button's own sender and arguments
        /// on to the re-call.
        /// </summary>
        private void buttonResetToCustomTMProcessor_buttonClick(object sender, RoutedEventArgs e)
        {
            // The re-call must finish first. The landmark update then reads CurrentIAVMC as the
            // re-call left it.
            this.SimpleTab_ReCallTMProcessor(sender, e); // with the implicit check...

            // Landmarkerungsupdate mit nach update des toothModels! Hängt zusammen weil nicht irgendeine Model, sondern das TMProzessor gecallte gilt (desellen toothModel und Landmarken wichtig)
            this.UpdateAutoLandmarksByAFunctionAccurateAsPossible(ServiceControl.ServiceControlModel.referencedModel.CurrentIAVMC, true);
        }
        #endregion

        /*  ==  Chain-Mode Tab  ==  */
        #region ChainMode
        private void RadioButtonChainInteractionInChainMode_Checked(object sender, RoutedEventArgs e)
        {
            // Chain interaction runs calculations with tube off, single pauses them with tube off,
            // and tube pauses them with tube on. Chain and single remove the on-the-fly handler
            // and zero the functionality mask. Tube installs its own handler instead and keeps the
            // mask. The active icon is at opacity 1, the others at 0.3.
            ServiceControl.ServiceControlModel.referencedModel.ChainMode.pauseCalculations = false;
            ServiceControl.ServiceControlModel.referencedModel.ChainMode.tubeOne = false;
            ServiceControl.ServiceControlModel.referencedModel.RemoveOnTheFlyHandler();
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities = 0;
            labelChainInteractionInChainMode.Effect = null;
            ChainModeChainInteraction_80x80.Opacity = 1;
            labelSingleInteractionInChainMode.Effect = null;
            ChainModeSingleInteraction_80x80.Opacity = 0.3;
            labelTubeInteractionInChainMode.Effect = null;
            ChainModeTubeInteraction_80x80.Opacity = 0.3;

            // PauseAssign runs last, once the mode flags and handler are in place.
            ServiceControl.ServiceControlModel.referencedModel.backupModel.PauseAssign();
        }
        /// <summary>
        /// Differs from the chain handler only in setting pauseCalculations to true and giving the
        /// single icon full opacity.
        /// </summary>
        private void RadioButtonSingleInteractionInChainMode_Checked(object sender, RoutedEventArgs e)
        {
            ServiceControl.ServiceControlModel.referencedModel.ChainMode.pauseCalculations = true;
            ServiceControl.ServiceControlModel.referencedModel.ChainMode.tubeOne = false;
            ServiceControl.ServiceControlModel.referencedModel.RemoveOnTheFlyHandler();
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities = 0;
            labelChainInteractionInChainMode.Effect = null;
            ChainModeChainInteraction_80x80.Opacity = 0.3;
            labelSingleInteractionInChainMode.Effect = null;
            ChainModeSingleInteraction_80x80.Opacity = 1;
            labelTubeInteractionInChainMode.Effect = null;
            ChainModeTubeInteraction_80x80.Opacity = 0.3;

            ServiceControl.ServiceControlModel.referencedModel.backupModel.PauseAssign();
        }
        /// <summary>
        /// Unlike the other two handlers, this one leaves activeOnTheFlyFunctionalities unchanged
        /// and calls updateTubeDragsForeground.
        /// </summary>
        private void RadioButtonTubeInteractionInChainMode_Checked(object sender, RoutedEventArgs e)
        {
            ServiceControl.ServiceControlModel.referencedModel.ChainMode.pauseCalculations = true;
            ServiceControl.ServiceControlModel.referencedModel.ChainMode.tubeOne = true;
            ServiceControl.ServiceControlModel.referencedModel.SetOnTheFlyHandlerTube();
            // Runs right after the tube handler is installed and before the icon opacities change.
            updateTubeDragsForeground();
            labelChainInteractionInChainMode.Effect = null;
            ChainModeChainInteraction_80x80.Opacity = 0.3;
            labelSingleInteractionInChainMode.Effect = null;
            ChainModeSingleInteraction_80x80.Opacity = 0.3;
            labelTubeInteractionInChainMode.Effect = null;
            ChainModeTubeInteraction_80x80.Opacity = 1;

            ServiceControl.ServiceControlModel.referencedModel.backupModel.PauseAssign();
        }

        /// <summary>
        /// Selects the main window's fifth processor tab and makes overall symmetry the only
        /// checked symmetry button. When the upper jaw is in focus it swaps currentlyModifiedTooth
        /// to its partner, then redraws the chain for that tooth.
        /// </summary>
        public void updateOnAdjustmentChain()
        {
            // An exception from the MainWindow cast, from Items[4] when there are fewer than five
            // tabs, or from the button setters is discarded. The chain update below still runs.
            try
            {
                ((MainWindow)System.Windows.Application.Current.MainWindow).tabControlProcessorControlNew.SelectedItem = ((MainWindow)System.Windows.Application.Current.MainWindow).tabControlProcessorControlNew.Items[4];
                buttonOverallSymmetryInChainOnly.IsChecked = true;
                buttonFrontSymmetryInChainOnly.IsChecked = false;
                buttonBothOverallAndFrontSymmetryInChain.IsChecked = false;
            }
            catch
            {

            }

            // The partner swap runs once per UpperJaw entry in the focus set, so an UpperJaw entry
            // listed twice swaps twice. It is skipped entirely while the lower focus is current or
            // no search results exist.
            if (ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentSearchResultsExist == true && DentalState.GetCurrentFocusSet() != DentalRequest.BasicFocus.LowerFocus)
            {
                for (int i = 0; i < ServiceControl.ServiceControlModel.referencedModel.ChainMode.getBasicFocusSet().Count; i++)
                {
                    if (ServiceControl.ServiceControlModel.referencedModel.ChainMode.getBasicFocusSet()[i] == (int)BasicFocus.UpperJaw)
                    {
                        ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentlyModifiedTooth = ServiceControl.ServiceControlModel.referencedModel.ChainMode.getPartnerTooth(ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentlyModifiedTooth);
                    }
                }
            }
            // Runs whether or not the swap happened, using currentlyModifiedTooth as the loop left
            // it.
            visualizeAdjustmentChain(ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentlyModifiedTooth);
        }

        public void stopAdjustmentChain()
        {
            // Resets the search state, clears the results and marks the chain icon active; the
            // tube icon's opacity is left as it is. It then refreshes every focused jaw.
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities = 0;
            ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentSearchActive = false;
            // Reset to 0, which is also the default that visualizeAdjustmentChain takes.
            ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentlyModifiedTooth = 0;
            ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentSearchResultsExist = false;
            ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentSearchResults.Clear();
            labelChainInteractionInChainMode.Effect = null;
            ChainModeChainInteraction_80x80.Opacity = 1;
            labelSingleInteractionInChainMode.Effect = null;
            ChainModeSingleInteraction_80x80.Opacity = 0.3;
            // Refreshes every focus entry, not only the one that held search results.
            for (int i = 0; i < ServiceControl.ServiceControlModel.referencedModel.ChainMode.getBasicFocusSet().Count; i++)
            {
                //call UpdateView to refresh jaw(scaling_displaying)
                ServiceControl.ServiceControlModel.referencedModel.CanvasOn3DView.UpdateView(ServiceControl.ServiceControlModel.referencedModel.ChainMode.getBasicFocusSet()[i]);
            }
        }

        /// <summary>
        /// Does nothing when currentSearchResults is null. Otherwise, for each focused arch, it
        /// finds the tooth matching currentlyModifiedTooth, applies the active MD, BL and OC steps
        /// to it, and then checks collisions, bridges where needed and refreshes each focus entry.
        /// The tooth defaults to 0.
        /// </summary>
        private void visualizeAdjustmentChain(int currentlyModifiedTooth = 0)
        {
            if (ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentSearchResults != null)
            {
                ToothMFC modifiedTooth;
                // This snapshot is taken before the loops. The bridging step below clears the live
                // list, but oldPosition keeps reading from this copy.
                ToothMFC[] currentSearchInformation = ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentSearchResults.ToArray();
                // Fetched once here and indexed by both loops below. The second loop fetches the
                // set again only for its bound and its UpdateView argument.
                List<int> basicFocusSet = ServiceControl.ServiceControlModel.referencedModel.ChainMode.getBasicFocusSet();
                List<ToothMFC> chainTeeth;
                Chain chain;
                // Features are tested by name in ActiveFeatures, so any combination of MD, BL and
                // OC can be active at once.
                if (ServiceControl.ServiceControlModel.referencedModel.ChainMode.ActiveFeatures.Contains("MD"))
                {
                    // basicFocusSet must hold at least one entry whenever "MD" is active, since
                    // index 0 is read unconditionally.
                    chain = ServiceControl.ServiceControlModel.referencedModel.ChainMode.getChainThroughArchCenter(currentlyModifiedTooth, basicFocusSet[0], 0);
                    chainTeeth = chain.getOrderedTeeth();
                }
                for (int countBasicFocusSet = 0; countBasicFocusSet < basicFocusSet.Count; countBasicFocusSet++)
                {
                    //stepLoop = 3, if I call visualizeAdjustmentChain
                    modifiedTooth = ServiceControl.ServiceControlModel.referencedModel.ChainMode.getToothFromArch(basicFocusSet[countBasicFocusSet], currentlyModifiedTooth);
                    // Arches with no matching tooth are skipped before the position lookup, so
                    // they never index the snapshot.
                    if (modifiedTooth == null)
                        continue;
                    int toothPosition = ServiceControl.ServiceControlModel.referencedModel.ChainMode.getToothPosition(modifiedTooth);
                    // The position is used one-based: position 1 reads index 0 of the snapshot. A
                    // position of 0, or one past the snapshot length, throws.
                    Vector3D oldPosition = currentSearchInformation[toothPosition - 1].toothModelPosition.Values;

                    // This takes the tens digit of the tooth id: 23 gives 23 / 10 % 10 = 2, and
                    // 137 gives 13 % 10 = 3. Only digits 2 and 3 pass.
                    if (ServiceControl.ServiceControlModel.referencedModel.ChainMode.ActiveFeatures.Contains("MD") && currentlyModifiedTooth / 10 % 10 >= 2 && currentlyModifiedTooth / 10 % 10 <= 3)
                    {
                        // Difference of the absolute neighbour distances, plus one. With -3 for
                        // the modified tooth and 1 for this tooth, the result is 3 - 1 + 1 = 3.
                        // Equal magnitudes give 1.
                        int incisalDistance = Math.Abs(ServiceControl.ServiceControlModel.referencedModel.ChainMode.getNeighborDistance(currentlyModifiedTooth)) - Math.Abs(ServiceControl.ServiceControlModel.referencedModel.ChainMode.getNeighborDistance(modifiedTooth.Id)) + 1;
                        ServiceControl.ServiceControlModel.referencedModel.ChainMode.applyIncisalDistance(modifiedTooth, incisalDistance);
                    }
                    if (ServiceControl.ServiceControlModel.referencedModel.ChainMode.ActiveFeatures.Contains("BL"))
                    {
                        // Positive when the tooth has moved down in Z since the snapshot. A drop
                        // of 0.347 is stored as 0.35. A drop of 0.2 or less resets Cutting to 0.0
                        // for every tooth except the one being modified, which keeps its prior
                        // value.
                        float myCutting = (float)(oldPosition.Z - modifiedTooth.toothModelPosition.Values.Z);
                        if (myCutting > 0.2)
                        {
                            ServiceControl.ServiceControlModel.referencedModel.ChainMode.setDouble(ServiceControl.ServiceControlModel.referencedModel.ChainMode.Cutting, Math.Round(myCutting, 2));
                        }
                        else if (currentlyModifiedTooth != modifiedTooth.Id)
                        {
                            ServiceControl.ServiceControlModel.referencedModel.ChainMode.setDouble(ServiceControl.ServiceControlModel.referencedModel.ChainMode.Cutting, 0.0);
                        }
                    }
                    if (ServiceControl.ServiceControlModel.referencedModel.ChainMode.ActiveFeatures.Contains("OC"))
                    {
                        // For each tooth the OC step runs last, after the MD and BL steps.
                        ServiceControl.ServiceControlModel.referencedModel.ChainMode.applyOC(modifiedTooth);
                    }
                }
                // For each focus entry the order is collision check, optional bridge rebuild, view
                // refresh, then bridge clear. The refresh must come before clear() so it draws
                // from the bridge data.
                for (int i = 0; i < ServiceControl.ServiceControlModel.referencedModel.ChainMode.getBasicFocusSet().Count; i++)
                {
                    if (basicFocusSet[i] == ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentSearchResult_FocusSet)
                    {
                        // From the second iteration on, currentSearchResults may already have been
                        // emptied by the previous iteration's bridging step, and the collision
                        // check sees that list.
                        ServiceControl.ServiceControlModel.referencedModel.ChainMode.checkForeignCollisions(currentlyModifiedTooth, ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentSearchResults.ToArray());
                    }
                    // A non-null origin is what makes this focus entry take the bridging path.
                    if (ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentlyBridgeVec[i].origin != null)
                    {
                        // The warning appears on the pass where the counter has reached 4, and it
                        // resets the counter to 0. Below 4 the counter only goes up.
                        if (ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentlyBridgeVec[i].counter >= 4)
                        {
                            // MessageBox.Show is modal, so the loop waits here until the message
                            // is dismissed, and the bridge rebuild follows afterwards.
                            System.Windows.MessageBox.Show("Gebisse sind hier sehr asymmetrisch. Bitte Zahn umfassender in ortogonale Richtung versetzen");
                            ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentlyBridgeVec[i].counter = 0;
                        }
                        else
                        {
                            ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentlyBridgeVec[i].counter++;
                        }
                        //only if bridging: set currentSearchResults with changeTeethSize, decreaseTeethAgainstEachOther, setDisplayMatrixAndVisualizeMF
                        //only if bridging: first iteration old and new position are identical
                        ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentSearchResults.Clear();
                        // Fetched after the live results have been cleared, for this focus entry's
                        // arch.
                        List<ToothMFC> teeth = ServiceControl.ServiceControlModel.referencedModel.ChainMode.getTeethForCurrentModification_Bridge(basicFocusSet[i]);

                        // Every size is changed before any tooth is decreased, so each decrease
                        // works against the final sizes of its neighbours. The modified tooth is
                        // then decreased once more on its own.
                        for (int j = 0; j < teeth.Count; j++)
                        {
                            ToothMFC tempTooth = teeth[j];
                            ServiceControl.ServiceControlModel.referencedModel.ChainMode.changeTeethSize(tempTooth);
                        }
                        for (int j = 0; j < teeth.Count; j++)
                        {
                            ToothMFC tempTooth = teeth[j];
                            ServiceControl.ServiceControlModel.referencedModel.ChainMode.decreaseTeethAgainstEachOther(tempTooth);
                        }
                        ServiceControl.ServiceControlModel.referencedModel.ChainMode.decreaseTeethAgainstEachOther(ServiceControl.ServiceControlModel.referencedModel.ChainMode.getToothFromArch(basicFocusSet[i], currentlyModifiedTooth));
                        
                        // Sets the display matrices of the bridged arch just before the UpdateView
                        // below redraws it.
                        ServiceControl.ServiceControlModel.referencedModel.ChainMode.setDisplayMatrixAndVisualizeMF(basicFocusSet[i]);
                    }

                    //call UpdateView to refresh jaw(scaling_displaying)
                    ServiceControl.ServiceControlModel.referencedModel.CanvasOn3DView.UpdateView(ServiceControl.ServiceControlModel.referencedModel.ChainMode.getBasicFocusSet()[i]);
                    // This runs after UpdateView, so the cleared bridge data affects only later
                    // calls.
                    ServiceControl.ServiceControlModel.referencedModel.ChainMode.currentlyBridgeVec[i].clear();   // pay attention because I just deleted all values 
                }
            }
        }

        private void buttonOverallSymmetryInChainOnly_MouseLeave(object sender, MouseEventArgs e)
        {
            // Logging event
            ServiceControl.ServiceControlModel.referencedModel.sideBarControl.EnterLogMessage("switch;", "Leave:ButtonOverallSymmetry;", "0;");
            // Leaving restores the "Chain mode General" label that the enter handlers replaced.
            labelChainInteractionInChainMode.Text = "Chain mode General";
        }

        /// <summary>
        /// Both sides of the overall button show "Chain mode 1/2". Only the logged entry differs
        /// between left and right.
        /// </summary>
        private void buttonOverallSymmetryInChainOnly_MouseEnterLeft(object sender, MouseEventArgs e)
        {
            // Logging event
            ServiceControl.ServiceControlModel.referencedModel.sideBarControl.EnterLogMessage("switch;", "ButtonOverallSymmetryLeft;", "0;");
            labelChainInteractionInChainMode.Text = "Chain mode 1/2";
        }

        private void buttonOverallSymmetryInChainOnly_MouseEnterRight(object sender, MouseEventArgs e)
        {
            // Logging event
            ServiceControl.ServiceControlModel.referencedModel.sideBarControl.EnterLogMessage("switch;", "ButtonOverallSymmetryRight;", "0;");
            labelChainInteractionInChainMode.Text = "Chain mode 1/2";
        }

        /// <summary>
        /// The front-symmetry handlers log the same "ButtonOverallSymmetry" entries as the overall
        /// button, so the log cannot tell the two buttons apart.
        /// </summary>
        private void buttonFrontSymmetryInChainOnly_MouseLeave(object sender, MouseEventArgs e)
        {
            // Logging event
            ServiceControl.ServiceControlModel.referencedModel.sideBarControl.EnterLogMessage("switch;", "Leave:ButtonOverallSymmetry;", "0;");
            labelChainInteractionInChainMode.Text = "Chain mode General";
        }

        private void buttonFrontSymmetryInChainOnly_MouseEnterLeft(object sender, MouseEventArgs e)
        {
            // Logging event
            ServiceControl.ServiceControlModel.referencedModel.sideBarControl.EnterLogMessage("switch;", "ButtonOverallSymmetryLeft;", "0;");
            labelChainInteractionInChainMode.Text = "Chain mode 1/2";
        }

        private void buttonFrontSymmetryInChainOnly_MouseEnterRight(object sender, MouseEventArgs e)
        {
            // Logging event
            ServiceControl.ServiceControlModel.referencedModel.sideBarControl.EnterLogMessage("switch;", "ButtonOverallSymmetryRight;", "0;");
            labelChainInteractionInChainMode.Text = "Chain mode 1/2";
        }

        private void buttonBothOverallAndFrontSymmetryInChain_MouseLeave(object sender, MouseEventArgs e)
        {
            // Logging event
            ServiceControl.ServiceControlModel.referencedModel.sideBarControl.EnterLogMessage("switch;", "Leave:ButtonOverallSymmetry;", "0;");
            labelChainInteractionInChainMode.Text = "Chain mode General";
        }

        /// <summary>
        /// The top quadrants show "Chain mode 2/3" and the bottom quadrants "Chain mode 3/3",
        /// whichever side the pointer is on. Each quadrant logs its own entry.
        /// </summary>
        private void buttonBothOverallAndFrontSymmetryInChain_MouseEnterTopLeft(object sender, MouseEventArgs e)
        {
            // Logging event
            ServiceControl.ServiceControlModel.referencedModel.sideBarControl.EnterLogMessage("switch;", "ButtonOverallSymmetryLeftTop;", "0;");
            labelChainInteractionInChainMode.Text = "Chain mode 2/3";
        }

        private void buttonBothOverallAndFrontSymmetryInChain_MouseEnterBottomLeft(object sender, MouseEventArgs e)
        {
            // Logging event
            ServiceControl.ServiceControlModel.referencedModel.sideBarControl.EnterLogMessage("switch;", "ButtonOverallSymmetryLeftBottom;", "0;");
            labelChainInteractionInChainMode.Text = "Chain mode 3/3";
        }

        private void buttonBothOverallAndFrontSymmetryInChain_MouseEnterTopRight(object sender, MouseEventArgs e)
        {
            // Logging event
            ServiceControl.ServiceControlModel.referencedModel.sideBarControl.EnterLogMessage("switch;", "ButtonOverallSymmetryRightTop;", "0;");
            labelChainInteractionInChainMode.Text = "Chain mode 2/3";
        }

        private void buttonBothOverallAndFrontSymmetryInChain_MouseEnterBottomRight(object sender, MouseEventArgs e)
        {
            // Logging event
            ServiceControl.ServiceControlModel.referencedModel.sideBarControl.EnterLogMessage("switch;", "ButtonOverallSymmetryRightBottom;", "0;");
            labelChainInteractionInChainMode.Text = "Chain mode 3/3";
        }


        #endregion

        // Evtl. need to set some other flat to false...
        private void buttonOnTheFlyUniformScaling_ToothAxis_Checked(object sender, RoutedEventArgs e)
        {
            // Checking either scaling button clears all seven symmetry and duplicate flags. The
            // symmetry toggles are not unchecked here, so what they show can differ from these
            // flags.
            this.modifyUpperJawChainModeDuplicate = false;
            this.modifyLowerJawChainModeDuplicate = false;
            this.ensureFrontToothSymmetry = false;
            this.keepExactSymmetryPlane = false;
            this.keepExactScaleAccordingOpposedTooth = false;
            this.keepRelativeScaleAccordingOpposedTooth = false;
            this.keepExactIncisalDistancesByMirroring = false;

            // The compound OR sets the OnTheFlyScaling_EntireRange bit and leaves every other
            // active functionality as it was.
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities |= IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyScaling_EntireRange; // bitwise OR operator sets the scaling bit

            // The coordinate system panel is enabled only for tooth-axis scaling; free-axis
            // scaling disables it.
            PanelCoordinateSys.IsEnabled = true;
        }

        /// <summary>
        /// The same as the tooth-axis handler, except that PanelCoordinateSys ends up disabled.
        /// </summary>
        private void buttonOnTheFlyUniformScaling_AnyDirectionNormalToViewDir_Checked(object sender, RoutedEventArgs e)
        {
            this.modifyUpperJawChainModeDuplicate = false;
            this.modifyLowerJawChainModeDuplicate = false;
            this.ensureFrontToothSymmetry = false;
            this.keepExactSymmetryPlane = false;
            this.keepExactScaleAccordingOpposedTooth = false;
            this.keepRelativeScaleAccordingOpposedTooth = false;
            this.keepExactIncisalDistancesByMirroring = false;

            // The OR adds the scaling bit and leaves every other active functionality as it was,
            // like the tooth-axis handler.
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities |= IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyScaling_EntireRange;

            PanelCoordinateSys.IsEnabled = false;

        }

        private void buttonOnTheFlyToothFeatureFreeforming_Unchecked(object sender, RoutedEventArgs e)
        {
            // XOR flips the bit rather than clearing it, so this relies on the matching Checked
            // handler having set it. The four buttons in TabOnTheFly_Options1 share a parent and
            // have no GroupName, so WPF groups them. Checking any sibling unchecks this one and
            // runs this handler.
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities ^= IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyFeatureMorphing_EntireRange;
        }

        /// <summary>
        /// ORs in the morphing bit. The scaling buttons have no Unchecked handler, so a scaling bit
        /// set earlier stays on: with only scaling set, choosing freeforming leaves both bits
        /// active.
        /// </summary>
        private void buttonOnTheFlyToothFeatureFreeforming_Checked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities |= IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyFeatureMorphing_EntireRange;
        }

        private void buttonOnTheFlyToothPartsDeform_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same XOR rule as the freeforming button: the bit goes off only if it was on.
            // Checking a sibling raises this Unchecked.
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities ^= IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyPlasticMorphing_toothPenetration;
        }

        private void buttonOnTheFlyToothPartsDeform_Checked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities |= IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyPlasticMorphing_toothPenetration;
        }

        #region SyncroComplex
        /// <summary>
        /// Each handler in this region only passes a lambda that sets one property, true or false,
        /// on whatever object UpdateTransferBasedOnAction supplies.
        /// </summary>
        private void checkBoxOnTheFlySymmetryMirrorDuringScalingOnly_Checked(object sender, RoutedEventArgs e)
        {
            UpdateTransferBasedOnAction(x => x.MirrorDuringScalingOnly = true);
        }

        private void checkBoxOnTheFlySymmetryMirrorDuringScalingOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateTransferBasedOnAction(x => x.MirrorDuringScalingOnly = false);
        }

        private void checkBoxOnTheFlySymmetryKeepRelativeScale_Checked(object sender, RoutedEventArgs e)
        {
            UpdateTransferBasedOnAction(x => x.KeepRelativeScaleAccordingOppositeTooth = true);
        }

        private void checkBoxOnTheFlySymmetryKeepRelativeScale_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateTransferBasedOnAction(x => x.KeepRelativeScaleAccordingOppositeTooth = false);
        }

        private void checkBoxOnTheFlySymmetryKeepExactScale_Checked(object sender, RoutedEventArgs e)
        {
            UpdateTransferBasedOnAction(x => x.KeepExactScaleAccordingOppositeTooth = true);
        }

        private void checkBoxOnTheFlySymmetryKeepExactScale_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateTransferBasedOnAction(x => x.KeepExactScaleAccordingOppositeTooth = false);
        }

        private void checkBoxOnTheFlySymmetryKeepExactMirroredIncisal_Checked(object sender, RoutedEventArgs e)
        {
            UpdateTransferBasedOnAction(x => x.KeepExactIncisalDistancesByMirroring = true);
        }

        private void checkBoxOnTheFlySymmetryKeepExactMirroredIncisal_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateTransferBasedOnAction(x => x.KeepExactIncisalDistancesByMirroring = false);
        }

        private void checkBoxOnTheFlySymmetryEnforceFrontSymmetry_Checked(object sender, RoutedEventArgs e)
        {
            UpdateTransferBasedOnAction(x => x.EnforceFrontSymmetry = true);
        }

        private void checkBoxOnTheFlySymmetryEnforceFrontSymmetry_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateTransferBasedOnAction(x => x.EnforceFrontSymmetry = false);
        }



        private void checkBoxOnTheFlySymmetryKeepExactShape_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateTransferBasedOnAction(x => x.KeepExactFeatureStructure = false);
        }
        #endregion





        // -----------------------------------------------------

        #region OnTheFly Lower Jaw Options
        private void toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ_Checked(object sender, RoutedEventArgs e)
        {
            // useForeignAngatonistSurfaceForCutting is one flag shared with the upper-jaw toggle,
            // so the last checked or unchecked toggle of either jaw decides it.
            this.onTheFlyDataControl.useForeignAngatonistSurfaceForCutting = true;
        }

        private void toggleButtonOnTheFlyDeformationWithMinThicknessLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            // The UJ and LJ toggles share the single OnTheFlyFeatureMorphing_MinThickness bit,
            // so it is cleared only when the other toggle is unchecked too.
            if (toggleButtonOnTheFlyDeformationWithMinThicknessUJ.IsChecked != true)
                this.onTheFlyDataControl.activeOnTheFlyFunctionalities &= ~IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyFeatureMorphing_MinThickness;
        }

        /// <summary>
        /// The lower jaw uses AntagonistLowerJaw and the upper jaw uses AntagonistUpperJaw, so both
        /// bits can be set at the same time.
        /// </summary>
        private void toggleButtonOnTheFlyDeformationWithAntagonistLJ_Checked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities |= IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyFeatureMorphing_AntagonistLowerJaw;
        }

        /// <summary>
        /// Each jaw's cutting toggle has its own flag, unlike the virtual-imprint toggles, which
        /// share one flag.
        /// </summary>
        private void toggleButtonOnTheFlyCuttingWithAntagonistsLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.hardClashReductionLowerTeeth = false;
        }

        private void toggleButtonOnTheFlyCuttingWithAntagonistsLJ_Checked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.hardClashReductionLowerTeeth = true;
        }

        private void toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.useForeignAngatonistSurfaceForCutting = false;
        }

        /// <summary>
        /// OR is idempotent, so checking the second jaw's toggle while the first is checked leaves
        /// the shared MinThickness bit unchanged.
        /// </summary>
        private void toggleButtonOnTheFlyDeformationWithMinThicknessLJ_Checked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities |= IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyFeatureMorphing_MinThickness;
        }

        private void toggleButtonOnTheFlyDeformationWithAntagonistLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            // XOR on the lower-jaw antagonist bit, which holds only after the LJ Checked handler
            // has set it. The upper jaw uses its own AntagonistUpperJaw bit.
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities ^= IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyFeatureMorphing_AntagonistLowerJaw;
        }
        #endregion
        //------------------------ fliegende OnTheFlyOptions

        #region OnTheFly Upper Jaw Options
        private void toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ_Checked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.useForeignAngatonistSurfaceForCutting = true;
        }

        private void toggleButtonOnTheFlyDeformationWithMinThicknessUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            // The same shared-bit rule as the lower jaw. While the LJ toggle is still checked,
            // unchecking UJ leaves MinThickness set.
            if (toggleButtonOnTheFlyDeformationWithMinThicknessLJ.IsChecked != true)
                this.onTheFlyDataControl.activeOnTheFlyFunctionalities &= ~IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyFeatureMorphing_MinThickness;
        }

        private void toggleButtonOnTheFlyDeformationWithAntagonistUJ_Checked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities |= IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyFeatureMorphing_AntagonistUpperJaw;
        }

        private void toggleButtonOnTheFlyCuttingWithAntagonistsUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.hardClashReductionUpperTeeth = false;
        }

        private void toggleButtonOnTheFlyCuttingWithAntagonistsUJ_Checked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.hardClashReductionUpperTeeth = true;
        }

        private void toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.useForeignAngatonistSurfaceForCutting = false;
        }

        private void toggleButtonOnTheFlyDeformationWithMinThicknessUJ_Checked(object sender, RoutedEventArgs e)
        {
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities |= IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyFeatureMorphing_MinThickness;
        }

        private void toggleButtonOnTheFlyDeformationWithAntagonistUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            // XOR flips the upper-jaw bit. It clears the bit only when the UJ Checked handler has
            // set it; if the bit were already clear, this would set it.
            this.onTheFlyDataControl.activeOnTheFlyFunctionalities ^= IHelpOnTheFlyControl.onTheFlyFunctionalities.OnTheFlyFeatureMorphing_AntagonistUpperJaw;
        }
        #endregion

        //------------------------
        #region OnTheFyOptions
        private void sliderOnTheFlyOffsetSegmentedToothOffset_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Both segmented-offset sliders route their ValueChanged here.
            updateOnTheFlySliders();
        }
        /// <summary>
        /// Rounds both segmented sliders, picks a labelled step for each value and shows it through
        /// buttonDebugToothZoomInfoEcho, then stores the molar preview string. The wording for the
        /// main slider depends on DesignWorkflowActive; the molar slider always uses the standard
        /// wording.
        /// </summary>
        public void updateOnTheFlySliders()
        {
            // Guard against null/invalid sliders and any settings object that doesn't expose the members
            if (sliderOnTheFlyOffsetSegmentedToothOffset == null || sliderOnTheFlyOffsetSegmentedToothOffsetMolars == null)
            {
                return;
            }

            object settingsObj;
            try
            {
                // The cast throws when there is no application or the main window is not a
                // MainWindow. Either case ends the update before any slider is touched.
                settingsObj = ((MainWindow)System.Windows.Application.Current.MainWindow).settings;
            }
            catch
            {
                return;
            }

            #region Slider "Segmented ToothOffset" (reflects Toothzoom)

            // provide sanity check of slider value, only 0.01 steps allowed
            this.sliderOnTheFlyOffsetSegmentedToothOffset.RoundValue(1);
            // Each step accepts values within 0.2 of its centre, and the first matching branch
            // wins, with negatives tested before positives. So -0.1 gives "0", -0.3 gives "-1" and
            // 0.5 gives "+2". A value such as 1.7 or -1.7 matches no branch, and nothing is
            // echoed.
            float birdSegmentValue = (float)sliderOnTheFlyOffsetSegmentedToothOffset.GetValue();

            // for Voice Actor
            if (!this.DesignWorkflowActive)
            {
                // Vertex push-in / push-out 
                if (System.Math.Abs(birdSegmentValue - 0) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("0", "Standard-Breite");
                }
                else if (System.Math.Abs(birdSegmentValue + 0.2) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-1", "wenig eingezogen");
                }
                else if (System.Math.Abs(birdSegmentValue + 0.4) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-2", "leicht eingezogen");
                }
                else if (System.Math.Abs(birdSegmentValue + 0.6) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-3", "recht eingezogen");
                }
                else if (System.Math.Abs(birdSegmentValue + 0.8) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-4", "deutlich eingezogen");
                }
                else if (System.Math.Abs(birdSegmentValue + 1) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-5", "sehr eingezogen");
                }
                else if (System.Math.Abs(birdSegmentValue + 1.2) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-6", "maximal eingezogen");
                }
                else if (System.Math.Abs(birdSegmentValue + 1.4) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-7", "maximal eingezogen");
                }
                //---
                else if (System.Math.Abs(birdSegmentValue - 0.2) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+1", "wenig ausladend");
                }
                else if (System.Math.Abs(birdSegmentValue - 0.4) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+2", "leicht ausladend");
                }
                else if (System.Math.Abs(birdSegmentValue - 0.6) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+3", "recht ausladend");
                }
                else if (System.Math.Abs(birdSegmentValue - 0.8) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+4", "deutlich ausladend");
                }
                else if (System.Math.Abs(birdSegmentValue - 1) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+5", "sehr ausladend");
                }
                else if (System.Math.Abs(birdSegmentValue - 1.2) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+6", "maximal ausgeladen");
                }
                else if (System.Math.Abs(birdSegmentValue - 1.4) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+7", "maximal ausgeladen");
                }
            }
            else
            {
                // Vertex push-in / push-out 
                if (System.Math.Abs(birdSegmentValue - 0) <= 0.2)
                {
                    // DesignWorkflowActive changes only the wording. The step centres, the 0.2
                    // window and the test order are the same as in the other branch.
                    buttonDebugToothZoomInfoEcho("0", "ideal");
                }
                else if (System.Math.Abs(birdSegmentValue + 0.2) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-1", "wenig versenkter");
                }
                else if (System.Math.Abs(birdSegmentValue + 0.4) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-2", "knapp versenkter");
                }
                else if (System.Math.Abs(birdSegmentValue + 0.6) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-3", "etw. versenkter");
                }
                else if (System.Math.Abs(birdSegmentValue + 0.8) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-4", "deutlich versenkter");
                }
                else if (System.Math.Abs(birdSegmentValue + 1) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-5", "recht versenkter");
                }
                else if (System.Math.Abs(birdSegmentValue + 1.2) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-6", "maximal versenkter");
                }
                else if (System.Math.Abs(birdSegmentValue + 1.4) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("-7", "maximal versenkter");
                }

                //--- 
                else if (System.Math.Abs(birdSegmentValue - 0.2) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+1", "leicht höherer");
                }
                else if (System.Math.Abs(birdSegmentValue - 0.4) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+2", "etw. höherer");
                }
                else if (System.Math.Abs(birdSegmentValue - 0.6) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+3", "recht höherer");
                }
                else if (System.Math.Abs(birdSegmentValue - 0.8) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+4", "deutlich höherer");
                }
                else if (System.Math.Abs(birdSegmentValue - 1) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+5", "wenig inflationärer");
                }
                else if (System.Math.Abs(birdSegmentValue - 1.2) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+6", "minimalstinflationärer");
                }
                else if (System.Math.Abs(birdSegmentValue - 1.4) <= 0.2)
                {
                    buttonDebugToothZoomInfoEcho("+7", "inflationärster");
                }
            }
            #endregion

            #region Slider "Segmented ToothOffsetMolaren" (reflects Toothzoom Molaren)
            // provide sanity check of slider value, only 0.01 steps allowed
            this.sliderOnTheFlyOffsetSegmentedToothOffsetMolars.RoundValue(1);
            // Uses the same 0.2 windows and test order as the main slider, with labels prefixed by
            // Ø and no DesignWorkflowActive distinction.
            float birdSegmentValueMolaren = (float)sliderOnTheFlyOffsetSegmentedToothOffsetMolars.GetValue();


            // Vertex push-in / push-out 
            if (System.Math.Abs(birdSegmentValueMolaren - 0) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø0", "Standard-Breite");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren + 0.2) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø-1", "wenig eingezogen");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren + 0.4) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø-2", "leicht eingezogen");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren + 0.6) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø-3", "etwas eingezogen");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren + 0.8) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø-4", "deutlich eingezogen");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren + 1) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø-5", "sehr eingezogen");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren + 1.2) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø-6", "maximal eingezogen");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren + 1.4) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø-7", "maximal eingezogen");
            }
            //---
            else if (System.Math.Abs(birdSegmentValueMolaren - 0.2) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø+1", "wenig ausladend");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren - 0.4) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø+2", "leicht ausladend");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren - 0.6) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø+3", "etwas ausladend");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren - 0.8) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø+4", "deutlich ausladend");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren - 1) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø+5", "sehr ausladend");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren - 1.2) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø+6", "maximal ausgeladen");
            }
            else if (System.Math.Abs(birdSegmentValueMolaren - 1.4) <= 0.2)
            {
                buttonDebugToothZoomInfoEcho("Ø+7", "maximal ausgeladen");
            }

            // The preview string goes to a newly constructed DentalCommonSettings, not to the
            // settings object read at the top.
            DentalCommonSettings commonSettings = new DentalCommonSettings();
            commonSettings.PreviewValuesOfToothZoom_Molaren = PreviewRawToothZoomValue(sliderOnTheFlyOffsetSegmentedToothOffsetMolars);
            #endregion
        }

        private string PreviewRawToothZoomValue(ValueSlider sliderOnTheFlyOffsetSegmentedToothOffsetMolars)
        {
            // Scales by -0.12, which inverts the sign, then rounds with Math.Round's default
            // round-half-to-even. A slider value of 10 gives -1.2 and "-1", 12.5 gives -1.5 and
            // "-2", and any value from -4 to 4 gives "0".
            return ((int)Math.Round(sliderOnTheFlyOffsetSegmentedToothOffsetMolars.GetValue() * (-0.12))).ToString();
        }

        private void ListBoxItemToothAbrasionRatioPosterior_Selected(object sender, RoutedEventArgs e)
        {
            PanelToothAbrasionRatioFront.Visibility = Visibility.Collapsed;
            PanelToothAbrasionRatioPosterior.Visibility = Visibility.Visible;

            try
            {
                // The round trip writes the slider's own value back truncated to int, so 3.7
                // becomes 3. Any exception from the slider is discarded.
                Config_ToothAbrasionRatio_Posterior = (int)SliderToothAbrasionRatioPosterior.GetValue();
            }
            catch { }
        }

        private void ListBoxItemToothAbrasionRatioFront_Selected(object sender, RoutedEventArgs e)   {
            PanelToothAbrasionRatioFront.Visibility = Visibility.Visible;
            PanelToothAbrasionRatioPosterior.Visibility = Visibility.Collapsed;

            try
            {
                Config_ToothAbrasionRatio_Front = (int)SliderToothAbrasionRatioFront.GetValue();
            }
            catch { }
        }

        private void SliderToothAbrasionRatioFront_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Guard against null sliders
            if (SliderToothAbrasionRatioFront == null || SliderToothAbrasionRatioPosterior == null)
                return;

            if (SuspendSimpleTabToothAbrasionRatioUpdate)
            {
                return;
            }
            else
            {
                // Copies unconditionally. The loop this starts ends at the posterior handler's
                // equality check.
                SliderToothAbrasionRatioPosterior.SetValue(SliderToothAbrasionRatioFront.GetValue());
            }
        }

        private void SliderToothAbrasionRatioPosterior_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Guard against null sliders
            if (SliderToothAbrasionRatioFront == null || SliderToothAbrasionRatioPosterior == null)
                return;

            if (SuspendSimpleTabToothAbrasionRatioUpdate)
            {
                return;
            }
            else
            {
                // The equality test ends the mirroring loop. When the front is set from the
                // posterior, the front handler sets the posterior to the same value, and this
                // check then stops. While SuspendSimpleTabToothAbrasionRatioUpdate is true, the
                // two sliders move independently.
                if (SliderToothAbrasionRatioFront.GetValue() != SliderToothAbrasionRatioPosterior.GetValue())
                {
                    SliderToothAbrasionRatioFront.SetValue(SliderToothAbrasionRatioPosterior.GetValue());
                }
            }
        }


        #region uhhhhhh
        /// <summary>
        /// Linear match on Id. An empty chain gives false, and a null chain throws.
        /// </summary>
        private bool currentToothIsReference(int toothId, List<ToothMFC> toothChain)
        {
            foreach (ToothMFC iterator in toothChain)
            {
                if (toothId == iterator.Id)
                {
                    return true;
                }
            }
            return false;
        }


        #region Special Tooth Reaction
        #region Tooth Abrasion Ratios (front, posterior)
        /// <summary>
        /// The getter truncates toward zero, so 6.9 reads as 6 and -2.5 as -2. The setter goes
        /// through SetValueComplete on the front slider.
        /// </summary>
        int Config_ToothAbrasionRatio_Front
        {
            get
            {
                return (int)SliderToothAbrasionRatioFront.GetValue();
            }
            set
            {
                SliderToothAbrasionRatioFront.SetValueComplete(value);
            }
        }




        #endregion






        /// <summary>
        /// Reads 0 and ignores writes while simpleTabNeedsInitialization is true or the slider is
        /// null. A value set before initialization is lost.
        /// </summary>
        int Current_Config_AllowedInterToothReactionOffset
        {
            get
            {
                if (!simpleTabNeedsInitialization && SliderAllowedInterToothReactionOffset != null)
                {
                    return (int)SliderAllowedInterToothReactionOffset.GetValue();
                }
                return 0;
            }
            set
            {
                // Reentrancy guard: a write that arrives while SetValueComplete is running, such
                // as one from a handler it triggers, is dropped. The flag is reset only if
                // SetValueComplete returns normally.
                if (!SuspendSimpleTabReactionOffsetUpdates)
                {
                    SuspendSimpleTabReactionOffsetUpdates = true;
                    if (!simpleTabNeedsInitialization && SliderAllowedInterToothReactionOffset != null)
                    {
                        SliderAllowedInterToothReactionOffset.SetValueComplete(value);
                    }
                    SuspendSimpleTabReactionOffsetUpdates = false;
                }
            }
        }

        /// <summary>
        /// Empty. The inter-tooth offset is read from the slider when needed, through the property
        /// below.
        /// </summary>
        private void SliderAllowedInterToothReactionOffset_ValueChanged(object sender, RoutedEventArgs e) // DentalGUIHelper.ValueSliderChangedEventArgs
        {
        }

        /// <summary>
        /// A public wrapper. Callers get the private property's rules: it reads 0 before
        /// initialization and drops writes made during a running write.
        /// </summary>
        public int Config_AllowedInterToothReactionOffset
        {
            get
            {
                return Current_Config_AllowedInterToothReactionOffset;
            }
            set
            {
                Current_Config_AllowedInterToothReactionOffset = value;
            }
        }
        int Current_Config_AllowedAntagonistReactionOffset
        {
            get
            {
                if (!simpleTabNeedsInitialization && SliderAllowedAntagonistReactionOffset != null)
                {
                    return (int)SliderAllowedAntagonistReactionOffset.GetValue();
                }
                return 0;
            }
            set
            {

                // Unlike the inter-tooth offset, this setter has no reentrancy guard.
                if (!simpleTabNeedsInitialization && SliderAllowedAntagonistReactionOffset != null)
                {
                    SliderAllowedAntagonistReactionOffset.SetValueComplete(value);
                }
            }
        }
        private void SliderAllowedAntagonistReactionOffset_ValueChanged(object sender, RoutedEventArgs e) // DentalGUIHelper.ValueSliderChangedEventArgs
        {
        }

        /// <summary>
        /// Forwards to Current_Config_AllowedAntagonistReactionOffset, which has the initialization
        /// check but no reentrancy guard.
        /// </summary>
        public int Config_AllowedAntagonistReactionOffset
        {
            get
            {
                return Current_Config_AllowedAntagonistReactionOffset;
            }
            set
            {
                Current_Config_AllowedAntagonistReactionOffset = value;
            }
        }
        #endregion
        #endregion
        #endregion


        #region ToothLibrary-Switch

        public void ToothLibrraySwitchSimpleTab_Initialize()
        {
            // Fills the box once per instance. Later calls leave it as it is, so folders added
            // afterwards appear only in a new instance.
            if (!ToothLibrarySwitchSimpleTabIsInitialized)
            {
                // Inserting verified library paths into combo box
                librarySelectionBox.Items.Add("BytesDefault");
                // The condition is always true, so the listing runs whenever the folder exists.
                // Without the folder, only "BytesDefault" is offered.
                if (true || librarySelectionBox.Items.Count == 0)
                {
                    // A fixed absolute folder. Both listings below open it again by the same path.
                    if (System.IO.Directory.Exists("C:\\WINDOWS\\system32\\Bytes\\AssignmentLibrary\\"))
                    {
                        var harddriveDirs = new System.IO.DirectoryInfo("C:\\WINDOWS\\system32\\Bytes\\AssignmentLibrary\\").GetDirectories();
                        // Subfolders are listed first, then files; GetDirectories and GetFiles
                        // return no defined order. EndsWith here is case-sensitive, so names
                        // ending in ".DST" are skipped.
                        foreach (System.IO.DirectoryInfo dir in harddriveDirs)
                        {
                            librarySelectionBox.Items.Add(dir.Name);
                        }
                        var harddriveFiles = new System.IO.DirectoryInfo("C:\\WINDOWS\\system32\\Bytes\\AssignmentLibrary\\").GetFiles();
                        foreach (System.IO.FileInfo file in harddriveFiles)
                        {
                            if (file.Name.EndsWith(".dst"))
                            {
                                librarySelectionBox.Items.Add(file.Name);
                            }
                        }
                    }
                }

                // Set after the entries are added, whether or not the folder existed, so a missing
                // folder is not looked for again in this instance.
                ToothLibrarySwitchSimpleTabIsInitialized = true;
            }
        }

        int numberOfSinglePasses = 1;
        int isBridgeConstructionMechanism = 0;

        private void buttonSimpleTabLibSwitchSingle_Click(object sender, RoutedEventArgs e)
        {
            // The mode code is 110 when isBridgeConstructionMechanism is 0 and 1110 when it is 1.
            // The single and bridge buttons set the same code.
            DentalState.setToothLibraryMode(isBridgeConstructionMechanism * 1000 + 110);
            BytesLib DentalToothLibraryKey = ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey;

            // assure the active toothmodel switch to the private instances is activated
            DentalToothLibraryKey.SinglesUseV1ConstructionLib = version;

            // The library key flag is written before ToothLibraryModeSwitch, so the switch reads
            // the current version.
            ToothLibraryModeSwitch();
        }
        /// <summary>
        /// Uses the same mode formula as the single button. The only difference is the file-list
        /// clean-up when leaving mode 109.
        /// </summary>
        private void buttonSimpleTabLibSwitchBridge_Click(object sender, RoutedEventArgs e)
        {
            // Leaving mode 109 empties the file lists of both container entries before the new
            // mode is set.
            if (DentalState.GetToothLibraryMode() == 109)
            {
                container[1, -1].library.filelist.Clear();
                container[-1, 1].library.filelist.Clear();
            }
            DentalState.setToothLibraryMode(110 + isBridgeConstructionMechanism * 1000);
            BytesLib DentalToothLibraryKey = ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey;

            DentalToothLibraryKey.SinglesUseV1ConstructionLib = version;

            ToothLibraryModeSwitch();

        }

        private bool UseLib1_HelperToothLibSwitch()
        {
            return version;
        }

        /// <summary>
        /// The test-option handlers below set flags on the static AssignmentDialogProvider or on
        /// the shared referenced model, so the settings are not per instance.
        /// </summary>
        private void checkBoxKeepAllLoadedTeeth_Checked(object sender, RoutedEventArgs e) {

            ServiceControl.ServiceControlModel.AssignmentDialogProvider.KeepCurrentTeeth = true;
        }

        private void checkBoxKeepAllLoadedTeeth_Unchecked(object sender, RoutedEventArgs e) {

            ServiceControl.ServiceControlModel.AssignmentDialogProvider.KeepCurrentTeeth = false;
        }

        private void checkBoxReloadKeepCurrentRemoveLast_Checked(object sender, RoutedEventArgs e) {

            ServiceControl.ServiceControlModel.AssignmentDialogProvider.BridgeRemoveLastTooth = true;
        }

        private void checkBoxReloadKeepCurrentRemoveLast_Unchecked(object sender, RoutedEventArgs e) {

            ServiceControl.ServiceControlModel.AssignmentDialogProvider.BridgeRemoveLastTooth = false;
        }

        /// <summary>
        /// Writes to the model currently held in the static referencedModel, which is the one
        /// published by the most recently constructed instance.
        /// </summary>
        private void checkBoxBridgeReloadOnMouseUp_Checked(object sender, RoutedEventArgs e) {
            ServiceControl.ServiceControlModel.referencedModel.ControlFlow.Nesting3DBackground = true;
        }

        private void checkBoxBridgeReloadOnMouseUp_Unchecked(object sender, RoutedEventArgs e) {


            ServiceControl.ServiceControlModel.referencedModel.ControlFlow.Nesting3DBackground = false;
        }

        /// <summary>
        /// Checking sets BridgeConstructionIsIndependentOfPreps to true, and unchecking sets it to
        /// false.
        /// </summary>
        private void checkBoxBridgeTakePrepsIntoAccount_Checked(object sender, RoutedEventArgs e) {

            // ensure bridge mode
            ServiceControl.ServiceControlModel.AssignmentDialogProvider.BridgeConstructionIsIndependentOfPreps = true;
        }

        private void checkBoxBridgeTakePrepsIntoAccount_Unchecked(object sender, RoutedEventArgs e) {

            // ensure bridge mode
            ServiceControl.ServiceControlModel.AssignmentDialogProvider.BridgeConstructionIsIndependentOfPreps = false;

        }

        private void checkBoxBridgeConsiderFrontTwoIncisorsAsReference_Checked(object sender, RoutedEventArgs e) {

            ServiceControl.ServiceControlModel.AssignmentDialogProvider.BridgeConstructionComputesUsingOppositeTwoIncB = true;
        }


        private void checkBoxBridgeConsiderFrontTwoIncisorsAsReference_Unchecked(object sender, RoutedEventArgs e) {

            ServiceControl.ServiceControlModel.AssignmentDialogProvider.BridgeConstructionComputesUsingOppositeTwoIncB = false;
        }

        private void checkBoxReplaceAsLoadCustomToothmodelProcessor_Checked(object sender, RoutedEventArgs e) {
        }

        private void checkBoxReplaceAsLoadCustomToothmodelProcessor_Unchecked(object sender, RoutedEventArgs e) {
        }

        private void ButtonReloadVersion1_26_4( object sender, RoutedEventArgs e )
        {
            // Does nothing until simpleTabNeedsInitialization is false. The copy handler receives
            // a null sender and null args.
            if (!simpleTabNeedsInitialization)
            {
                buttonDebug_copyPrototypeValuesOntoToothModels10_Click(null, null);
            }
        }

        private void bridgeSwitch_v1_Checked(object sender, RoutedEventArgs e)
        {
            // The chained assignment gives version and BridgeUseV1ConstructionLib the same value.
            this.version = ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.BridgeUseV1ConstructionLib = false; // Link general version number 20.08.2013
            bridgeSwitch_v2.IsChecked = false;
        }

        /// <summary>
        /// Unlike the individual switches, neither bridge switch re-calls the TM processor.
        /// </summary>
        private void bridgeSwitch_v2_Checked(object sender, RoutedEventArgs e)
        {
            this.version = ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.BridgeUseV1ConstructionLib = true;
            bridgeSwitch_v1.IsChecked = false;
        }

        /// <summary>
        /// All six version radio buttons share debugOptionsPanel and have no GroupName, so WPF
        /// treats them as one group. Checking an individual switch also unchecks the bridge
        /// switches, and the explicit unchecks below repeat that for the individual ones.
        /// </summary>
        private void individualSwitch_v1_Checked(object sender, RoutedEventArgs e)
        {
            // v1 clears SinglesUseV1ConstructionLib, while v2 to v4 each set only their own flag
            // to true. None of them resets the flags of the others.
            this.version = ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.SinglesUseV1ConstructionLib = false;

            // The chained assignment sets all three IsChecked values to false. The individual
            // switches have only Checked handlers, so these unchecks run no handler code.
            individualSwitch_v2.IsChecked = individualSwitch_v3.IsChecked = individualSwitch_v4.IsChecked = false;

            // Passes a null sender and null args, so SimpleTab_ReCallTMProcessor must not depend
            // on them.
            this.SimpleTab_ReCallTMProcessor(null, null);
        }

        private void individualSwitch_v2_Checked(object sender, RoutedEventArgs e)
        {
            // v2, v3 and v4 all set version to true. Only v1 leaves version false.
            this.version = ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.SinglesUseV2ConstructionLib = true;

            individualSwitch_v1.IsChecked = individualSwitch_v3.IsChecked = individualSwitch_v4.IsChecked = false;

            this.SimpleTab_ReCallTMProcessor(null, null);
        }

        private void individualSwitch_v3_Checked(object sender, RoutedEventArgs e)
        {
            this.version = ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.SinglesUseV3ConstructionLib = true;

            individualSwitch_v1.IsChecked = individualSwitch_v2.IsChecked = individualSwitch_v4.IsChecked = false;

            this.SimpleTab_ReCallTMProcessor(null, null);
        }

        private void individualSwitch_v4_Checked(object sender, RoutedEventArgs e)
        {
            this.version = ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.SinglesUseV4ConstructionLib = true;

            individualSwitch_v1.IsChecked = individualSwitch_v2.IsChecked = individualSwitch_v3.IsChecked = false;

            this.SimpleTab_ReCallTMProcessor(null, null);
        }


        #region ToothLibrary-Switch: Bytes Stuff / Memory Stick (suspended)

        private void buttonAnaphaseBytes( object sender, RoutedEventArgs e )
        {
            this.bridgeSwitch_v1.ToolTip = "kleiner nach distal";

            // The same mode code as the other library handlers: 110 when
            // isBridgeConstructionMechanism is 0.
            DentalState.setToothLibraryMode(110 + isBridgeConstructionMechanism * 1000);
            BytesLib DentalToothLibraryKey = ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey;

            // Both the singles flag and the bridge flag receive version through the chained
            // assignment.
            DentalToothLibraryKey.SinglesUseV1ConstructionLib =
            DentalToothLibraryKey.BridgeUseV1ConstructionLib = version;
            ToothLibraryModeSwitch();

            // Re-calls the processor after the mode switch so it works with the new mode.
            this.SimpleTab_ReCallTMProcessor(sender, e);
        }

        private void buttonReloadSaved_Click(object sender, RoutedEventArgs e)
        {
            string erstVorschlagBytesFileName = ServiceControl.ServiceControlModel.referencedModel.PlanManipulationSetup.getCombinedJawPositioningFilename(ProcessTypeTagOptions.ProcessType_ERSTVORSCHLAG_Bytes);

            // A null filename ends the click after a message box. With a filename, the method does
            // nothing further.
            if (erstVorschlagBytesFileName == null)
            {
                System.Windows.MessageBox.Show("ERSTVORSCHLAG_Bytes nicht vorhanden!");
                return;
            }
        }


        /// <summary>
        /// Calls HelperToothLibSwitch on every call. Nothing here records whether it has already
        /// run.
        /// </summary>
        void initializeIfNecessary()
        {
            this.HelperToothLibSwitch();
        }
        #endregion

        private void buttonDebugClearAllLoaddedTeeth_buttonClick(object sender, RoutedEventArgs e) {


            // The steps run in this order: set the mode and version flag, clear the library for
            // that mode, unset the special process type, redefine the P0 and P1 states, reset
            // harshness to 0, then expand both option expanders.
            DentalState.setToothLibraryMode(110 + isBridgeConstructionMechanism * 1000);
            BytesLib DentalToothLibraryKey = ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey;

            // assure the active toothmodel switch to the private instances is activated
            DentalToothLibraryKey.SinglesUseV1ConstructionLib = version; // April 2017

            // clear entire library
            ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.ClearToothlibraryMode(DentalToothLibraryKey.libraryMode, "QUELLE_1");

            ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.ActiveSpecialConstructionContainerProcessTypeTag = ProcessTypeTagOptions.FixProcessType_Unset;
            // Both pre-definitions are called with null arguments, P0 first and then P1.
            ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.GeneralPreDefinitionOfP0State(null, null);
            ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.GeneralPreDefinitionOfP1State(null, null);

            // assure original jaw model palcement 
            changeHarshness(0);

            // guide assignment preset states 
            ToothLibrraySwitchSimpleTabTestOptions.IsExpanded = ToothLibrraySwitchSimpleTabDebugOptions.IsExpanded = true;
        }
        #endregion ToothLibrary-Switch
    }
}
