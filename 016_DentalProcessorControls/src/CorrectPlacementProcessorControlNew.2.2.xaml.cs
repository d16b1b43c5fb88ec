/*
 * Builds in code a three-tab control: a simple tab for move, rotate and scale with tooth-reaction
 * options, an on-the-fly tab for scaling and freeforming with per-jaw antagonist options and
 * abrasion sliders, and a chain-mode tab with interaction modes, symmetry toggles and a reset.
 * InitializeComponent creates each element, subscribes its Checked, Unchecked, Click, ValueChanged
 * or mouse events to handlers of this class, nests it through CreatePanel and finally makes the
 * tab control the Content. Every field is assigned only there, so it must run before any handler
 * or tab-selection helper touches a field.
 */
using DentalHelperLib;
using DentalGUIHelper;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalProcessorControls
{
    public partial class CorrectPlacementProcessorControlNew : IProcessorControl
    {
        /// <summary>
        /// Root of the tree; its items are added as simple, on-the-fly and chain mode, which is
        /// also their tab order.
        /// </summary>
        internal TabControl tabControl;

        /// <summary>
        /// Fields down to undoRedoControl are placed only inside the simple tab.
        /// </summary>
        internal TabItem tabItemSimple;
        internal RadioButton buttonMove;
        internal Image MoveModel;
        internal TextBlock labelMove;
        internal RadioButton buttonRotate;
        internal Image RotateModel_70x70;
        internal TextBlock labelRotate;
        internal RadioButton buttonScale;
        internal Image ScaleModel;
        internal TextBlock labelScale;
        internal StackPanel StackPanelSimpleTabFreeformOptions;
        internal RadioButton buttonAny;
        internal RadioButton buttonMD;
        internal RadioButton buttonBL;
        internal RadioButton buttonOC;
        internal RadioButton buttonMDBL;
        internal CheckBox checkBoxAllSame;
        internal GroupBox StackPanelSimpleTabToothReaction;
        internal IconAndTextToggleButton toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors;
        internal IconAndTextToggleButton toggleButtonSimpleTabKeepTeethInContactWithNeighbors;
        internal IconAndTextToggleButton toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist;
        internal IconAndTextToggleButton toggleButtonSimpleTabStickTeethToAntagonist;
        internal IconAndTextToggleButton toggleButtonSimpleTabAdvancedReactionWithAntagonistA2;
        internal IconAndTextToggleButton toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2;
        internal ValueSlider SliderAllowedInterToothReactionOffset;
        internal ValueSlider SliderAllowedAntagonistReactionOffset;
        internal InfoBox helpEditContactPoint;
        internal InfoBox ChangeToothLibraryTip;
        internal UndoRedoControl undoRedoControl;

        /// <summary>
        /// Fields down to undoRedoControl_OnTheFly are placed only inside the on-the-fly tab.
        /// </summary>
        internal TabItem tabItemOnTheFly;
        internal StackPanel TabOnTheFly_Options1;
        internal RadioButton buttonOnTheFlyUniformScaling_ToothAxis;
        internal Image OnTheFlyAxisBasedScaling_78x78;
        internal RadioButton buttonOnTheFlyUniformScaling_FreeAxis;
        internal Image OnTheFlyFreeAxisScaling_78x78;
        internal RadioButton buttonOnTheFlyToothFeatureFreeforming;
        internal Image OnTheFlyFeatureFreeform_81x81;
        internal StackPanel StackPanelOnTheFlyOptionsForUpperJaw;
        internal IconAndTextToggleButton toggleButtonOnTheFlyCuttingWithAntagonistsUJ;
        internal IconAndTextToggleButton toggleButtonOnTheFlyDeformationWithAntagonistUJ;
        internal IconAndTextToggleButton toggleButtonOnTheFlyDeformationWithMinThicknessUJ;
        internal IconAndTextToggleButton toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ;
        internal StackPanel StackPanelOnTheFlyOptionsForLowerJaw;
        internal IconAndTextToggleButton toggleButtonOnTheFlyCuttingWithAntagonistsLJ;
        internal IconAndTextToggleButton toggleButtonOnTheFlyDeformationWithAntagonistLJ;
        internal IconAndTextToggleButton toggleButtonOnTheFlyDeformationWithMinThicknessLJ;
        internal IconAndTextToggleButton toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ;
        internal StackPanel PanelToothAbrasionRatioFront;
        internal ValueSlider SliderToothAbrasionRatioFront;
        internal StackPanel PanelToothAbrasionRatioPosterior;
        internal ValueSlider SliderToothAbrasionRatioPosterior;
        internal StackPanel StackPanelOntheFlyFreeformingWithAntagonistsPropagateToBoth;
        internal IconAndTextToggleButton toggleButtonOnTheFlyFreeformingWithAntagonistPropagateToBoth;
        internal StackPanel StackPanelOntheFlyFreeformingWithAntagonistsPropagateToOpposite;
        internal IconAndTextToggleButton toggleButtonOnTheFlyFreeformingWithAntagonistPropagateToOpposite;
        internal IconAndTextToggleButton toggleButtonOnTheFlyMouseUpActionTypeAdapt;
        internal UndoRedoControl undoRedoControl_OnTheFly;

        /// <summary>
        /// Fields down to undoRedoControlChainMode are placed only inside the chain-mode tab.
        /// </summary>
        internal TabItem tabItemChainMode;
        internal RadioButton RadioButtonChainInteractionInChainMode;
        internal Image ChainControlExplanationUnlocked__1;
        internal Image ChainControlExplanationLocked__1;
        internal Image ChainModeChainInteraction_80x80;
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
        internal IconAndTextToggleButtonWithLogicalLeftRightSide buttonOverallSymmetryInChainOnly;
        internal IconAndTextToggleButtonWithLogicalLeftRightSide buttonFrontSymmetryInChainOnly;
        internal IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide buttonBothOverallAndFrontSymmetryInChain;
        internal Button buttonReset;
        internal Image ChainModeReset_80x80;
        internal TextBlock ChainModeReset_text;
        internal CheckBox buttonChainTeethScalable;
        internal CheckBox buttonKeepTeethInContact;
        internal CheckBox checkboxShowControls;
        internal CheckBox checkboxForceMesialRotationOnly;
        internal UndoRedoControl undoRedoControlChainMode;

        /// <summary>
        /// Handlers are subscribed as each element is created, before any IsChecked is set, so
        /// later code that sets IsChecked or a slider value also runs the matching handler. None of
        /// the radio buttons has a GroupName, so WPF groups them by their parent panel. This yields
        /// four exclusive groups: move/rotate/scale, the five freeform directions (the All-same
        /// checkbox beside them is independent), the three on-the-fly modes, and the three chain
        /// interactions.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl = new TabControl();

            // simple tab
            MoveModel = new Image();
            labelMove = new TextBlock();
            buttonMove = new RadioButton { Content = CreatePanel(Orientation.Vertical, MoveModel, labelMove) };
            buttonMove.Checked += buttonMove_Checked;

            RotateModel_70x70 = new Image();
            labelRotate = new TextBlock();
            buttonRotate = new RadioButton { Content = CreatePanel(Orientation.Vertical, RotateModel_70x70, labelRotate) };
            buttonRotate.Unchecked += buttonRotate_Unchecked;
            buttonRotate.Checked += buttonRotate_Checked;

            ScaleModel = new Image();
            labelScale = new TextBlock();
            buttonScale = new RadioButton { Content = CreatePanel(Orientation.Vertical, ScaleModel, labelScale) };
            buttonScale.Checked += buttonScale_Checked;

            buttonAny = new RadioButton();
            buttonAny.Checked += buttonAny_Checked;
            buttonMD = new RadioButton();
            buttonMD.Checked += buttonMD_Checked;
            buttonBL = new RadioButton();
            buttonBL.Checked += buttonBL_Checked;
            buttonOC = new RadioButton();
            buttonOC.Checked += buttonOC_Checked;
            buttonMDBL = new RadioButton();
            buttonMDBL.Checked += buttonMDBL_Checked;
            checkBoxAllSame = new CheckBox();
            checkBoxAllSame.Unchecked += checkBoxAllSame_Unchecked;
            checkBoxAllSame.Checked += checkBoxAllSame_Checked;
            StackPanelSimpleTabFreeformOptions = CreatePanel(Orientation.Horizontal,
                buttonAny, buttonMD, buttonBL, buttonOC, buttonMDBL, checkBoxAllSame);

            toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors = CreateToggle(
                toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors_Checked,
                toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors_Unchecked);
            toggleButtonSimpleTabKeepTeethInContactWithNeighbors = CreateToggle(
                toggleButtonSimpleTabKeepTeethInContactWithNeighbors_Checked,
                toggleButtonSimpleTabKeepTeethInContactWithNeighbors_Unchecked);
            toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist = CreateToggle(
                toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist_Checked,
                toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist_Unchecked);
            toggleButtonSimpleTabStickTeethToAntagonist = CreateToggle(
                toggleButtonSimpleTabStickTeethToAntagonist_Checked,
                toggleButtonSimpleTabStickTeethToAntagonist_Unchecked);
            toggleButtonSimpleTabAdvancedReactionWithAntagonistA2 = CreateToggle(
                toggleButtonSimpleTabAdvancedReactionWithAntagonistA2_Checked,
                toggleButtonSimpleTabAdvancedReactionWithAntagonistA2_Unchecked);
            toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2 = CreateToggle(
                toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2_Checked,
                toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2_Unchecked);

            SliderAllowedInterToothReactionOffset = new ValueSlider();
            SliderAllowedInterToothReactionOffset.ValueChanged += SliderAllowedInterToothReactionOffset_ValueChanged;
            SliderAllowedAntagonistReactionOffset = new ValueSlider();
            SliderAllowedAntagonistReactionOffset.ValueChanged += SliderAllowedAntagonistReactionOffset_ValueChanged;

            StackPanelSimpleTabToothReaction = new GroupBox
            {
                Content = CreatePanel(Orientation.Vertical,
                    toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors,
                    toggleButtonSimpleTabKeepTeethInContactWithNeighbors,
                    toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist,
                    toggleButtonSimpleTabStickTeethToAntagonist,
                    toggleButtonSimpleTabAdvancedReactionWithAntagonistA2,
                    toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2,
                    SliderAllowedInterToothReactionOffset,
                    SliderAllowedAntagonistReactionOffset)
            };

            helpEditContactPoint = new InfoBox();
            ChangeToothLibraryTip = new InfoBox();
            undoRedoControl = new UndoRedoControl();

            tabItemSimple = new TabItem
            {
                Content = CreatePanel(Orientation.Vertical,
                    CreatePanel(Orientation.Horizontal, buttonMove, buttonRotate, buttonScale),
                    StackPanelSimpleTabFreeformOptions,
                    StackPanelSimpleTabToothReaction,
                    helpEditContactPoint,
                    ChangeToothLibraryTip,
                    undoRedoControl)
            };

            // on-the-fly tab
            OnTheFlyAxisBasedScaling_78x78 = new Image();
            buttonOnTheFlyUniformScaling_ToothAxis = new RadioButton { Content = OnTheFlyAxisBasedScaling_78x78 };
            buttonOnTheFlyUniformScaling_ToothAxis.Checked += buttonOnTheFlyUniformScaling_ToothAxis_Checked;

            OnTheFlyFreeAxisScaling_78x78 = new Image();
            buttonOnTheFlyUniformScaling_FreeAxis = new RadioButton { Content = OnTheFlyFreeAxisScaling_78x78 };
            buttonOnTheFlyUniformScaling_FreeAxis.Checked += buttonOnTheFlyUniformScaling_AnyDirectionNormalToViewDir_Checked;

            OnTheFlyFeatureFreeform_81x81 = new Image();
            buttonOnTheFlyToothFeatureFreeforming = new RadioButton { Content = OnTheFlyFeatureFreeform_81x81 };
            buttonOnTheFlyToothFeatureFreeforming.Unchecked += buttonOnTheFlyToothFeatureFreeforming_Unchecked;
            buttonOnTheFlyToothFeatureFreeforming.Checked += buttonOnTheFlyToothFeatureFreeforming_Checked;

            TabOnTheFly_Options1 = CreatePanel(Orientation.Horizontal,
                buttonOnTheFlyUniformScaling_ToothAxis,
                buttonOnTheFlyUniformScaling_FreeAxis,
                buttonOnTheFlyToothFeatureFreeforming);

            toggleButtonOnTheFlyCuttingWithAntagonistsUJ = CreateToggle(
                toggleButtonOnTheFlyCuttingWithAntagonistsUJ_Checked,
                toggleButtonOnTheFlyCuttingWithAntagonistsUJ_Unchecked);
            toggleButtonOnTheFlyDeformationWithAntagonistUJ = CreateToggle(
                toggleButtonOnTheFlyDeformationWithAntagonistUJ_Checked,
                toggleButtonOnTheFlyDeformationWithAntagonistUJ_Unchecked);
            toggleButtonOnTheFlyDeformationWithMinThicknessUJ = CreateToggle(
                toggleButtonOnTheFlyDeformationWithMinThicknessUJ_Checked,
                toggleButtonOnTheFlyDeformationWithMinThicknessUJ_Unchecked);
            toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ = CreateToggle(
                toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ_Checked,
                toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ_Unchecked);
            StackPanelOnTheFlyOptionsForUpperJaw = CreatePanel(Orientation.Vertical,
                toggleButtonOnTheFlyCuttingWithAntagonistsUJ,
                toggleButtonOnTheFlyDeformationWithAntagonistUJ,
                toggleButtonOnTheFlyDeformationWithMinThicknessUJ,
                toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ);

            toggleButtonOnTheFlyCuttingWithAntagonistsLJ = CreateToggle(
                toggleButtonOnTheFlyCuttingWithAntagonistsLJ_Checked,
                toggleButtonOnTheFlyCuttingWithAntagonistsLJ_Unchecked);
            toggleButtonOnTheFlyDeformationWithAntagonistLJ = CreateToggle(
                toggleButtonOnTheFlyDeformationWithAntagonistLJ_Checked,
                toggleButtonOnTheFlyDeformationWithAntagonistLJ_Unchecked);
            toggleButtonOnTheFlyDeformationWithMinThicknessLJ = CreateToggle(
                toggleButtonOnTheFlyDeformationWithMinThicknessLJ_Checked,
                toggleButtonOnTheFlyDeformationWithMinThicknessLJ_Unchecked);
            toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ = CreateToggle(
                toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ_Checked,
                toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ_Unchecked);
            StackPanelOnTheFlyOptionsForLowerJaw = CreatePanel(Orientation.Vertical,
                toggleButtonOnTheFlyCuttingWithAntagonistsLJ,
                toggleButtonOnTheFlyDeformationWithAntagonistLJ,
                toggleButtonOnTheFlyDeformationWithMinThicknessLJ,
                toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ);

            SliderToothAbrasionRatioFront = new ValueSlider();
            SliderToothAbrasionRatioFront.ValueChanged += SliderToothAbrasionRatioFront_ValueChanged;
            PanelToothAbrasionRatioFront = CreatePanel(Orientation.Vertical, SliderToothAbrasionRatioFront);

            SliderToothAbrasionRatioPosterior = new ValueSlider();
            SliderToothAbrasionRatioPosterior.ValueChanged += SliderToothAbrasionRatioPosterior_ValueChanged;
            PanelToothAbrasionRatioPosterior = CreatePanel(Orientation.Vertical, SliderToothAbrasionRatioPosterior);

            toggleButtonOnTheFlyFreeformingWithAntagonistPropagateToBoth = CreateToggle(
                toggleButtonOnTheFlyFreeformingWithAntagonistPropagateToBoth_Checked,
                toggleButtonOnTheFlyFreeformingWithAntagonistPropagateToBoth_Unchecked);
            StackPanelOntheFlyFreeformingWithAntagonistsPropagateToBoth = CreatePanel(Orientation.Vertical,
                toggleButtonOnTheFlyFreeformingWithAntagonistPropagateToBoth);

            toggleButtonOnTheFlyFreeformingWithAntagonistPropagateToOpposite = CreateToggle(
                toggleButtonOnTheFlyFreeformingWithAntagonistPropagateToOpposite_Checked,
                toggleButtonOnTheFlyFreeformingWithAntagonistPropagateToOpposite_Unchecked);
            StackPanelOntheFlyFreeformingWithAntagonistsPropagateToOpposite = CreatePanel(Orientation.Vertical,
                toggleButtonOnTheFlyFreeformingWithAntagonistPropagateToOpposite);

            toggleButtonOnTheFlyMouseUpActionTypeAdapt = CreateToggle(
                toggleButtonOnTheFlyMouseUpActionTypeAdapt_Checked,
                toggleButtonOnTheFlyMouseUpActionTypeAdapt_Unchecked);

            undoRedoControl_OnTheFly = new UndoRedoControl();

            tabItemOnTheFly = new TabItem
            {
                Content = CreatePanel(Orientation.Vertical,
                    TabOnTheFly_Options1,
                    StackPanelOnTheFlyOptionsForUpperJaw,
                    StackPanelOnTheFlyOptionsForLowerJaw,
                    PanelToothAbrasionRatioFront,
                    PanelToothAbrasionRatioPosterior,
                    StackPanelOntheFlyFreeformingWithAntagonistsPropagateToBoth,
                    StackPanelOntheFlyFreeformingWithAntagonistsPropagateToOpposite,
                    toggleButtonOnTheFlyMouseUpActionTypeAdapt,
                    undoRedoControl_OnTheFly)
            };

            // chain mode tab
            ChainControlExplanationUnlocked__1 = new Image();
            ChainControlExplanationLocked__1 = new Image();
            ChainModeChainInteraction_80x80 = new Image();
            labelChainInteractionInChainMode = new TextBlock();
            RadioButtonChainInteractionInChainMode = new RadioButton
            {
                Content = CreatePanel(Orientation.Vertical,
                    ChainControlExplanationUnlocked__1, ChainControlExplanationLocked__1,
                    ChainModeChainInteraction_80x80, labelChainInteractionInChainMode)
            };
            RadioButtonChainInteractionInChainMode.Checked += RadioButtonChainInteractionInChainMode_Checked;

            ChainControlExplanationUnlocked__2 = new Image();
            ChainControlExplanationLocked__2 = new Image();
            ChainModeSingleInteraction_80x80 = new Image();
            labelSingleInteractionInChainMode = new TextBlock();
            RadioButtonSingleInteractionInChainMode = new RadioButton
            {
                Content = CreatePanel(Orientation.Vertical,
                    ChainControlExplanationUnlocked__2, ChainControlExplanationLocked__2,
                    ChainModeSingleInteraction_80x80, labelSingleInteractionInChainMode)
            };
            RadioButtonSingleInteractionInChainMode.Checked += RadioButtonSingleInteractionInChainMode_Checked;
            RadioButtonSingleInteractionInChainMode.Unchecked += RadioButtonSingleInteractionInChainMode_Unchecked;

            ChainControlExplanationUnlocked__3 = new Image();
            ChainControlExplanationLocked__3 = new Image();
            ChainModeTubeInteraction_80x80 = new Image();
            labelTubeInteractionInChainMode = new TextBlock();
            RadioButtonTubeInteractionInChainMode = new RadioButton
            {
                Content = CreatePanel(Orientation.Vertical,
                    ChainControlExplanationUnlocked__3, ChainControlExplanationLocked__3,
                    ChainModeTubeInteraction_80x80, labelTubeInteractionInChainMode)
            };
            RadioButtonTubeInteractionInChainMode.Checked += RadioButtonTubeInteractionInChainMode_Checked;
            RadioButtonTubeInteractionInChainMode.Unchecked += RadioButtonTubeInteractionInChainMode_Unchecked;

            buttonOverallSymmetryInChainOnly = new IconAndTextToggleButtonWithLogicalLeftRightSide();
            buttonOverallSymmetryInChainOnly.CheckedLeft += buttonOverallSymmetryInChainOnly_CheckedLeft;
            buttonOverallSymmetryInChainOnly.CheckedRight += buttonOverallSymmetryInChainOnly_CheckedRight;
            ((ToggleButton)buttonOverallSymmetryInChainOnly).Unchecked += buttonOverallSymmetryInChainOnly_Unchecked;
            buttonOverallSymmetryInChainOnly.MouseEnterLeft += buttonOverallSymmetryInChainOnly_MouseEnterLeft;
            buttonOverallSymmetryInChainOnly.MouseEnterRight += buttonOverallSymmetryInChainOnly_MouseEnterRight;
            ((UIElement)buttonOverallSymmetryInChainOnly).MouseLeave += buttonOverallSymmetryInChainOnly_MouseLeave;

            buttonFrontSymmetryInChainOnly = new IconAndTextToggleButtonWithLogicalLeftRightSide();
            buttonFrontSymmetryInChainOnly.CheckedLeft += buttonFrontSymmetryInChainOnly_CheckedLeft;
            buttonFrontSymmetryInChainOnly.CheckedRight += buttonFrontSymmetryInChainOnly_CheckedRight;
            ((ToggleButton)buttonFrontSymmetryInChainOnly).Unchecked += buttonFrontSymmetryInChainOnly_Unchecked;
            buttonFrontSymmetryInChainOnly.MouseEnterLeft += buttonFrontSymmetryInChainOnly_MouseEnterLeft;
            buttonFrontSymmetryInChainOnly.MouseEnterRight += buttonFrontSymmetryInChainOnly_MouseEnterRight;
            ((UIElement)buttonFrontSymmetryInChainOnly).MouseLeave += buttonFrontSymmetryInChainOnly_MouseLeave;

            buttonBothOverallAndFrontSymmetryInChain = new IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide();
            buttonBothOverallAndFrontSymmetryInChain.CheckedTopLeft += buttonBothOverallAndFrontSymmetryInChain_CheckedTopLeft;
            buttonBothOverallAndFrontSymmetryInChain.CheckedBottomLeft += buttonBothOverallAndFrontSymmetryInChain_CheckedBottomLeft;
            buttonBothOverallAndFrontSymmetryInChain.CheckedTopRight += buttonBothOverallAndFrontSymmetryInChain_CheckedTopRight;
            buttonBothOverallAndFrontSymmetryInChain.CheckedBottomRight += buttonBothOverallAndFrontSymmetryInChain_CheckedBottomRight;
            ((ToggleButton)buttonBothOverallAndFrontSymmetryInChain).Unchecked += buttonBothOverallAndFrontSymmetryInChain_Unchecked;
            ((ToggleButton)buttonBothOverallAndFrontSymmetryInChain).Checked += buttonBothOverallAndFrontSymmetryInChain_Checked;
            buttonBothOverallAndFrontSymmetryInChain.MouseEnterTopLeft += buttonBothOverallAndFrontSymmetryInChain_MouseEnterTopLeft;
            buttonBothOverallAndFrontSymmetryInChain.MouseEnterBottomLeft += buttonBothOverallAndFrontSymmetryInChain_MouseEnterBottomLeft;
            buttonBothOverallAndFrontSymmetryInChain.MouseEnterTopRight += buttonBothOverallAndFrontSymmetryInChain_MouseEnterTopRight;
            buttonBothOverallAndFrontSymmetryInChain.MouseEnterBottomRight += buttonBothOverallAndFrontSymmetryInChain_MouseEnterBottomRight;
            ((UIElement)buttonBothOverallAndFrontSymmetryInChain).MouseLeave += buttonBothOverallAndFrontSymmetryInChain_MouseLeave;

            ChainModeReset_80x80 = new Image();
            ChainModeReset_text = new TextBlock();
            buttonReset = new Button { Content = CreatePanel(Orientation.Vertical, ChainModeReset_80x80, ChainModeReset_text) };
            buttonReset.Click += buttonReset_Click;

            buttonChainTeethScalable = new CheckBox();
            buttonChainTeethScalable.Checked += buttonChainTeethScalable_Checked;
            buttonChainTeethScalable.Unchecked += buttonChainTeethScalable_Unchecked;
            buttonKeepTeethInContact = new CheckBox();
            buttonKeepTeethInContact.Checked += buttonKeepTeethInContact_Checked;
            buttonKeepTeethInContact.Unchecked += buttonKeepTeethInContact_Unchecked;
            checkboxShowControls = new CheckBox();
            checkboxShowControls.Checked += checkboxShowControls_Checked;
            checkboxShowControls.Unchecked += checkboxShowControls_Unchecked;
            checkboxForceMesialRotationOnly = new CheckBox();
            checkboxForceMesialRotationOnly.Checked += checkboxForceMesialRotationOnly_Checked;
            checkboxForceMesialRotationOnly.Unchecked += checkboxForceMesialRotationOnly_Unchecked;

            undoRedoControlChainMode = new UndoRedoControl();

            tabItemChainMode = new TabItem
            {
                Content = CreatePanel(Orientation.Vertical,
                    CreatePanel(Orientation.Horizontal,
                        RadioButtonChainInteractionInChainMode,
                        RadioButtonSingleInteractionInChainMode,
                        RadioButtonTubeInteractionInChainMode),
                    buttonOverallSymmetryInChainOnly,
                    buttonFrontSymmetryInChainOnly,
                    buttonBothOverallAndFrontSymmetryInChain,
                    buttonReset,
                    buttonChainTeethScalable,
                    buttonKeepTeethInContact,
                    checkboxShowControls,
                    checkboxForceMesialRotationOnly,
                    undoRedoControlChainMode)
            };

            tabControl.Items.Add(tabItemSimple);
            tabControl.Items.Add(tabItemOnTheFly);
            tabControl.Items.Add(tabItemChainMode);

            Content = tabControl;
        }

        /// <summary>
        /// Children are added and laid out in argument order, so the argument order is the
        /// on-screen order. A WPF element can have only one parent panel, so each element may be
        /// passed to just one call. An empty argument list gives an empty panel.
        /// </summary>
        private static StackPanel CreatePanel(Orientation orientation, params UIElement[] children)
        {
            StackPanel panel = new StackPanel { Orientation = orientation };
            foreach (UIElement child in children)
            {
                panel.Children.Add(child);
            }
            return panel;
        }

        /// <summary>
        /// The casts bind the handlers to ToggleButton's Checked and Unchecked events rather than
        /// to any same-named member the derived type may declare.
        /// </summary>
        private static IconAndTextToggleButton CreateToggle(RoutedEventHandler checkedHandler, RoutedEventHandler uncheckedHandler)
        {
            IconAndTextToggleButton toggle = new IconAndTextToggleButton();
            ((ToggleButton)toggle).Checked += checkedHandler;
            ((ToggleButton)toggle).Unchecked += uncheckedHandler;
            return toggle;
        }

        /// <summary>
        /// Setting IsSelected on a TabItem makes its TabControl switch to it and deselect the tab
        /// shown before.
        /// </summary>
        private void SelectSimpleTab()
        {
            tabItemSimple.IsSelected = true;
        }

        /// <summary>
        /// Needs InitializeComponent to have run, since tabItemChainMode is null until then.
        /// </summary>
        private void SelectChainModeTab()
        {
            tabItemChainMode.IsSelected = true;
        }
    }
}
