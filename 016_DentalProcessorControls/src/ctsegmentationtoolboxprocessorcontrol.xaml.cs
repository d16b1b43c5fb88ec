/*
 * A WPF tool panel for painting a CT segmentation mask. Mouse and key events from the main scene
 * and from the secondary scene of each open implant planning view are turned into brush or eraser
 * strokes, and the mask itself is changed through a CTSegmentationToolBoxProcessor. Setup must run
 * first, because it creates that processor and stores the jaw, scene and async helper. Activate
 * and Deactivate then subscribe and unsubscribe the event handlers. A drag is bracketed by
 * StartNewDraw and FinishDraw, and a preview circle of the brush radius follows the cursor in the
 * secondary views. Every mask change redraws all scenes and raises the bubbling
 * SegmentationBrushUpdated event.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für ctsegmentationtoolboxprocessorcontrol.xaml
    /// </summary>
    public partial class CTSegmentationToolBoxProcessorControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Routed event that is raised when this control changes the segmentation
        /// </summary>
        public static readonly RoutedEvent SegmentationBrushUpdatedEvent = EventManager.RegisterRoutedEvent
        (
            "SegmentationBrushUpdated",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(CTSegmentationToolBoxProcessorControl)
        );


        /// <summary>
        /// Routed event that is raised when this control changes the segmentation
        /// </summary>
        public event RoutedEventHandler SegmentationBrushUpdated
        {
            // Handlers are stored through UIElement's routed handler store. The event is raised
            // from ClearSegmentation and UpdateAfterMaskChange, and because it bubbles, any
            // containing element can react to mask edits.
            add { AddHandler(SegmentationBrushUpdatedEvent, value); }
            remove { RemoveHandler(SegmentationBrushUpdatedEvent, value); }
        }

        /// <summary>
        /// Tag for the preview circles drawn on the secondary canvases, so that ClearAllWithTag
        /// removes only those circles and nothing else on the canvas.
        /// </summary>
        private const int PreviewCircleTag = 36;

        private Jaw _jaw;
        private Scene _scene;
        private DicomScan _dicomScan;
        /// <summary>
        /// Does all mask editing, undo and meshing. It is null until Setup runs, so most members
        /// here require Setup to have been called.
        /// </summary>
        private CTSegmentationToolBoxProcessor _ctSegmentationToolBoxHelper;
        private BoxObject m_currentROIObject;
        /// <summary>
        /// World position of the last brush stamp. It is NaN until the first mouse down, and the
        /// drag handler uses it to space out stamps.
        /// </summary>
        private Vec3 m_LastClickPosition = Vec3.NaN;
        private float _intensityValue;
        /// <summary>
        /// Taken from the processor in Setup and used to run morphological operations off the UI
        /// thread while marking the processor as running.
        /// </summary>
        private AsyncAwaitHelper asyncHelper;
        BrushMode _currentBrushMode;
        private bool _isInternalBuild = false;
        /// <summary>
        /// The hosting processor view. RegisterHotkeys casts it to ProcessorViewBase, and Activate
        /// and Deactivate cast it to UIElement to attach the mouse-enter handler.
        /// </summary>
        private IProcessorControl _control;

        public bool IsInternalBuild
        {
            // Set from the debugMode argument of Setup.
            get => _isInternalBuild;
            set
            {
                _isInternalBuild = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Symmetric map between each brush and its eraser, so a forward lookup toggles either way.
        /// Threshold maps to Eraser and Eraser maps back to Threshold. Shift handling, IsBrushMode
        /// and the brush selection button all rely on both directions being present.
        /// </summary>
        protected static Dictionary<BrushMode, BrushMode> CorrespondingBrushEraser = new()
        {
            {BrushMode.Bilateral, BrushMode.BilateralEraser},
            {BrushMode.Threshold, BrushMode.Eraser},
            {BrushMode.BilateralEraser, BrushMode.Bilateral},
            {BrushMode.Eraser, BrushMode.Threshold},
        };

        public string IntensityValueString
        {
            get
            {
                // NaN or infinity, for example when no sample could be taken, is shown as the
                // translated "not available" text instead of a number.
                if (float.IsNaN(_intensityValue) || float.IsInfinity(_intensityValue))
                {
                    return ConfigBase.Translation["DentalProcessors.CTSegmentationToolBoxProcessorControl.Intensity.NotAvailable"];
                }

                // Formatted with the current culture's float format.
                return _intensityValue.ToString();
            }
        }

        /// <summary>
        /// Write-only property. The UI binds to IntensityValueString, so the change notification is
        /// raised for that property and not for this one.
        /// </summary>
        public float IntensityValue
        {
            set
            {
                _intensityValue = value;
                RaisePropertyChanged(nameof(IntensityValueString));
            }
        }

        /// <summary>
        /// Undo is offered once the processor reports a nonzero segmentation timestamp. The value
        /// is false before Setup, while the processor is still null.
        /// </summary>
        public bool UndoStepsAvailable => _ctSegmentationToolBoxHelper != null && _ctSegmentationToolBoxHelper.GetSegmentationTimeStamp() != 0;

        public CTSegmentationToolBoxProcessorControl()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public DicomScan DicomObject
        {
            get
            {
                // Null when there is no jaw or no scan list. ElementAt(0) throws if the list
                // exists but is empty. Brush, InsertSphereAtPosition and
                // CreateMeshFromSegmentation dereference this value without a check.
                return _jaw?.DicomHeadScans?.ElementAt(0);
            }
        }

        public BrushMode CurrentBrushMode
        {
            get
            {
                return _currentBrushMode;
            }
            set
            {
                // The dependent properties are computed from this field, so each of them is
                // notified here as well, or the bound panels would not switch.
                _currentBrushMode = value;
                RaisePropertyChanged(nameof(CurrentBrushMode));
                RaisePropertyChanged(nameof(IsBrushMode));
                RaisePropertyChanged(nameof(ShowBilateralSettings));
                RaisePropertyChanged(nameof(ShowThresholdSettings));
            }
        }
        
        public bool ShowBilateralSettings => (CurrentBrushMode == BrushMode.Bilateral || CurrentBrushMode == BrushMode.BilateralEraser);
        public bool ShowThresholdSettings => (IsBrushMode && (CurrentBrushMode == BrushMode.Threshold));

        /// <summary>
        /// True only for the two painting modes. Both eraser modes count as "not brush".
        /// </summary>
        public bool IsBrushMode
        {
            get => (CurrentBrushMode == BrushMode.Bilateral || CurrentBrushMode == BrushMode.Threshold);
            set
            {
                // Setting the current state again is a no-op, so a binding echo cannot flip the
                // mode to its counterpart.
                if (value == IsBrushMode)
                {
                    return;
                }

                if (value)
                {
                    // Reverse lookup: finds the key whose eraser is the current mode. For example,
                    // BilateralEraser gives Bilateral.
                    CurrentBrushMode = CorrespondingBrushEraser.FirstOrDefault(x => x.Value == CurrentBrushMode).Key;
                }
                else
                {
                    // Forward lookup to the eraser. The current mode is Bilateral or Threshold
                    // here, because IsBrushMode was true, so the key always exists.
                    CurrentBrushMode = CorrespondingBrushEraser[CurrentBrushMode];
                }
            }
        }

        /// <summary>
        /// Mode that was active before Shift was pressed. It is non-null only while Shift holds the
        /// temporary counterpart mode.
        /// </summary>
        private BrushMode? ShiftedBrushMode { get; set; }

        bool _isShowSegmentationMask = true;
        public bool IsShowSegmentationMask
        {
            get
            {
                return _isShowSegmentationMask;
            }
            set
            {
                // Returning on an unchanged value keeps the helper's transparency call and the
                // notification to real changes only.
                if (value == _isShowSegmentationMask)
                {
                    return;
                }

                _isShowSegmentationMask = value;
                ShowHideSegmentationMask(_isShowSegmentationMask);

                RaisePropertyChanged(nameof(IsShowSegmentationMask));
            }
        }

        /// <summary>
        /// Must be called before Activate. It builds the toolbox processor for the given tooth part
        /// type and caches everything the handlers need from the processor.
        /// </summary>
        public void Setup(IProcessorControl control, DicomSegmentationProcessorBase processor, ToothPartType tptToSegment, bool brushUpToAscending = false, bool debugMode = false)
        {
            IsInternalBuild = debugMode;

            this._ctSegmentationToolBoxHelper = new CTSegmentationToolBoxProcessor(processor, tptToSegment, brushUpToAscending);
            this._control = control;
            _jaw = processor.GetJaw();
            _dicomScan = _jaw?.DicomHeadScans[0];
            _scene = processor.GetScene();
            asyncHelper = processor.AsyncAwaitHelperThatIsResponsibleForCurrentProcessorRun;

            // The threshold range spans the full value window of the first head scan. It falls
            // back to -100000 to 100000 when there is no jaw or scan.
            ThresholdSlider.AbsoluteMin = (_jaw?.DicomHeadScans.FirstOrDefault()?.LoadedSeries.FullRangeWindow.Min) ?? -100000;
            ThresholdSlider.AbsoluteMax = (_jaw?.DicomHeadScans.FirstOrDefault()?.LoadedSeries.FullRangeWindow.Max) ?? 100000;

            RegisterHotkeys();

            ((UIElement)control).MouseEnter -= UIElement_OnMouseEnter;
            ((UIElement)control).MouseEnter += UIElement_OnMouseEnter;
        }

        /// <summary>
        /// Each painting button shares its digit key with its eraser: D1 for bilateral and D2 for
        /// threshold. D3 toggles mask visibility, and unlike the other keys it may also uncheck its
        /// toggle button.
        /// </summary>
        private void RegisterHotkeys()
        {
            // Without a hosting view there is nowhere to register the hotkeys.
            if(_control == null)
            {
                return;
            }

            var view = (ProcessorViewBase)_control;

            view.RegisterHotkey(new HotkeyDefinition() { Key = Key.D1, TargetControl = BilateralButton });
            view.RegisterHotkey(new HotkeyDefinition() { Key = Key.D2, TargetControl = ThresholdButton });
            view.RegisterHotkey(new HotkeyDefinition() { Key = Key.D1, TargetControl = BilateralEraserButton });
            view.RegisterHotkey(new HotkeyDefinition() { Key = Key.D2, TargetControl = EraserButton });

            view.RegisterHotkey(new HotkeyDefinition() { Key = Key.D3, TargetControl = ShowHideSegmentationMaskButton, ToggleButtonAllowUncheckByHotkey = true });
        }

        public void Activate()
        {
            // Deactivate runs first, so calling Activate twice does not attach the handlers twice.
            Deactivate();

            if (_scene == null)
            {
                return;
            }

            // Views that are already open are wired now. Views opened later are wired through
            // OpenImplantPlanningViewEvent, which is subscribed below.
            ImplantPlanningHelper.OpenedImplantPlanningViews.ForEach(ipv => { InitSecView(ipv); });

            _scene.OnMouseDownObject += DicomCTSegmentationProcessorControl_OnMouseDownObject;
            _scene.OnMouseUpObject += DicomCTSegmentationProcessorControl_OnMouseUpObject;
            _scene.OnViewerKeyDown += SceneOnKeyDown;
            _scene.OnViewerKeyUp += SceneOnKeyUp;
            _scene.MouseMove += SceneOnMouseMove;

            ((UIElement)_control).MouseEnter += UIElement_OnMouseEnter;

            // Hands the radius slider to the scene as its mouse-wheel shift slider. Deactivate
            // clears it again.
            _scene.MouseWheelShiftSlider = RadiusSlider;

            ImplantPlanningHelper.OpenImplantPlanningViewEvent += OnOpenImplantPlanningView;
            ImplantPlanningHelper.CloseImplantPlanningViewEvent += OnCloseImplantPlanningView;

            // A radius change redraws the preview circle at the new size.
            RadiusSlider.ValueChanged += CTSegmentationToolBoxProcessorControl_SliderValueChanged;
        }

        /// <summary>
        /// Moving over the main scene removes any preview circle left in the secondary views. Only
        /// the secondary scenes draw the circle.
        /// </summary>
        private void SceneOnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ClearPreviewCircle();
        }

        /// <summary>
        /// Does nothing when Setup never supplied a scene, which mirrors the early return in
        /// Activate.
        /// </summary>
        public void Deactivate()
        {
            if (_scene != null)
            {
                ImplantPlanningHelper.OpenedImplantPlanningViews.ForEach(ipv => { CleanupSecView(ipv); });

                _scene.OnMouseDownObject -= DicomCTSegmentationProcessorControl_OnMouseDownObject;
                _scene.OnMouseUpObject -= DicomCTSegmentationProcessorControl_OnMouseUpObject;
                _scene.OnViewerKeyDown -= SceneOnKeyDown;
                _scene.OnViewerKeyUp -= SceneOnKeyUp;

                ((UIElement)_control).MouseEnter -= UIElement_OnMouseEnter;

                _scene.MouseWheelShiftSlider = null;

                ImplantPlanningHelper.OpenImplantPlanningViewEvent -= OnOpenImplantPlanningView;
                ImplantPlanningHelper.CloseImplantPlanningViewEvent -= OnCloseImplantPlanningView;

                RadiusSlider.ValueChanged -= CTSegmentationToolBoxProcessorControl_SliderValueChanged;
            }
        }

        /// <summary>
        /// Clearing bypasses UpdateAfterMaskChange, so only the routed event is raised. No redraw
        /// or undo notification happens here.
        /// </summary>
        public void ClearSegmentation()
        {
            this._ctSegmentationToolBoxHelper.ClearSegmentation();

            RaiseEvent(new RoutedEventArgs(SegmentationBrushUpdatedEvent));
        }


        public void OnOpenImplantPlanningView(object sender, ImplantPlanningEventArgs eventArgs)
        {
            InitSecView(eventArgs.ipv);
        }

        /// <summary>
        /// Each handler is removed before it is added. Because both Activate and
        /// OnOpenImplantPlanningView call this method, a view never ends up with a handler twice.
        /// Mouse move and leave are handled only on secondary scenes, where the preview and drag
        /// painting happen.
        /// </summary>
        public void InitSecView(ImplantPlanningView ipv)
        {
            var sceneSec = ipv.SceneSecondary;

            sceneSec.OnMouseDownObject -= this.DicomCTSegmentationProcessorControl_OnMouseDownObject;
            sceneSec.OnMouseDownObject += this.DicomCTSegmentationProcessorControl_OnMouseDownObject;

            sceneSec.OnMouseUpObject -= this.DicomCTSegmentationProcessorControl_OnMouseUpObject;
            sceneSec.OnMouseUpObject += this.DicomCTSegmentationProcessorControl_OnMouseUpObject;

            sceneSec.OnMouseMoveOverObject -= this.DicomToothSegmentationProcessorControl_OnMouseMoveObject;
            sceneSec.OnMouseMoveOverObject += this.DicomToothSegmentationProcessorControl_OnMouseMoveObject;
            sceneSec.OnMouseLeaveObject -= this.SceneOnOnMouseLeaveObject;
            sceneSec.OnMouseLeaveObject += this.SceneOnOnMouseLeaveObject;

            sceneSec.OnViewerKeyUp -= SceneOnKeyUp;
            sceneSec.OnViewerKeyUp += SceneOnKeyUp;
            sceneSec.OnViewerKeyDown -= SceneOnKeyDown;
            sceneSec.OnViewerKeyDown += SceneOnKeyDown;

            sceneSec.MouseWheelShiftSlider = RadiusSlider;

            // Turns off the view's mouse-wheel brightness and contrast change while the tool is
            // active. CleanupSecView turns it back on.
            ipv.DisableMouseWheelBrigthnessContrastModification = true;
        }

        public void CleanupSecView(ImplantPlanningView ipv)
        {
            var sceneSec = ipv.SceneSecondary;

            sceneSec.OnMouseDownObject -= this.DicomCTSegmentationProcessorControl_OnMouseDownObject;
            sceneSec.OnMouseUpObject -= this.DicomCTSegmentationProcessorControl_OnMouseUpObject;
            sceneSec.OnMouseMoveOverObject -= this.DicomToothSegmentationProcessorControl_OnMouseMoveObject;
            sceneSec.OnMouseLeaveObject -= this.SceneOnOnMouseLeaveObject;

            sceneSec.OnViewerKeyUp -= SceneOnKeyUp;
            sceneSec.OnViewerKeyDown -= SceneOnKeyDown;

            sceneSec.MouseWheelShiftSlider = null;

            ipv.DisableMouseWheelBrigthnessContrastModification = false;
        }

        private void SceneOnOnMouseLeaveObject(ViewerMouseEventArgs argsMayBeNull)
        {
            ClearPreviewCircle();
        }

        private void SceneOnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // restore the previous brush mode when shift is released
            if (e.KeyCode != System.Windows.Forms.Keys.ShiftKey)
            {
                // Only Shift matters. Other keys are ignored.
                return;
            }
          
            if (ShiftedBrushMode.HasValue)
            {
                CurrentBrushMode = ShiftedBrushMode.Value;
                ShiftedBrushMode = null;
            }
        }

        private void SceneOnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode != System.Windows.Forms.Keys.ShiftKey)
            {
                return;
            }

            // Only modes with a counterpart in the map can be swapped.
            if (!CorrespondingBrushEraser.ContainsKey(CurrentBrushMode))
            {
                return;
            }

            // Holding Shift repeats KeyDown events. This guard keeps a repeated event from
            // swapping the mode back to the original one. For example, Threshold with Shift
            // pressed becomes Eraser and ShiftedBrushMode stores Threshold. Releasing Shift
            // restores Threshold.
            if (ShiftedBrushMode.HasValue)
            {
                return;
            }
            
            ShiftedBrushMode = CurrentBrushMode;
            CurrentBrushMode = CorrespondingBrushEraser[CurrentBrushMode];
        }


        public void OnCloseImplantPlanningView(object sender, ImplantPlanningEventArgs eventArgs)
        {
            // Tolerates a close notification that carries no view.
            if ((eventArgs == null) || (eventArgs.ipv == null))
            {
                return;
            }
            var sceneSec = eventArgs.ipv.SceneSecondary;

            sceneSec.OnMouseDownObject -= this.DicomCTSegmentationProcessorControl_OnMouseDownObject;

            sceneSec.OnViewerKeyUp -= SceneOnKeyUp;
            sceneSec.OnViewerKeyDown -= SceneOnKeyDown;

            sceneSec.MouseWheelShiftSlider = null;
        }


        public void ClearSegmentationButton_OnClick(object sender, RoutedEventArgs e)
        {
            ClearSegmentation();
        }


        /// <summary>
        /// returns ToSmall, if minimum triangle count not reached
        /// </summary>
        public CTSegmentationToolBoxProcessor.Result CreateMeshFromSegmentation(ToothPart tp, AsyncOperationWatchDog watchDog, List<Tooth> teeth, int minimumMeshTriangleCount, OBox3 bbox = default)
        {
            // An empty box means that no box was given, and the whole scan's bounding box is used
            // instead.
            OBox3 useBBox = bbox.IsEmpty ? DicomObject.BoundingBoxO : bbox;
            var res = _ctSegmentationToolBoxHelper.AddSegmentationMeshToScene(tp, watchDog, teeth, useBBox, minimumMeshTriangleCount);

            // When the mesh stays under minimumMeshTriangleCount, the user is told and the ToSmall
            // result is still returned to the caller.
            if (res == CTSegmentationToolBoxProcessor.Result.ToSmall)
            {
                MultiMessageBoxMoveable.Show(
                    ConfigBase.Translation["DentalProcessors.CTSegmentationToolBoxProcessorControl.TooSmall.Title"],
                    ConfigBase.Translation["DentalProcessors.CTSegmentationToolBoxProcessorControl.TooSmall.Description"],
                    null,
                    ConfigBase.Translation["DentalProcessors.CTSegmentationToolBoxProcessorControl.TooSmall.Ok"]);
            }

            // The scene is redrawn for every result, so a newly added mesh becomes visible.
            _scene.EnforceDrawSoon();
            return res;
        }

        #region UI

        /// <summary>
        /// When the radius changes, each view with the cursor over its cut texture gets a fresh
        /// preview circle at the new radius. InsertSphereAtPosition draws into every open view, not
        /// only the view being hovered.
        /// </summary>
        public void CTSegmentationToolBoxProcessorControl_SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            foreach (var ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                ObjectPartInfo clickedOn = ipv.SceneSecondary.FindObjectUnderCursor(ipv.CutTextureObject);
                if (clickedOn != null)
                {
                    ClearPreviewCircle();
                    InsertSphereAtPosition(clickedOn.LocationGlobal);
                }
            }
            // A separate pass requests the redraw after all circles have been replaced.
            foreach (var ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                ipv.SceneSecondary.EnforceDrawSoon();
            }
        }

        private void DicomToothSegmentationProcessorControl_OnMouseMoveObject(ViewerMouseEventArgs argsMayBeNull)
        {
            ClearPreviewCircle();

            // A null event or a miss gives NaN, which is then rejected by the check below.
            Vec3 loc = argsMayBeNull?.ObjectPartInfo?.LocationGlobal ?? Vec3.NaN;

            if (loc == Vec3.NaN || !IsVisible)
            {
                return;
            }

            // The grey value at the cursor is read in voxel space, after converting the world
            // position with MatrixFromWorld, and is shown as the intensity readout.
            IntensityValue = DicomObject.GetAverageDensityGreyValue(DicomObject.MatrixFromWorld * loc, 0.1f);
            InsertSphereAtPosition(loc);

            // Without the left button this is only hover: the intensity readout and the preview,
            // but no painting.
            if(argsMayBeNull != null && argsMayBeNull.Button != MouseButtonsDCM.MB_Left)
            {
                return;
            }

            // Stamps are spaced out. A new stamp is placed only after the cursor has moved more
            // than 0.5 world units from the last one. For example, moves of 0.3 and then another
            // 0.3 stamp at the second point only.
            if (m_LastClickPosition.distanceTo(loc) > 0.5)
            {
                Brush(loc);
                UpdateAfterBrush(loc);
            }
        }

        /// <summary>
        /// Ends the stroke that DicomCTSegmentationProcessorControl_OnMouseDownObject started.
        /// Events other than a left-button release on an object, and events while the panel is
        /// hidden, are ignored.
        /// </summary>
        private void DicomCTSegmentationProcessorControl_OnMouseUpObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if ((argsMayBeNull == null) || (argsMayBeNull.ObjectPartInfo?.LocationGlobal == null) || (argsMayBeNull.Button != MouseButtonsDCM.MB_Left) || !IsVisible)
            {
                return;
            }

            Vec3 loc = argsMayBeNull.ObjectPartInfo.LocationGlobal;

            _ctSegmentationToolBoxHelper.FinishDraw();
            UpdateAfterBrush(loc);

        }

        private void DicomCTSegmentationProcessorControl_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if ((argsMayBeNull == null) || (argsMayBeNull.ObjectPartInfo?.LocationGlobal == null) || (argsMayBeNull.Button != MouseButtonsDCM.MB_Left) || !IsVisible)
            {
                return;
            }

            Vec3 loc = argsMayBeNull.ObjectPartInfo.LocationGlobal;

            // Opens a new stroke before the first stamp. Brush calls during the drag join it until
            // FinishDraw on mouse up.
            _ctSegmentationToolBoxHelper.StartNewDraw();

            Brush(loc);
            UpdateAfterBrush(loc);
        }

        private void Brush(Vec3 location)
        {
            // Positions outside the scan volume are not painted. Callers still record the position
            // and refresh.
            if (!DicomObject.BoundingBoxO.Contains(location))
            {
                return;
            }

            switch (CurrentBrushMode)
            {
                case BrushMode.Bilateral:
                    {
                        BrushAtLocationBilateral(location, false);
                        break;
                    }
                case BrushMode.Threshold:
                    {
                        BrushAtLocationThreshold(location);
                    }
                    break;
                case BrushMode.Eraser:
                    {
                        BrushAtLocationEraser(location);
                    }
                    break;
                case BrushMode.BilateralEraser:
                    {
                        BrushAtLocationBilateralEraser(location);
                    }
                    break;
            }

            
        }

        private void UpdateAfterBrush(Vec3 location)
        {
            // The position is recorded even when Brush skipped it as out of bounds, so the next
            // drag stamp is measured from here.
            m_LastClickPosition = location;
            UpdateAfterMaskChange();
        }

        private void UpdateAfterMaskChange()
        {
            // Any edit makes the mask visible again, so the change can be seen.
            IsShowSegmentationMask = true;

            _scene.EnforceDrawSoon();
            ImplantPlanningHelper.OpenedImplantPlanningViews.ForEach(ipv => { ipv.SceneSecondary.EnforceDrawSoon(); });

            RaisePropertyChanged(nameof(UndoStepsAvailable));

            RaiseEvent(new RoutedEventArgs(SegmentationBrushUpdatedEvent));
        }

        private void BrushAtLocationBilateral(Vec3 location, bool usePreviousIntensityReference)
        {
            // The bilateral brush defaults to radius 1 when the slider has no value. Brush always
            // passes false for usePreviousIntensityReference.
            this._ctSegmentationToolBoxHelper.BrushAtLocationBilateral(location, RadiusSlider.Value ?? 1, 300, usePreviousIntensityReference, GetSensitivityValue());
        }

        private void BrushAtLocationThreshold(Vec3 location)
        {
            this._ctSegmentationToolBoxHelper.BrushAtLocationThreshold(location, RadiusSlider.Value ?? 1, ThresholdSlider.LowerValue, ThresholdSlider.UpperValue);
        }

        private void BrushAtLocationEraser(Vec3 location)
        {
            this._ctSegmentationToolBoxHelper.BrushAtLocationEraser(location, RadiusSlider.Value ?? 1);
        }

        private void BrushAtLocationBilateralEraser(Vec3 location)
        {
            this._ctSegmentationToolBoxHelper.BrushAtLocationBilateralEraser(location, RadiusSlider.Value ?? 1, GetSensitivityValue());
        }

        /// <summary>
        /// Inverts the difference slider: 0 or null gives 1000, 1 gives 1, and 0.5 gives 500.5.
        /// </summary>
        private double GetSensitivityValue()
        {
            return 1000 - (MaxDifferenceSlider.Value ?? 0) * 999.0;
        }

        /// <summary>
        /// Draws a circle, not a sphere, on each secondary canvas, facing that view's direction and
        /// with line width 2. It is tagged so that ClearPreviewCircle can remove it. The radius
        /// defaults to 5 here, while the brushes default to 1.
        /// </summary>
        private void InsertSphereAtPosition(Vec3 pos_)
        {
            if (!DicomObject.BoundingBoxO.Contains(pos_))
            {
                return;
            }

            foreach (ImplantPlanningView ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                ipv.SceneSecondaryCanvas.SetTag(PreviewCircleTag);
                ipv.SceneSecondaryCanvas.AddCircle(pos_, ipv.SceneSecondary.ViewDirection, (float)(RadiusSlider.Value ?? 5), DentalData.Config.ColorParams.GetColor("CTSegmentationToolBoxSecondaryViewPreviewColor"), 2f);
            }
        }

        private void ClearPreviewCircle()
        {
            foreach (ImplantPlanningView ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                ClearPreviewCircleInImplantPlanningView(ipv);
            }
        }

        private void ClearPreviewCircleInImplantPlanningView(ImplantPlanningView ipv)
        {
            // Views without a secondary canvas are skipped.
            if ((ipv != null) && (ipv.SceneSecondaryCanvas != null))
            {
                ipv.SceneSecondaryCanvas.ClearAllWithTag(PreviewCircleTag);
            }
        }
        
        private async Task RunMorphologicalClosing()
        {
            try
            {
                // The radius is read on the UI thread before the work moves off it, and the cast
                // truncates the value. For example, 3.7 becomes 3.
                int radius = (int)(morphKernelRadius.Value ?? 5);
                // Marks the processor as running only for the duration of the closing. Disposal
                // clears the mark even if the work throws.
                using (this.asyncHelper.CreateTemporarySetRunning())
                {
                    await this.asyncHelper.callFuncAsync(() =>
                    {
                        this._ctSegmentationToolBoxHelper.MorhologicalClosing(radius);
                    });
                                
                    RaisePropertyChanged(nameof(this.UndoStepsAvailable));
                }
            }
            catch (UserBreakException e)
            {
                // Cancellation and other failures are both only traced. The task completes
                // normally, so awaiting callers continue.
                Trace.WriteLine(e);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }
        
        private async Task RunMorphologicalOpening()
        {
            try
            {
                // Same pattern as closing: the radius is read on the UI thread and truncated, and
                // the work runs while the processor is marked as running.
                int radius = (int)(morphKernelRadius.Value ?? 5);
                using (this.asyncHelper.CreateTemporarySetRunning())
                {
                    await this.asyncHelper.callFuncAsync(() =>
                    {
                        this._ctSegmentationToolBoxHelper.MorhologicalOpening(radius);
                    });
                                
                    RaisePropertyChanged(nameof(this.UndoStepsAvailable));
                }
            }
            catch (UserBreakException e)
            {
                Trace.WriteLine(e);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }
        
        private void ShowHideSegmentationMask(bool show_)
        {
            // A visible mask is drawn at 0.5 transparency. Hiding it sets the transparency to 0.
            this._ctSegmentationToolBoxHelper.SetMaskTransparency(show_ ? 0.5f : 0.0f);
        }
        #endregion

        private void RadiusSlider_OnValueChangeCompleted(object sender, RoutedEventArgs e)
        {
            
        }

        private void UndoLastBrush_Click(object sender, RoutedEventArgs e)
        {
            // After undo, the same refresh as a brush stroke runs, including the routed event and
            // the undo-availability update.
            _ctSegmentationToolBoxHelper.UndoLastBrush();
            UpdateAfterMaskChange();
        }

        private void DebugSaveSegmentationToNRRD_OnClick(object sender, RoutedEventArgs e)
        {
            _ctSegmentationToolBoxHelper.DebugSaveSegmentationToNRRD();
        }

        private void DebugLoadSegmentationToNRRD_OnClick(object sender, RoutedEventArgs e)
        {
            _ctSegmentationToolBoxHelper.DebugLoadSegmentationToNRRD();
        }

        
        private async void CloseHolesButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The task is awaited; its exceptions are caught and traced inside
            // RunMorphologicalClosing.
            await RunMorphologicalClosing();
            // Runs after closing finishes, including when it failed, because
            // RunMorphologicalClosing swallows its exceptions.
            UpdateAfterMaskChange();   
        }

        private void DebugMorhologicalOpening_OnClick(object sender, RoutedEventArgs e)
        {
            // The task is deliberately discarded. Exceptions are caught and traced inside
            // RunMorphologicalOpening.
            _ = RunMorphologicalOpening();
        }

        private void BrushSelectionButton_OnClicked(object sender, RoutedEventArgs e)
        {
            // Unchecked switches to the eraser of the current mode through a forward lookup.
            // Checked switches back to the brush through a reverse lookup.
            if (BrushSelectionButton.IsChecked != true)
            {
                CurrentBrushMode = CorrespondingBrushEraser[CurrentBrushMode];
                return;
            }

            CurrentBrushMode = CorrespondingBrushEraser.FirstOrDefault(x => x.Value == CurrentBrushMode).Key;
        }

        private void buttonSelectCloseHoleSize_Click(object sender, RoutedEventArgs e)
        {
            // Opens the hole-size menu directly below the close-holes button.
            selectCloseHoleSizeContextMenu.PlacementTarget = this.buttonActionCloseHoles;
            selectCloseHoleSizeContextMenu.Placement = PlacementMode.Bottom;
            selectCloseHoleSizeContextMenu.IsOpen = true;
        }

        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Without an argument, CallerMemberName supplies the calling property's name. For example,
        /// the IsInternalBuild setter notifies "IsInternalBuild".
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string pname = null)
        {
            // Copying the delegate first prevents a null invocation if the last handler is removed
            // between the check and the call.
            var e = PropertyChanged;
            if (e != null)
            {
                e.Invoke(this, new PropertyChangedEventArgs(pname));
            }
        }

        #endregion

        private void ThresholdSlider_OnRangeChanged(object sender, double rmin, double rmax)
        {
            
        }

        /// <summary>
        /// When the pointer enters the processor panel, the preview circle is removed so it does
        /// not linger in the secondary views.
        /// </summary>
        private void UIElement_OnMouseEnter(object sender, MouseEventArgs e)
        {
            ClearPreviewCircle();
        }
    }
}
