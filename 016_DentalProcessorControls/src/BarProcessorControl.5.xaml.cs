/*
 * Builds the bar processor control's WPF layout in code and wires each control's events to the
 * class's handlers. The layout is a tab control with four tabs (main, pillars, attachments, split
 * denture), each holding a stack of buttons, check boxes, sliders, combo boxes and undo/redo
 * controls. Static fields keep the last chosen libraries and a per-library attachment subtype,
 * shared by every instance. A nested item type maps an integer id onto a split denture geometry
 * mode. The internal control fields stay null until InitializeComponent assigns them, so it has to
 * run before any of them are read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

using GalaSoft.MvvmLight.Messaging;

using DentalConfig;
using DentalHelperLib;
using DentalBaseDotNet;
using DentalData;

using DentalProcessors;
using DentalData.Config;
using WindowsFormsApp1;
using System.Drawing;
using static DentalProcessorControls.ColorHelper;
using DentalGUIHelper;
using static DentalHelperLib.GUIHelper;
using DentalProcessors.Views;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using static DentalProcessorControls.LibraryTreeViewControl2;
using System.Windows.Media.TextFormatting;

namespace DentalProcessorControls
{
    public partial class BarProcessorControl : IProcessorControl
    {

        /// <summary>
        /// Pairs a display name and tool tip with an integer Id, from which the geometry mode is
        /// derived, so Id must equal the enum's underlying value.
        /// </summary>
        public class BarSplitDentureDesignGeometryModeItem
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string ToolTip { get; set; }
            /// <summary>
            /// Computed on every read by casting Id, so changing Id changes the mode; an Id with no
            /// matching enum member yields an undefined enum value rather than an exception.
            /// </summary>
            public BarSplitDentureGeometryMode BarSplitDentureGeometryMode => (BarSplitDentureGeometryMode)Id;
        }

        #region Per Library specific settings for the attachments
        /// <summary>
        /// Static and public, so they are initialized once from the ApplicationSettings defaults on
        /// first use of the class and any later assignment holds for every instance for the rest of
        /// the process.
        /// </summary>
        public static string LastAttachmentLibrary = ApplicationSettings.DefaultAttachmentLibrary;
        public static string LastBoltLibrary = ApplicationSettings.DefaultBoltLibrary;
        public static string LastVisualizerLibrary = ApplicationSettings.DefaultVisualizerLibrary;
        public static string LastRetentionLibrary = ApplicationSettings.DefaultRetentionLibrary;

        /// <summary>
        /// Maps a library name to the attachment subtype last chosen in it; being static, the
        /// choice outlives any single control instance.
        /// </summary>
        private static Dictionary<string, string> _SelectedAttachmentSubtypeForLibrary = new Dictionary<string, string>();

        #endregion

        #region Layout
        internal TabControl barTabControl;
        internal TabItem tabMain;
        internal Grid gridBarModes;
        internal RadioButton checkboxDrawSplitDentureMargin;
        internal System.Windows.Controls.Image BarDrawSplitDentureMarginIcon;
        internal RadioButton checkBoxPreview;
        internal System.Windows.Controls.Image BarPreviewResult;
        internal RadioButton checkBoxMainEditBar;
        internal System.Windows.Controls.Image BBar;
        internal RadioButton checkBoxMainEditPillars;
        internal System.Windows.Controls.Image BPillar;
        internal RadioButton checkBoxMainEditBoth;
        internal System.Windows.Controls.Image BBoth;
        internal RadioButton checkBoxEditSafetyBorders;
        internal System.Windows.Controls.Image BSeam;
        internal CheckBox checkBoxUseSafetyBorders;
        internal CheckBox checkBoxProfileSides;
        internal GroupBox panelBarAxis;
        internal CheckBox checkVisualizePlane;
        internal Button buttonDropdownPlaneDefinition;
        internal ContextMenu dropdownPlaneDefinition;
        internal MenuItem defineByThreePoints;
        internal MenuItem resetToDefault;
        /// <summary>
        /// The plane menu reuses the insertion-axis handlers, so this item, setFromViewPoint and
        /// buttonSetAxisByViewer all run the same Click method.
        /// </summary>
        internal MenuItem setFromViewPointOcclusal;
        internal MenuItem setFromTelescopesOcclusal;
        internal MenuItem setFromImplantsOcclusal;
        internal MenuItem setFromToothInsertionDirectionsOcclusal;
        internal MenuItem setFromToothOcclusalDirectionOcclusal;
        internal MenuItem resetOcclusalPlaneToEachInsertionAxis;
        internal MenuItem setPlaneToCurrentBarTopSurface;
        internal MenuItem snapAllPointsToCurrentAuxilayPlane;
        internal CheckBox checkVisualizeForces;
        internal GroupBox panelBarInsertion;
        internal CheckBox cbAxisFromPlane;
        internal Button buttonSetAxisByViewer;
        internal Button buttonDropdownSetAxis;
        internal ContextMenu dropdownSetAxis;
        internal MenuItem setFromViewPoint;
        internal MenuItem setFromTelescopes;
        internal MenuItem setFromImplants;
        internal MenuItem setFromToothInsertionDirections;
        internal MenuItem setFromToothOcclusalDirection;
        internal MenuItem setInsertionFromCurrentAuxPlane;
        internal UndoRedoControl undoRedoControlBarDesignMain;
        internal TabItem tabPillars;
        internal Button buttonBarEdgy;
        internal System.Windows.Controls.Image BarEdgy;
        internal Button buttonBarRound;
        internal System.Windows.Controls.Image BarRound;
        internal Button buttonLevelToGingiva;
        internal ValueSlider distanceToGingivaSlider;
        internal CheckBox distanceToGingivaCheckBox;
        internal CheckBox checkboxSnapToGingiva;
        internal ValueSlider sliderSideAngle;
        internal Button buttonResetPillars;
        internal Button buttonReset;
        internal ValueSlider sliderSafetyBorderRadius;
        internal UndoRedoControl undoRedoControlBarDesignPillars;
        internal TabItem tabAttachments;
        internal Label label1;
        internal ComboBoxItem attachmentModeAttachment;
        internal ComboBoxItem attachmentModeBolt;
        internal ComboBoxItem attachmentModeRider;
        internal ComboBoxItem attachmentModeRetention;
        internal Label label2;
        internal ComboBox attachmentComboBox1;
        internal Label labelHelpProfileDesign;
        internal Label label3;
        internal ComboBox attachmentComboBox2;
        internal CheckBox attachmentUpdateLast;
        internal StackPanel attachmentPanelDockClick;
        internal ListBoxItem checkBoxAttachmentRotationFree;
        internal ListBoxItem checkBoxAttachmentRotationAxis;
        internal ListBoxItem checkBoxAttachmentRotationView;
        internal Button attachmentButtonUpdateGingiva;
        internal GroupBox groupBoxAttachment;
        /// <summary>
        /// All four reset buttons share one Click handler, which must tell them apart by its sender
        /// argument.
        /// </summary>
        internal Button attachmentButtonResetClickCenter;
        internal Button attachmentButtonResetClickZeroZ;
        internal Button attachmentButtonResetClickZeroY;
        internal Button attachmentButtonResetClickZeroX;
        internal UndoRedoControl undoRedoControlBarAttachments;
        internal TabItem tabSplitDenture;
        internal Button barControlSplitDentureApply;
        internal Button barControlSplitDentureClearCurves;
        internal RadioButton barControlSplitDentureAddSplitCurve;
        internal RadioButton barControlSplitDentureModifySplitCurve;
        internal RadioButton barControlSplitDentureModifyCenterCurve;
        internal ComboBox comboboxBarControlSplitDentureGeometryType;
        internal Expander barControlSplitDentureCenterCurveFunctionalityPanel;
        internal Button bBarProfileCurveActionMakeFlat;
        internal Button bBarProfileCurveResetToDefaultShape;
        internal UndoRedoControl undoRedoControlSplitBarCenterCurve;
        internal StackPanel barControlSplitDentureParameterPanel;
        internal ValueSlider sliderBarSplitDentureGapSize;
        internal ValueSlider sliderBarSplitDentureGapSmoothRadius;
        internal ValueSlider sliderBarSplitDentureSideAngle;
        internal ValueSlider sliderBarSplitDentureBoundaryRadius;
        internal ValueSlider sliderBarSplitDentureBoundaryRadiusEccentricity;
        internal ValueSlider sliderBarSplitDentureBoundaryHorizontalShift;
        internal ValueSlider sliderBarSplitDentureUpperMinThickness;
        internal ValueSlider sliderBarSplitDentureLowerMinThickness;
        internal ValueSlider sliderBarSplitDentureLowerMinThicknessBoundary;

        /// <summary>
        /// Control order sets tab indices: Items.Add places main at 0, pillars at 1, attachments at
        /// 2 and split denture at 3, so code that selects or compares tabs by index depends on this
        /// order. The six mode radio buttons share one parent grid with six equal columns and are
        /// placed in columns 0 to 5 in array order. WPF groups radio buttons without a GroupName by
        /// parent, so only one mode can be checked at a time. For the same reason, the three split
        /// denture radio buttons are mutually exclusive. Loaded is hooked before any child is
        /// built.
        /// </summary>
        public void InitializeComponent()
        {
            Loaded += IProcessorControl_Loaded;

            barTabControl = new TabControl();
            barTabControl.SelectionChanged += BarTabControl_SelectionChanged;

            // Main tab
            tabMain = new TabItem();
            var mainPanel = new StackPanel();

            gridBarModes = new Grid();
            for (int i = 0; i < 6; i++)
                gridBarModes.ColumnDefinitions.Add(new ColumnDefinition());

            BarDrawSplitDentureMarginIcon = new System.Windows.Controls.Image();
            checkboxDrawSplitDentureMargin = new RadioButton { Content = BarDrawSplitDentureMarginIcon };
            checkboxDrawSplitDentureMargin.Checked += checkboxDrawSplitDentureMargin_Checked;
            checkboxDrawSplitDentureMargin.Unchecked += checkboxDrawSplitDentureMargin_Unchecked;
            checkboxDrawSplitDentureMargin.Click += checkboxDrawSplitDentureMargin_Click;

            BarPreviewResult = new System.Windows.Controls.Image();
            checkBoxPreview = new RadioButton { Content = BarPreviewResult };
            checkBoxPreview.Checked += checkBoxPreview_Checked;
            checkBoxPreview.Unchecked += checkBoxPreview_Unchecked;
            checkBoxPreview.Click += checkBoxPreview_Click;

            BBar = new System.Windows.Controls.Image();
            checkBoxMainEditBar = new RadioButton { Content = BBar };
            checkBoxMainEditBar.Checked += onbarModeChanged;

            BPillar = new System.Windows.Controls.Image();
            checkBoxMainEditPillars = new RadioButton { Content = BPillar };
            checkBoxMainEditPillars.Checked += onbarModeChanged;

            BBoth = new System.Windows.Controls.Image();
            checkBoxMainEditBoth = new RadioButton { Content = BBoth };
            checkBoxMainEditBoth.Checked += onbarModeChanged;

            BSeam = new System.Windows.Controls.Image();
            checkBoxEditSafetyBorders = new RadioButton { Content = BSeam };
            checkBoxEditSafetyBorders.Checked += onbarModeChanged;

            var modeButtons = new UIElement[]
            {
                checkboxDrawSplitDentureMargin, checkBoxPreview, checkBoxMainEditBar,
                checkBoxMainEditPillars, checkBoxMainEditBoth, checkBoxEditSafetyBorders
            };
            for (int i = 0; i < modeButtons.Length; i++)
            {
                Grid.SetColumn(modeButtons[i], i);
                gridBarModes.Children.Add(modeButtons[i]);
            }
            mainPanel.Children.Add(gridBarModes);

            checkBoxUseSafetyBorders = new CheckBox();
            checkBoxUseSafetyBorders.Checked += checkBoxUseSafetyBorders_CheckedChanged;
            checkBoxUseSafetyBorders.Unchecked += checkBoxUseSafetyBorders_CheckedChanged;
            mainPanel.Children.Add(checkBoxUseSafetyBorders);

            checkBoxProfileSides = new CheckBox();
            checkBoxProfileSides.Checked += checkBoxProfileSides_CheckedChanged;
            checkBoxProfileSides.Unchecked += checkBoxProfileSides_CheckedChanged;
            mainPanel.Children.Add(checkBoxProfileSides);

            // Bar axis
            panelBarAxis = new GroupBox();
            var axisPanel = new StackPanel();

            checkVisualizePlane = new CheckBox();
            checkVisualizePlane.Checked += checkVisualizePlane_CheckedChanged;
            checkVisualizePlane.Unchecked += checkVisualizePlane_CheckedChanged;
            axisPanel.Children.Add(checkVisualizePlane);

            defineByThreePoints = new MenuItem();
            defineByThreePoints.Click += buttonSetOcclusalNow_Click;
            resetToDefault = new MenuItem();
            resetToDefault.Click += buttonSetAxisDefault_Click;
            setFromViewPointOcclusal = new MenuItem();
            setFromViewPointOcclusal.Click += buttonSetAxisByViewer_Click;
            setFromTelescopesOcclusal = new MenuItem();
            setFromTelescopesOcclusal.Click += buttonSetAxisByTelescope_Click;
            setFromImplantsOcclusal = new MenuItem();
            setFromImplantsOcclusal.Click += buttonSetAxisByImplants_Click;
            setFromToothInsertionDirectionsOcclusal = new MenuItem();
            setFromToothInsertionDirectionsOcclusal.Click += buttonSetAxisByToothInsertion_Click;
            setFromToothOcclusalDirectionOcclusal = new MenuItem();
            setFromToothOcclusalDirectionOcclusal.Click += buttonSetAxisByToothOcclusion_Click;
            resetOcclusalPlaneToEachInsertionAxis = new MenuItem();
            resetOcclusalPlaneToEachInsertionAxis.Click += buttonSetOcclusalPlaneToInsertion_Click;
            setPlaneToCurrentBarTopSurface = new MenuItem();
            setPlaneToCurrentBarTopSurface.Click += buttonSetPlaneToCurrentBarTopSurface_Click;
            snapAllPointsToCurrentAuxilayPlane = new MenuItem();
            snapAllPointsToCurrentAuxilayPlane.Click += buttonSnapAllPointsToPlane_Click;

            dropdownPlaneDefinition = new ContextMenu();
            dropdownPlaneDefinition.Items.Add(defineByThreePoints);
            dropdownPlaneDefinition.Items.Add(resetToDefault);
            dropdownPlaneDefinition.Items.Add(setFromViewPointOcclusal);
            dropdownPlaneDefinition.Items.Add(setFromTelescopesOcclusal);
            dropdownPlaneDefinition.Items.Add(setFromImplantsOcclusal);
            dropdownPlaneDefinition.Items.Add(setFromToothInsertionDirectionsOcclusal);
            dropdownPlaneDefinition.Items.Add(setFromToothOcclusalDirectionOcclusal);
            dropdownPlaneDefinition.Items.Add(resetOcclusalPlaneToEachInsertionAxis);
            dropdownPlaneDefinition.Items.Add(setPlaneToCurrentBarTopSurface);
            dropdownPlaneDefinition.Items.Add(snapAllPointsToCurrentAuxilayPlane);

            buttonDropdownPlaneDefinition = new Button { ContextMenu = dropdownPlaneDefinition };
            buttonDropdownPlaneDefinition.Click += buttonDropdownPlaneDefinition_Click;
            axisPanel.Children.Add(buttonDropdownPlaneDefinition);

            checkVisualizeForces = new CheckBox();
            checkVisualizeForces.Unchecked += checkVisualizeForces_CheckedChanged;
            checkVisualizeForces.Checked += checkVisualizeForces_CheckedChanged;
            axisPanel.Children.Add(checkVisualizeForces);

            panelBarAxis.Content = axisPanel;
            mainPanel.Children.Add(panelBarAxis);

            // Bar insertion
            panelBarInsertion = new GroupBox();
            var insertionPanel = new StackPanel();

            cbAxisFromPlane = new CheckBox();
            cbAxisFromPlane.Checked += cbAxisFromPlane_CheckedChanged;
            cbAxisFromPlane.Unchecked += cbAxisFromPlane_CheckedChanged;
            insertionPanel.Children.Add(cbAxisFromPlane);

            buttonSetAxisByViewer = new Button();
            buttonSetAxisByViewer.Click += buttonSetAxisByViewer_Click;
            insertionPanel.Children.Add(buttonSetAxisByViewer);

            setFromViewPoint = new MenuItem();
            setFromViewPoint.Click += buttonSetAxisByViewer_Click;
            setFromTelescopes = new MenuItem();
            setFromTelescopes.Click += buttonSetAxisByTelescope_Click;
            setFromImplants = new MenuItem();
            setFromImplants.Click += buttonSetAxisByImplants_Click;
            setFromToothInsertionDirections = new MenuItem();
            setFromToothInsertionDirections.Click += buttonSetAxisByToothInsertion_Click;
            setFromToothOcclusalDirection = new MenuItem();
            setFromToothOcclusalDirection.Click += buttonSetAxisByToothOcclusion_Click;
            setInsertionFromCurrentAuxPlane = new MenuItem();
            setInsertionFromCurrentAuxPlane.Click += buttonSetAxisByCurrentAuxPlane_Click;

            dropdownSetAxis = new ContextMenu();
            dropdownSetAxis.Items.Add(setFromViewPoint);
            dropdownSetAxis.Items.Add(setFromTelescopes);
            dropdownSetAxis.Items.Add(setFromImplants);
            dropdownSetAxis.Items.Add(setFromToothInsertionDirections);
            dropdownSetAxis.Items.Add(setFromToothOcclusalDirection);
            dropdownSetAxis.Items.Add(setInsertionFromCurrentAuxPlane);

            buttonDropdownSetAxis = new Button { ContextMenu = dropdownSetAxis };
            buttonDropdownSetAxis.Click += buttonDropdownSetAxis_Click;
            insertionPanel.Children.Add(buttonDropdownSetAxis);

            panelBarInsertion.Content = insertionPanel;
            mainPanel.Children.Add(panelBarInsertion);

            undoRedoControlBarDesignMain = new UndoRedoControl();
            mainPanel.Children.Add(undoRedoControlBarDesignMain);

            tabMain.Content = mainPanel;
            barTabControl.Items.Add(tabMain);

            // Pillars tab
            tabPillars = new TabItem();
            var pillarsPanel = new StackPanel();

            BarEdgy = new System.Windows.Controls.Image();
            buttonBarEdgy = new Button { Content = BarEdgy };
            buttonBarEdgy.Click += buttonBarEdgy_Click;
            pillarsPanel.Children.Add(buttonBarEdgy);

            BarRound = new System.Windows.Controls.Image();
            buttonBarRound = new Button { Content = BarRound };
            buttonBarRound.Click += buttonBarRound_Click;
            pillarsPanel.Children.Add(buttonBarRound);

            buttonLevelToGingiva = new Button();
            buttonLevelToGingiva.Click += AutoLevelToGingiva;
            pillarsPanel.Children.Add(buttonLevelToGingiva);

            distanceToGingivaSlider = new ValueSlider();
            distanceToGingivaSlider.ValueChanged += distToGingivaSliderChanged;
            pillarsPanel.Children.Add(distanceToGingivaSlider);

            distanceToGingivaCheckBox = new CheckBox();
            distanceToGingivaCheckBox.Checked += distanceToGingivaCheckBox_CheckedChanged;
            distanceToGingivaCheckBox.Unchecked += distanceToGingivaCheckBox_CheckedChanged;
            pillarsPanel.Children.Add(distanceToGingivaCheckBox);

            checkboxSnapToGingiva = new CheckBox();
            checkboxSnapToGingiva.Checked += checkboxSnapToGingiva_Checked;
            checkboxSnapToGingiva.Unchecked += checkboxSnapToGingiva_Checked;
            pillarsPanel.Children.Add(checkboxSnapToGingiva);

            sliderSideAngle = new ValueSlider();
            sliderSideAngle.ValueChanged += angleSlider_ValueChanged;
            pillarsPanel.Children.Add(sliderSideAngle);

            buttonResetPillars = new Button();
            buttonResetPillars.Click += buttonResetPillars_Click;
            pillarsPanel.Children.Add(buttonResetPillars);

            buttonReset = new Button();
            buttonReset.Click += buttonReset_Click;
            pillarsPanel.Children.Add(buttonReset);

            sliderSafetyBorderRadius = new ValueSlider();
            pillarsPanel.Children.Add(sliderSafetyBorderRadius);

            undoRedoControlBarDesignPillars = new UndoRedoControl();
            pillarsPanel.Children.Add(undoRedoControlBarDesignPillars);

            tabPillars.Content = pillarsPanel;
            barTabControl.Items.Add(tabPillars);

            // Attachments tab
            tabAttachments = new TabItem();
            var attachmentsPanel = new StackPanel();

            label1 = new Label();
            attachmentsPanel.Children.Add(label1);

            var attachmentModeComboBox = new ComboBox();
            attachmentModeComboBox.SelectionChanged += ComboBox_SelectionChanged;
            attachmentModeAttachment = new ComboBoxItem();
            attachmentModeAttachment.Selected += attachmentTypeMode_CheckedChanged;
            attachmentModeBolt = new ComboBoxItem();
            attachmentModeBolt.Selected += attachmentTypeMode_CheckedChanged;
            attachmentModeRider = new ComboBoxItem();
            attachmentModeRider.Selected += attachmentTypeMode_CheckedChanged;
            attachmentModeRetention = new ComboBoxItem();
            attachmentModeRetention.Selected += attachmentTypeMode_CheckedChanged;
            attachmentModeComboBox.Items.Add(attachmentModeAttachment);
            attachmentModeComboBox.Items.Add(attachmentModeBolt);
            attachmentModeComboBox.Items.Add(attachmentModeRider);
            attachmentModeComboBox.Items.Add(attachmentModeRetention);
            attachmentsPanel.Children.Add(attachmentModeComboBox);

            label2 = new Label();
            attachmentsPanel.Children.Add(label2);

            attachmentComboBox1 = new ComboBox();
            attachmentComboBox1.DropDownClosed += attachmentComboBox_DropDownClosed;
            attachmentComboBox1.DropDownOpened += attachmentComboBox_DropDownOpened;
            attachmentComboBox1.SelectionChanged += attachmentComboBox1_SelectionChanged;
            attachmentsPanel.Children.Add(attachmentComboBox1);

            labelHelpProfileDesign = new Label();
            attachmentsPanel.Children.Add(labelHelpProfileDesign);

            label3 = new Label();
            attachmentsPanel.Children.Add(label3);

            attachmentComboBox2 = new ComboBox();
            attachmentComboBox2.DropDownClosed += attachmentComboBox_DropDownClosed;
            attachmentComboBox2.DropDownOpened += attachmentComboBox_DropDownOpened;
            attachmentComboBox2.SelectionChanged += attachmentComboBox2_SelectionChanged;
            attachmentsPanel.Children.Add(attachmentComboBox2);

            attachmentUpdateLast = new CheckBox();
            attachmentUpdateLast.Checked += attachmentUpdateLast_Checked;
            attachmentsPanel.Children.Add(attachmentUpdateLast);

            attachmentPanelDockClick = new StackPanel();
            var attachmentRotationListBox = new ListBox();
            attachmentRotationListBox.SelectionChanged += checkBoxAttachmentRotation_CheckedChanged;
            checkBoxAttachmentRotationFree = new ListBoxItem();
            checkBoxAttachmentRotationAxis = new ListBoxItem();
            checkBoxAttachmentRotationView = new ListBoxItem();
            attachmentRotationListBox.Items.Add(checkBoxAttachmentRotationFree);
            attachmentRotationListBox.Items.Add(checkBoxAttachmentRotationAxis);
            attachmentRotationListBox.Items.Add(checkBoxAttachmentRotationView);
            attachmentPanelDockClick.Children.Add(attachmentRotationListBox);

            attachmentButtonUpdateGingiva = new Button();
            attachmentButtonUpdateGingiva.Click += attachmentButtonUpdateGingiva_Click;
            attachmentPanelDockClick.Children.Add(attachmentButtonUpdateGingiva);
            attachmentsPanel.Children.Add(attachmentPanelDockClick);

            groupBoxAttachment = new GroupBox();
            groupBoxAttachment.MouseRightButtonDown += AttachmentDockGroupBox_MouseRightButtonDown;
            var resetClickPanel = new StackPanel();
            attachmentButtonResetClickCenter = new Button();
            attachmentButtonResetClickCenter.Click += attachmentButtonResetClick_Click;
            attachmentButtonResetClickZeroZ = new Button();
            attachmentButtonResetClickZeroZ.Click += attachmentButtonResetClick_Click;
            attachmentButtonResetClickZeroY = new Button();
            attachmentButtonResetClickZeroY.Click += attachmentButtonResetClick_Click;
            attachmentButtonResetClickZeroX = new Button();
            attachmentButtonResetClickZeroX.Click += attachmentButtonResetClick_Click;
            resetClickPanel.Children.Add(attachmentButtonResetClickCenter);
            resetClickPanel.Children.Add(attachmentButtonResetClickZeroZ);
            resetClickPanel.Children.Add(attachmentButtonResetClickZeroY);
            resetClickPanel.Children.Add(attachmentButtonResetClickZeroX);
            groupBoxAttachment.Content = resetClickPanel;
            attachmentsPanel.Children.Add(groupBoxAttachment);

            undoRedoControlBarAttachments = new UndoRedoControl();
            attachmentsPanel.Children.Add(undoRedoControlBarAttachments);

            tabAttachments.Content = attachmentsPanel;
            barTabControl.Items.Add(tabAttachments);

            // Split denture tab
            tabSplitDenture = new TabItem();
            var splitDenturePanel = new StackPanel();

            barControlSplitDentureApply = new Button();
            barControlSplitDentureApply.Click += barControlSplitDentureApply_Click;
            splitDenturePanel.Children.Add(barControlSplitDentureApply);

            barControlSplitDentureClearCurves = new Button();
            barControlSplitDentureClearCurves.Click += barControlSplitDentureClearCurves_Click;
            splitDenturePanel.Children.Add(barControlSplitDentureClearCurves);

            barControlSplitDentureAddSplitCurve = new RadioButton();
            barControlSplitDentureAddSplitCurve.Checked += barControlSplitDentureAddSplitCurve_Checked;
            splitDenturePanel.Children.Add(barControlSplitDentureAddSplitCurve);

            barControlSplitDentureModifySplitCurve = new RadioButton();
            barControlSplitDentureModifySplitCurve.Click += barControlSplitDentureModifySplitCurve_Click;
            barControlSplitDentureModifySplitCurve.Checked += barControlSplitDentureModifySplitCurve_Checked;
            splitDenturePanel.Children.Add(barControlSplitDentureModifySplitCurve);

            barControlSplitDentureModifyCenterCurve = new RadioButton();
            barControlSplitDentureModifyCenterCurve.Click += barControlSplitDentureModifyCenterCurve_Click;
            barControlSplitDentureModifyCenterCurve.Checked += barControlSplitDentureModifyCenterCurve_Checked;
            splitDenturePanel.Children.Add(barControlSplitDentureModifyCenterCurve);

            comboboxBarControlSplitDentureGeometryType = new ComboBox();
            splitDenturePanel.Children.Add(comboboxBarControlSplitDentureGeometryType);

            barControlSplitDentureCenterCurveFunctionalityPanel = new Expander();
            var centerCurvePanel = new StackPanel();
            bBarProfileCurveActionMakeFlat = new Button();
            bBarProfileCurveActionMakeFlat.Click += BBarProfileCurveActionMakeFlat_Click;
            centerCurvePanel.Children.Add(bBarProfileCurveActionMakeFlat);
            bBarProfileCurveResetToDefaultShape = new Button();
            bBarProfileCurveResetToDefaultShape.Click += BBarProfileCurveResetToDefaultShape_Click;
            centerCurvePanel.Children.Add(bBarProfileCurveResetToDefaultShape);
            undoRedoControlSplitBarCenterCurve = new UndoRedoControl();
            centerCurvePanel.Children.Add(undoRedoControlSplitBarCenterCurve);
            barControlSplitDentureCenterCurveFunctionalityPanel.Content = centerCurvePanel;
            splitDenturePanel.Children.Add(barControlSplitDentureCenterCurveFunctionalityPanel);

            barControlSplitDentureParameterPanel = new StackPanel();
            sliderBarSplitDentureGapSize = new ValueSlider();
            sliderBarSplitDentureGapSmoothRadius = new ValueSlider();
            sliderBarSplitDentureSideAngle = new ValueSlider();
            sliderBarSplitDentureBoundaryRadius = new ValueSlider();
            sliderBarSplitDentureBoundaryRadiusEccentricity = new ValueSlider();
            sliderBarSplitDentureBoundaryHorizontalShift = new ValueSlider();
            sliderBarSplitDentureUpperMinThickness = new ValueSlider();
            sliderBarSplitDentureLowerMinThickness = new ValueSlider();
            sliderBarSplitDentureLowerMinThicknessBoundary = new ValueSlider();
            barControlSplitDentureParameterPanel.Children.Add(sliderBarSplitDentureGapSize);
            barControlSplitDentureParameterPanel.Children.Add(sliderBarSplitDentureGapSmoothRadius);
            barControlSplitDentureParameterPanel.Children.Add(sliderBarSplitDentureSideAngle);
            barControlSplitDentureParameterPanel.Children.Add(sliderBarSplitDentureBoundaryRadius);
            barControlSplitDentureParameterPanel.Children.Add(sliderBarSplitDentureBoundaryRadiusEccentricity);
            barControlSplitDentureParameterPanel.Children.Add(sliderBarSplitDentureBoundaryHorizontalShift);
            barControlSplitDentureParameterPanel.Children.Add(sliderBarSplitDentureUpperMinThickness);
            barControlSplitDentureParameterPanel.Children.Add(sliderBarSplitDentureLowerMinThickness);
            barControlSplitDentureParameterPanel.Children.Add(sliderBarSplitDentureLowerMinThicknessBoundary);
            splitDenturePanel.Children.Add(barControlSplitDentureParameterPanel);

            tabSplitDenture.Content = splitDenturePanel;
            barTabControl.Items.Add(tabSplitDenture);

            Content = barTabControl;
        }
        #endregion

        /// <summary>
        /// Closes the splash screen, if one exists, whenever this handler is raised.
        /// </summary>
        void dbl(object s, EventArgs a)
        {
            if (_splashScreen != null)
            {
                // Any exception from closing is discarded, so a failed close never escapes the
                // event handler.
                try
                {
                    // A zero duration asks for the close to happen at once rather than over an
                    // interval.
                    _splashScreen.Close(TimeSpan.Zero);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
