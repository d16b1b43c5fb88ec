/*
 * Builds the space ruler's entire user interface in code and wires each control to the class's
 * event handlers. InitializeLayout creates every control and stores it in an internal field, which
 * is how the rest of the class reaches them later. It then nests the controls into panels, group
 * boxes, an expander and two grids. Last, it hangs the mode panel and the options panel under one
 * root panel that becomes the control's Content. AddChildren, AddRows and CreatePlacementSlider
 * cut down the repeated construction steps. FrameData and the ObjectSizeInDirection field are
 * small state holders that are not part of the visual tree.
 */
using DentalBaseDotNet;
using DentalData;
using DentalGUIHelper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace DentalProcessorControls
{
    public partial class SpaceRuler : DentalHelperLib.SpaceRulerBase, IDisposable, System.ComponentModel.INotifyPropertyChanged, DentalConfig.IUserControlRegistrationObserver, DentalConfig.ISelfTest, DentalHelperLib.IConfigurableSpaceRuler
    {
        private partial class ObjectSizeInDirection
        {
            /// <summary>
            /// A weak reference does not keep the ViewerObject alive. Once the object is collected,
            /// TryGetTarget returns false, so every read must handle a missing target.
            /// </summary>
            private WeakReference<ViewerObject> _ToothPartRef;
        }

        #region FrameData

        /// <summary>
        /// Groups the values kept from one viewer frame into a single object, so they can be stored
        /// and replaced together. It has no logic of its own; all of its fields are public and
        /// mutable.
        /// </summary>
        private class FrameData
        {
            public double _ViewerFinishedFrameLastZoomFactor;
            /// <summary>
            /// Starts as Matrix4.Zero rather than an identity or real view matrix. Code that reads
            /// it before a frame has been stored sees an all-zero matrix.
            /// </summary>
            public Matrix4 _ViewerFinishedFrameLastViewMatrix = Matrix4.Zero;
            public Ray _ViewerFinishedFrameLastMouseRay;
            public bool _ViewerFinishedFrameLastFrameUpdated;
            /// <summary>
            /// Stays null until an array is assigned. A reader must treat null as different from an
            /// empty array.
            /// </summary>
            public Vec3[] mouseHitPoints = null;
        }

        #endregion

        #region Layout

        /// <summary>
        /// InitializeLayout assigns every field in this region exactly once, so any code that reads
        /// them has to run after it. They are internal, so other types in the same assembly can
        /// reach them too.
        /// </summary>
        internal StackPanel ModeStackPanel;
        internal IconAndTextRadioButton DistanceIconToggleButton;
        internal IconAndTextRadioButton DistanceToCustomPlaneIconToggleButton;
        internal IconAndTextRadioButton AngleIconToggleButton;
        internal IconAndTextRadioButton ThicknessIconToggleButton;
        internal IconAndTextRadioButton NearestIconToggleButton;
        internal IconAndTextRadioButton OrthoIconToggleButton;
        internal IconAndTextRadioButton ObjectSizeIconToggleButton;
        internal IconAndTextRadioButton SurfaceAngleIconToggleButton;
        internal IconAndTextRadioButton OcclusalMeasurementIconToggleButton;
        internal IconAndTextRadioButton DensityMeasurementIconToggleButton;
        internal StackPanel OptionsStackPanel;
        internal InfoBox SetPointButtonsDescriptionLabel;
        internal StackPanel PointSetButtonStackPanel;
        internal RadioButton SetStartToggleButton;
        internal Image SetStartIcon;
        internal RadioButton SetEndToggleButton;
        internal Image SetEndIcon;
        internal RadioButton SetCenterToggleButton;
        internal Image SetCenterIcon;
        internal RadioButton SetTargetToggleButton;
        internal Image SetTargetIcon;
        internal RadioButton LockToggleButton;
        internal Image LockIcon;
        internal ToggleButton LockFreeformingToggleButton;
        internal Image SpaceRuler_LockIcon;
        internal Button ClearAllButton;
        internal Image Delete;
        internal StackPanel InfoPanel;
        internal GroupBox StartToothPartGroupBox;
        internal TextBlock StartToothPartLabel;
        internal Button btnSwitchStartEnd;
        internal Image SpaceRulerExchangeStartEndIcon;
        internal Button btnNearestPointPair;
        internal GroupBox TargetDisplayGroupBox;
        internal TextBlock TargetToothPartLabel;
        internal GroupBox ViewerOptionsGroupBox;
        internal CheckBox SnapEndpointToAxis;
        internal CheckBox DistanceRelativeToDirection;
        internal CheckBox DefinePointsByCoordinates;
        internal CheckBox ShowArrowsCheckBox;
        internal CheckBox ChangeOpacityCheckBox;
        internal CheckBox ObjectSizeShow3DMarkerCheckBox;
        internal CheckBox ShowAreaAndVolumeIn3DViewCheckBox;
        internal CheckBox ShowMesialCheckBox;
        internal CheckBox ShowOcclusalCheckBox;
        internal CheckBox ShowBuccalCheckBox;
        internal CheckBox OcclusalMeasurementAxisType;
        internal CheckBox StickToCurrentParts;
        internal ValueSlider DensityMeasurementDiameter;
        internal GroupBox NormalOutputGroupBox;
        internal TextBlock DistanceStaticLabel;
        internal TextBlock DistanceLabel;
        internal TextBlock AngleStaticLabel;
        internal TextBlock AngleLabel;
        internal TextBlock OrthogonalDistanceToCustomPlaneStaticLabel;
        internal TextBlock OrthogonalDistanceToCustomPlaneLabel;
        internal TextBlock AnglePlaneStaticLabel;
        internal TextBlock AnglePlaneLabel;
        internal TextBlock ConstructionSurfaceAreaLabel;
        internal TextBlock ConstructionSurfaceArea;
        /// <summary>
        /// The value and unit sit in separate Runs inside one TextBlock. The number can then be
        /// replaced without touching the unit text, and the two still render as one line.
        /// </summary>
        internal Run runTxtSurfaceArea;
        internal Run runUnitSurfaceArea;
        internal TextBlock ConstructionSurfaceVolumeLabel;
        internal TextBlock ConstructionSurfaceVolume;
        internal Run runTxtSurfaceVolume;
        internal Run runUnitSurfaceVolume;
        internal TextBlock ConstructionHeightLabel;
        internal TextBlock ConstructionHeight;
        internal TextBlock ConstructionOcclusalHeightLabel;
        internal TextBlock ConstructionOcclusalHeight;
        internal TextBlock ConstructionWidthLabel;
        internal TextBlock ConstructionWidth;
        internal TextBlock ConstructionLengthLabel;
        internal TextBlock ConstructionLength;
        internal TextBlock DensityMeasurementDiameterStaticLabel;
        internal TextBlock DensityLabel;
        internal Expander AdditionalInformationExpander;
        internal TextBlock ViewPlaneOutputDepthZStaticLabel;
        internal TextBlock ViewPlaneOutputDepthZLabel;
        internal TextBlock ViewPlaneOutputLengthXYStaticLabel;
        internal TextBlock ViewPlaneOutputLengthXYLabel;
        internal TextBlock ViewPlaneOutputAngleOnScreenStaticLabel;
        internal TextBlock ViewPlaneOutputAngleOnScreenLabel;
        internal TextBlock ViewPlaneOutputAngleToPlaneStaticLabel;
        internal TextBlock ViewPlaneOutputAngleToPlaneLabel;
        internal TextBlock AngleXYPlaneStaticLabel;
        internal TextBlock AngleXYPlaneLabel;
        internal CheckBox CheckBoxShowMillingDiameter;
        internal ValueSlider ValueSliderMillingDiameter;
        internal TextBlock TextBlockLabelMeasuredMillingRadius;
        internal TextBlock TextBlockValueMeasuredMillingDiameter;
        internal Grid grdDefinePointsByCoordinates;
        internal ValueSlider vsPlacementX;
        internal ValueSlider vsPlacementY;
        internal ValueSlider vsPlacementZ;
        internal CheckBox checkBoxUseTiltMatrix;
        internal GroupBox gbSurfaceAngle;
        internal Grid grdSurfaceAngle;
        internal ValueSlider vsPlacementXSurfaceAngle;
        internal ValueSlider vsPlacementYSurfaceAngle;
        internal ValueSlider vsPlacementZSurfaceAngle;
        internal TextBox tbX;
        internal TextBox tbY;
        internal TextBox tbZ;
        internal Button btnApplyAngleDirection;
        internal Button btnSurfaceAngleUseViewDirectionAsNewAxis;
        internal ValueSlider vsNormalRadius;
        internal CheckBox cbNormalRadius;
        internal ComboBox cbOcclusalParts;
        internal CheckBox chbOcclusalParts;
        internal Image InvertAngleDirectionIcon;
        internal Button buttonDebugMinThicknessMarkerMeasurement;
        internal ComboBox cbObjectSizeMode;
        internal ComboBoxItem cbiOnlyThisObject;
        internal ComboBoxItem cbiAllSimilarParts;
        internal ComboBoxItem cbiAllRestorationParts;
        internal ComboBoxItem cbiPartsOfSameType;
        internal Button CreateAnnotation;
        internal Image Annotation;

        /// <summary>
        /// Builds the controls of the space ruler and connects their event handlers.
        /// </summary>
        private void InitializeLayout()
        {
            // These two handlers are attached before any content exists. They belong to the
            // control itself, so they fire whenever it becomes visible or loaded, whatever the
            // child controls look like.
            IsVisibleChanged += UserControl_IsVisibleChanged;
            Loaded += UserControl_Loaded;

            // Style for the action radio buttons
            Style actionRadioButtonStyle = new Style(typeof(RadioButton));
            // An implicit style that adds handlers through EventSetters. Any element of exact type
            // RadioButton that joins this control's tree without its own Style gets both handlers;
            // that includes the five point-set buttons below. The preview handler runs on mouse
            // press, before the checked state changes. On release, the button's Checked handlers
            // run first and ActionRadioButton_Click runs after them. A derived radio button type
            // is not matched by this key.
            actionRadioButtonStyle.Setters.Add(new EventSetter(ButtonBase.ClickEvent, new RoutedEventHandler(ActionRadioButton_Click)));
            actionRadioButtonStyle.Setters.Add(new EventSetter(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ActionRadioButton_ClickPreview)));
            // The style must be in Resources before the buttons enter the tree under Content. Only
            // then does the lookup find it when their style is resolved. Calling InitializeLayout
            // a second time would attach every handler again.
            Resources.Add(typeof(RadioButton), actionRadioButtonStyle);

            // Mode selection
            DistanceIconToggleButton = new IconAndTextRadioButton();
            // Distance, Angle and Nearest share one pair of handlers. Those handlers cannot tell
            // the three modes apart from the wiring alone; they must look at the sender or at the
            // buttons' state.
            DistanceIconToggleButton.Unchecked += DistanceOrAngleIconToggleButton_Unchecked;
            DistanceIconToggleButton.Checked += DistanceOrAngleIconToggleButton_Checked;

            DistanceToCustomPlaneIconToggleButton = new IconAndTextRadioButton();
            DistanceToCustomPlaneIconToggleButton.Unchecked += DistanceToCustomPlaneIconToggleButton_Unchecked;
            DistanceToCustomPlaneIconToggleButton.Checked += DistanceToCustomPlaneIconToggleButton_Checked;

            AngleIconToggleButton = new IconAndTextRadioButton();
            AngleIconToggleButton.Unchecked += DistanceOrAngleIconToggleButton_Unchecked;
            AngleIconToggleButton.Checked += DistanceOrAngleIconToggleButton_Checked;

            // Thickness, Ortho, OcclusalMeasurement and DensityMeasurement get no handlers here.
            // Changing one of them raises nothing in this class unless something else subscribes.
            ThicknessIconToggleButton = new IconAndTextRadioButton();

            NearestIconToggleButton = new IconAndTextRadioButton();
            NearestIconToggleButton.Unchecked += DistanceOrAngleIconToggleButton_Unchecked;
            NearestIconToggleButton.Checked += DistanceOrAngleIconToggleButton_Checked;

            OrthoIconToggleButton = new IconAndTextRadioButton();

            ObjectSizeIconToggleButton = new IconAndTextRadioButton();
            ObjectSizeIconToggleButton.Checked += ObjectSizeIconToggleButton_Checked;
            // Unchecked is routed to the same handler as Checked, so it runs on both transitions.
            // It must read IsChecked to know which one happened.
            ObjectSizeIconToggleButton.Unchecked += ObjectSizeIconToggleButton_Checked;

            SurfaceAngleIconToggleButton = new IconAndTextRadioButton();
            SurfaceAngleIconToggleButton.Checked += SurfaceAngleIconToggleButton_Checked;
            SurfaceAngleIconToggleButton.Unchecked += SurfaceAngleIconToggleButton_Unchecked;

            OcclusalMeasurementIconToggleButton = new IconAndTextRadioButton();
            DensityMeasurementIconToggleButton = new IconAndTextRadioButton();

            ModeStackPanel = new StackPanel();
            // The order of the arguments is the order of the buttons on screen, top to bottom,
            // since a new StackPanel is vertical.
            AddChildren(ModeStackPanel,
                DistanceIconToggleButton,
                DistanceToCustomPlaneIconToggleButton,
                AngleIconToggleButton,
                ThicknessIconToggleButton,
                NearestIconToggleButton,
                OrthoIconToggleButton,
                ObjectSizeIconToggleButton,
                SurfaceAngleIconToggleButton,
                OcclusalMeasurementIconToggleButton,
                DensityMeasurementIconToggleButton);

            // Point set buttons
            SetPointButtonsDescriptionLabel = new InfoBox();

            // These RadioButtons have no GroupName. WPF therefore makes them mutually exclusive
            // with the other RadioButtons in their shared parent, PointSetButtonStackPanel.
            // Checking SetEnd, for example, unchecks SetStart.
            SetStartIcon = new Image();
            SetStartToggleButton = new RadioButton { Content = SetStartIcon };
            SetStartToggleButton.MouseDoubleClick += SetStartToggleButton_MouseDoubleClick;
            // Only Checked is wired. When the selection moves from Start to End,
            // SetPointSelectionChanged runs once, for End, and the Start button's implicit uncheck
            // raises nothing here.
            SetStartToggleButton.Checked += SetPointSelectionChanged;

            SetEndIcon = new Image();
            SetEndToggleButton = new RadioButton { Content = SetEndIcon };
            SetEndToggleButton.MouseDoubleClick += SetEndOrTargetToggleButton_MouseDoubleClick;
            SetEndToggleButton.Checked += SetPointSelectionChanged;

            SetCenterIcon = new Image();
            SetCenterToggleButton = new RadioButton { Content = SetCenterIcon };
            SetCenterToggleButton.MouseDoubleClick += SetCenterToggleButton_MouseDoubleClick;
            SetCenterToggleButton.Checked += SetPointSelectionChanged;

            SetTargetIcon = new Image();
            SetTargetToggleButton = new RadioButton { Content = SetTargetIcon };
            SetTargetToggleButton.MouseDoubleClick += SetEndOrTargetToggleButton_MouseDoubleClick;
            SetTargetToggleButton.Checked += SetPointSelectionChanged;

            LockIcon = new Image();
            LockToggleButton = new RadioButton { Content = LockIcon };
            LockToggleButton.Checked += SetPointSelectionChanged;

            SpaceRuler_LockIcon = new Image();
            // A ToggleButton, not a RadioButton, so it takes no part in the exclusive group and
            // toggles on its own. Only Checked is wired, so turning it off does not call
            // SetPointSelectionChanged.
            LockFreeformingToggleButton = new ToggleButton { Content = SpaceRuler_LockIcon };
            LockFreeformingToggleButton.Checked += SetPointSelectionChanged;

            Delete = new Image();
            ClearAllButton = new Button { Content = Delete };
            ClearAllButton.Click += ClearButton_Click;

            // Horizontal, so the argument order below runs left to right, with ClearAllButton
            // last.
            PointSetButtonStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
            AddChildren(PointSetButtonStackPanel,
                SetStartToggleButton,
                SetEndToggleButton,
                SetCenterToggleButton,
                SetTargetToggleButton,
                LockToggleButton,
                LockFreeformingToggleButton,
                ClearAllButton);

            // Tooth part information
            StartToothPartLabel = new TextBlock();

            SpaceRulerExchangeStartEndIcon = new Image();
            btnSwitchStartEnd = new Button { Content = SpaceRulerExchangeStartEndIcon };
            btnSwitchStartEnd.Click += btnSwitchStartEnd_Click;

            btnNearestPointPair = new Button();
            btnNearestPointPair.Click += btnNearestPointPair_Click;

            StackPanel startToothPartPanel = new StackPanel();
            AddChildren(startToothPartPanel, StartToothPartLabel, btnSwitchStartEnd, btnNearestPointPair);
            StartToothPartGroupBox = new GroupBox { Content = startToothPartPanel };
            // TargetUpdated is raised only for bindings that set NotifyOnTargetUpdated. It
            // bubbles, so the handler also receives updates from bindings on the children of this
            // group box.
            StartToothPartGroupBox.TargetUpdated += StartToothPartGroupBox_TargetUpdated;

            TargetToothPartLabel = new TextBlock();
            TargetDisplayGroupBox = new GroupBox { Content = TargetToothPartLabel };

            InfoPanel = new StackPanel();
            AddChildren(InfoPanel, StartToothPartGroupBox, TargetDisplayGroupBox);

            // Viewer options
            SnapEndpointToAxis = new CheckBox();
            // IsVisibleChanged is wired as well as the check events. The handler then also runs
            // when the box is shown or hidden while its check state stays the same.
            SnapEndpointToAxis.Checked += SnapEndpointToAxis_Checked;
            SnapEndpointToAxis.Unchecked += SnapEndpointToAxis_Unchecked;
            SnapEndpointToAxis.IsVisibleChanged += SnapEndpointToAxis_IsVisibleChanged;

            DistanceRelativeToDirection = new CheckBox();
            DistanceRelativeToDirection.Checked += DistanceRelativeToDirection_Checked;
            DistanceRelativeToDirection.Unchecked += DistanceRelativeToDirection_Unchecked;
            DistanceRelativeToDirection.IsVisibleChanged += DistanceRelativeToDirection_IsVisibleChanged;

            DefinePointsByCoordinates = new CheckBox();
            DefinePointsByCoordinates.Checked += DefinePointsByCoordinates_Checked;
            // Both transitions call the same handler, which decides from IsChecked whether
            // grdDefinePointsByCoordinates applies.
            DefinePointsByCoordinates.Unchecked += DefinePointsByCoordinates_Checked;

            ShowArrowsCheckBox = new CheckBox();
            ShowArrowsCheckBox.Checked += ShowArrowsCheckBox_Changed;
            ShowArrowsCheckBox.Unchecked += ShowArrowsCheckBox_Changed;

            ChangeOpacityCheckBox = new CheckBox();
            ChangeOpacityCheckBox.Checked += ChangeOpacityCheckBox_CheckedChanged;
            // Indeterminate is wired as well, so all three states of a three-state check box reach
            // the same handler. Setting IsChecked to null triggers it just as true or false would.
            ChangeOpacityCheckBox.Indeterminate += ChangeOpacityCheckBox_CheckedChanged;
            ChangeOpacityCheckBox.Unchecked += ChangeOpacityCheckBox_CheckedChanged;

            ObjectSizeShow3DMarkerCheckBox = new CheckBox();
            ObjectSizeShow3DMarkerCheckBox.Checked += ObjectSizeShow3DMarkerCheckBox_CheckedChanged;
            ObjectSizeShow3DMarkerCheckBox.Unchecked += ObjectSizeShow3DMarkerCheckBox_CheckedChanged;

            ShowAreaAndVolumeIn3DViewCheckBox = new CheckBox();
            ShowAreaAndVolumeIn3DViewCheckBox.Checked += ShowAreaAndVolumeIn3DViewCheckBox_Changed;
            ShowAreaAndVolumeIn3DViewCheckBox.Unchecked += ShowAreaAndVolumeIn3DViewCheckBox_Changed;

            ShowMesialCheckBox = new CheckBox();
            ShowMesialCheckBox.Checked += ShowMesialCheckBox_Changed;
            ShowMesialCheckBox.Unchecked += ShowMesialCheckBox_Changed;

            ShowOcclusalCheckBox = new CheckBox();
            ShowOcclusalCheckBox.Checked += ShowOcclusalCheckBox_Changed;
            ShowOcclusalCheckBox.Unchecked += ShowOcclusalCheckBox_Changed;

            ShowBuccalCheckBox = new CheckBox();
            ShowBuccalCheckBox.Checked += ShowBuccalCheckBox_Changed;
            ShowBuccalCheckBox.Unchecked += ShowBuccalCheckBox_Changed;

            OcclusalMeasurementAxisType = new CheckBox();
            OcclusalMeasurementAxisType.Checked += OcclusalMeasurementAxisType_CheckedChanged;
            OcclusalMeasurementAxisType.Unchecked += OcclusalMeasurementAxisType_CheckedChanged;

            // StickToCurrentParts has no handlers, so its state has to be read from IsChecked when
            // it is needed.
            StickToCurrentParts = new CheckBox();

            DensityMeasurementDiameter = new ValueSlider();
            // Fires for every change of the slider's value, including a change made from code.
            DensityMeasurementDiameter.ValueChanged += DensityDiameterSliderValueChanged;

            StackPanel viewerOptionsPanel = new StackPanel();
            AddChildren(viewerOptionsPanel,
                SnapEndpointToAxis,
                DistanceRelativeToDirection,
                DefinePointsByCoordinates,
                ShowArrowsCheckBox,
                ChangeOpacityCheckBox,
                ObjectSizeShow3DMarkerCheckBox,
                ShowAreaAndVolumeIn3DViewCheckBox,
                ShowMesialCheckBox,
                ShowOcclusalCheckBox,
                ShowBuccalCheckBox,
                OcclusalMeasurementAxisType,
                StickToCurrentParts,
                DensityMeasurementDiameter);
            ViewerOptionsGroupBox = new GroupBox { Content = viewerOptionsPanel };

            // Output
            DistanceStaticLabel = new TextBlock();
            DistanceLabel = new TextBlock();
            AngleStaticLabel = new TextBlock();
            AngleLabel = new TextBlock();
            OrthogonalDistanceToCustomPlaneStaticLabel = new TextBlock();
            OrthogonalDistanceToCustomPlaneLabel = new TextBlock();
            AnglePlaneStaticLabel = new TextBlock();
            AnglePlaneLabel = new TextBlock();

            ConstructionSurfaceAreaLabel = new TextBlock();
            runTxtSurfaceArea = new Run();
            runUnitSurfaceArea = new Run();
            ConstructionSurfaceArea = new TextBlock();
            // The Runs are added value first, then unit. That order fixes how they render, for
            // example "12.5" followed by the unit text.
            ConstructionSurfaceArea.Inlines.Add(runTxtSurfaceArea);
            ConstructionSurfaceArea.Inlines.Add(runUnitSurfaceArea);

            ConstructionSurfaceVolumeLabel = new TextBlock();
            runTxtSurfaceVolume = new Run();
            runUnitSurfaceVolume = new Run();
            ConstructionSurfaceVolume = new TextBlock();
            ConstructionSurfaceVolume.Inlines.Add(runTxtSurfaceVolume);
            ConstructionSurfaceVolume.Inlines.Add(runUnitSurfaceVolume);

            ConstructionHeightLabel = new TextBlock();
            ConstructionHeight = new TextBlock();
            ConstructionOcclusalHeightLabel = new TextBlock();
            ConstructionOcclusalHeight = new TextBlock();
            ConstructionWidthLabel = new TextBlock();
            ConstructionWidth = new TextBlock();
            ConstructionLengthLabel = new TextBlock();
            ConstructionLength = new TextBlock();
            DensityMeasurementDiameterStaticLabel = new TextBlock();
            DensityLabel = new TextBlock();

            StackPanel normalOutputPanel = new StackPanel();
            AddChildren(normalOutputPanel,
                DistanceStaticLabel,
                DistanceLabel,
                AngleStaticLabel,
                AngleLabel,
                OrthogonalDistanceToCustomPlaneStaticLabel,
                OrthogonalDistanceToCustomPlaneLabel,
                AnglePlaneStaticLabel,
                AnglePlaneLabel,
                ConstructionSurfaceAreaLabel,
                ConstructionSurfaceArea,
                ConstructionSurfaceVolumeLabel,
                ConstructionSurfaceVolume,
                ConstructionHeightLabel,
                ConstructionHeight,
                ConstructionOcclusalHeightLabel,
                ConstructionOcclusalHeight,
                ConstructionWidthLabel,
                ConstructionWidth,
                ConstructionLengthLabel,
                ConstructionLength,
                DensityMeasurementDiameterStaticLabel,
                DensityLabel);
            NormalOutputGroupBox = new GroupBox { Content = normalOutputPanel };

            // Additional information
            ViewPlaneOutputDepthZStaticLabel = new TextBlock();
            ViewPlaneOutputDepthZLabel = new TextBlock();
            ViewPlaneOutputLengthXYStaticLabel = new TextBlock();
            ViewPlaneOutputLengthXYLabel = new TextBlock();
            ViewPlaneOutputAngleOnScreenStaticLabel = new TextBlock();
            ViewPlaneOutputAngleOnScreenLabel = new TextBlock();
            ViewPlaneOutputAngleToPlaneStaticLabel = new TextBlock();
            ViewPlaneOutputAngleToPlaneLabel = new TextBlock();
            AngleXYPlaneStaticLabel = new TextBlock();
            AngleXYPlaneLabel = new TextBlock();

            CheckBoxShowMillingDiameter = new CheckBox();
            CheckBoxShowMillingDiameter.Checked += CheckBoxShowMillingDiameter_Checked;
            // The same handler serves both states, so it must read IsChecked.
            CheckBoxShowMillingDiameter.Unchecked += CheckBoxShowMillingDiameter_Checked;

            ValueSliderMillingDiameter = new ValueSlider();
            // A change of the milling diameter goes straight to OnMarkerUpdateRequested instead of
            // a handler of its own. The displayed marker is therefore rebuilt on each value
            // change.
            ValueSliderMillingDiameter.ValueChanged += OnMarkerUpdateRequested;

            TextBlockLabelMeasuredMillingRadius = new TextBlock();
            TextBlockValueMeasuredMillingDiameter = new TextBlock();

            StackPanel additionalInformationPanel = new StackPanel();
            AddChildren(additionalInformationPanel,
                ViewPlaneOutputDepthZStaticLabel,
                ViewPlaneOutputDepthZLabel,
                ViewPlaneOutputLengthXYStaticLabel,
                ViewPlaneOutputLengthXYLabel,
                ViewPlaneOutputAngleOnScreenStaticLabel,
                ViewPlaneOutputAngleOnScreenLabel,
                ViewPlaneOutputAngleToPlaneStaticLabel,
                ViewPlaneOutputAngleToPlaneLabel,
                AngleXYPlaneStaticLabel,
                AngleXYPlaneLabel,
                CheckBoxShowMillingDiameter,
                ValueSliderMillingDiameter,
                TextBlockLabelMeasuredMillingRadius,
                TextBlockValueMeasuredMillingDiameter);
            // These outputs sit inside an Expander. They stay in the tree and keep their values
            // even while the expander is collapsed.
            AdditionalInformationExpander = new Expander { Content = additionalInformationPanel };

            // Points by coordinates
            vsPlacementX = CreatePlacementSlider();
            vsPlacementY = CreatePlacementSlider();
            vsPlacementZ = CreatePlacementSlider();

            checkBoxUseTiltMatrix = new CheckBox();
            checkBoxUseTiltMatrix.Checked += checkBoxUseTiltMatrix_Checked;
            checkBoxUseTiltMatrix.Unchecked += checkBoxUseTiltMatrix_Checked;

            grdDefinePointsByCoordinates = new Grid();
            // AddRows gives each of the four elements its own auto-sized row, in order, so X is in
            // row 0 and the tilt check box in row 3.
            AddRows(grdDefinePointsByCoordinates, vsPlacementX, vsPlacementY, vsPlacementZ, checkBoxUseTiltMatrix);

            // Surface angle
            vsPlacementXSurfaceAngle = new ValueSlider();
            // These sliders share vsPlacementXYZ_ValueChanged with the coordinate sliders. They do
            // not get the MouseEnter and focus handlers that CreatePlacementSlider attaches.
            vsPlacementXSurfaceAngle.ValueChanged += vsPlacementXYZ_ValueChanged;
            vsPlacementYSurfaceAngle = new ValueSlider();
            vsPlacementYSurfaceAngle.ValueChanged += vsPlacementXYZ_ValueChanged;
            vsPlacementZSurfaceAngle = new ValueSlider();
            vsPlacementZSurfaceAngle.ValueChanged += vsPlacementXYZ_ValueChanged;

            // The three text boxes get no handlers. Their text is only taken up when something
            // reads it, for example a click on btnApplyAngleDirection.
            tbX = new TextBox();
            tbY = new TextBox();
            tbZ = new TextBox();

            btnApplyAngleDirection = new Button();
            btnApplyAngleDirection.Click += btnApplyAngleDirection_Click;

            btnSurfaceAngleUseViewDirectionAsNewAxis = new Button();
            btnSurfaceAngleUseViewDirectionAsNewAxis.Click += btnSurfaceAngleUseViewDirectionAsNewAxis_Click;

            vsNormalRadius = new ValueSlider();
            // The normal-radius slider also reports to vsPlacementXYZ_ValueChanged, so that
            // handler receives changes from seven sliders in total.
            vsNormalRadius.ValueChanged += vsPlacementXYZ_ValueChanged;

            cbNormalRadius = new CheckBox();
            cbNormalRadius.Checked += cbNormalRadius_Checked;
            cbNormalRadius.Unchecked += cbNormalRadius_Unchecked;

            cbOcclusalParts = new ComboBox();
            cbOcclusalParts.SelectionChanged += cbOcclusalParts_SelectionChanged;

            chbOcclusalParts = new CheckBox();
            chbOcclusalParts.Checked += chbOcclusalParts_UnOrChecked;
            chbOcclusalParts.Unchecked += chbOcclusalParts_UnOrChecked;

            InvertAngleDirectionIcon = new Image();

            grdSurfaceAngle = new Grid();
            // Thirteen elements go into thirteen auto rows, rows 0 to 12. The single-column grid
            // stacks them vertically like a StackPanel.
            AddRows(grdSurfaceAngle,
                vsPlacementXSurfaceAngle,
                vsPlacementYSurfaceAngle,
                vsPlacementZSurfaceAngle,
                tbX,
                tbY,
                tbZ,
                btnApplyAngleDirection,
                btnSurfaceAngleUseViewDirectionAsNewAxis,
                vsNormalRadius,
                cbNormalRadius,
                cbOcclusalParts,
                chbOcclusalParts,
                InvertAngleDirectionIcon);
            gbSurfaceAngle = new GroupBox { Content = grdSurfaceAngle };
            // As with StartToothPartGroupBox, this catches bubbling TargetUpdated events from
            // bindings inside grdSurfaceAngle that opt in with NotifyOnTargetUpdated.
            gbSurfaceAngle.TargetUpdated += gbSurfaceAngle_TargetUpdated;

            buttonDebugMinThicknessMarkerMeasurement = new Button();
            buttonDebugMinThicknessMarkerMeasurement.Click += buttonDebugMinThicknessMarkerMeasurement_Click;

            // Object size mode
            cbiOnlyThisObject = new ComboBoxItem();
            cbiAllSimilarParts = new ComboBoxItem();
            cbiAllRestorationParts = new ComboBoxItem();
            cbiPartsOfSameType = new ComboBoxItem();
            cbObjectSizeMode = new ComboBox();
            // The items are added in this order, so SelectedIndex 0 to 3 maps to
            // cbiOnlyThisObject, cbiAllSimilarParts, cbiAllRestorationParts and
            // cbiPartsOfSameType. No selection is set here, so SelectedIndex stays -1 until
            // something assigns it.
            cbObjectSizeMode.Items.Add(cbiOnlyThisObject);
            cbObjectSizeMode.Items.Add(cbiAllSimilarParts);
            cbObjectSizeMode.Items.Add(cbiAllRestorationParts);
            cbObjectSizeMode.Items.Add(cbiPartsOfSameType);
            cbObjectSizeMode.SelectionChanged += cbObjectSizeMode_SelectionChanged;

            // Annotation
            Annotation = new Image();
            CreateAnnotation = new Button { Content = Annotation };
            CreateAnnotation.Click += CreateAnnotation_Click;

            OptionsStackPanel = new StackPanel();
            // Every element here is placed exactly once. WPF refuses to add an element that
            // already has a visual parent, so reusing one of these in a second panel would throw.
            AddChildren(OptionsStackPanel,
                SetPointButtonsDescriptionLabel,
                PointSetButtonStackPanel,
                InfoPanel,
                ViewerOptionsGroupBox,
                NormalOutputGroupBox,
                AdditionalInformationExpander,
                grdDefinePointsByCoordinates,
                gbSurfaceAngle,
                buttonDebugMinThicknessMarkerMeasurement,
                cbObjectSizeMode,
                CreateAnnotation);

            StackPanel rootPanel = new StackPanel();
            AddChildren(rootPanel, ModeStackPanel, OptionsStackPanel);
            // Content is assigned last, so the whole tree is already built when it is attached.
            // The implicit RadioButton style in Resources then applies as the buttons enter the
            // control's tree.
            Content = rootPanel;
        }

        /// <summary>
        /// Creates one coordinate slider with four handlers attached: value changes, mouse entry,
        /// logical focus and keyboard focus. vsPlacementX, vsPlacementY and vsPlacementZ are all
        /// made here, so all three report to the same handlers.
        /// </summary>
        private ValueSlider CreatePlacementSlider()
        {
            ValueSlider slider = new ValueSlider();
            slider.ValueChanged += vsPlacementXYZ_ValueChanged;
            slider.MouseEnter += vsPlacementXYZ_MouseEnter;
            slider.GotFocus += vsPlacementXYZ_GotFocus;
            slider.GotKeyboardFocus += vsPlacementXYZ_GotKeyboardFocus;
            return slider;
        }

        /// <summary>
        /// Adds the elements in argument order. A panel's children render in that order, so
        /// argument order is layout order. An empty argument list adds nothing.
        /// </summary>
        private static void AddChildren(Panel _panel, params UIElement[] _children)
        {
            foreach (UIElement child in _children)
                _panel.Children.Add(child);
        }

        /// <summary>
        /// Adds one auto-height row per element and puts the element into it. Existing rows are
        /// kept, so a second call appends after them instead of starting again at row 0.
        /// </summary>
        private static void AddRows(Grid _grid, params UIElement[] _children)
        {
            foreach (UIElement child in _children)
            {
                _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The row index is taken after the new row is added. With a grid that already has
                // 2 rows, the third element gets Count 3 minus 1, which is row 2.
                Grid.SetRow(child, _grid.RowDefinitions.Count - 1);
                _grid.Children.Add(child);
            }
        }

        #endregion
    }
}
