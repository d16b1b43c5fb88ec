/*
 * Drives virtual gingiva generation and freeform gingiva editing for the smile design view, as a
 * WPF user control that the host activates and deactivates. Activate checks which jaws carry tooth
 * parts to pick the upper or lower mode, and it fills the thickness sliders from tooth parameters.
 * The generate command captures the slider values and starts a 100 ms dispatcher timer that turns
 * watchdog step counts into progress. It then runs each selected jaw in turn: a scaled plane patch
 * is placed beyond the teeth as a waxup bottom, and VirtualWaxUpBaseProcessor builds the gingiva
 * from it and the teeth. Cancelling reaches the shared token, the watchdog and the processor
 * together. Freeforming launches whichever of three freeform processors applies, tracks its
 * hosting window and reports through the bindable Started/Completed/Canceled commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DentalConfig;
using DentalData;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using DentalBaseDotNet;
using DentalHelperLib;
using DentalGUIHelper;
using DentalProcessors;
using welnodor.Maintenance;

namespace DentalProcessorControls.SmileDesign.Views;

/// <summary>
/// Interaction logic for SmileDesignVirtualGingivaGenerator.xaml
/// </summary>
public partial class SmileDesignVirtualGingivaGenerator : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Sets up the state that is independent of the jaw; the jaw-dependent setup (mode, sliders,
    /// option subscription) waits for Activate.
    /// </summary>
    public SmileDesignVirtualGingivaGenerator()
    {
        InitializeComponent();

        // Slider visibility comes from the application settings once, at construction, and does
        // not follow later changes to that setting.
        IsSlidersVisible = DentalData.Config.ApplicationSettings.SmileDesignEnableGingivaGenerationSliders;
        IsFreeformingGingiva = false;

        // This timer only refreshes the progress value; Deactivate drops it and Activate creates a
        // new one, so Activate must run again before another generation.
        GenerateGingivaTimer = new DispatcherTimerWithStopEvent();
        GenerateGingivaTimer.Tick += GingivaGenerationTimerTick;
        GenerateGingivaTimer.OnStop += GingivaGenerationTimerOnStop;

        IsProgressBarVisible = false;
        // Generation is offered only while no ortho-plan gingiva processor is applicable; each
        // CanExecute query builds and disposes a throwaway processor to check this.
        GenerateGingivaCommand = new RelayCommand(async _ => await OnGenerateGingivaAsync(), _ => !GetOrthoGingivaAvailable());
        // Removal needs an applicable virtual waxup base processor and, as for generation, no
        // applicable ortho-plan gingiva processor.
        RemoveGingivaCommand = new RelayCommand(param => OnRemoveGingiva(), _ => GetVirtualGingivaAvailable() && !GetOrthoGingivaAvailable());
        CancelGingivaGenerationCommand = new RelayCommand(param => CancelGingivaGeneration());
        StartGingivaFreeformingCommand = new RelayCommand(param => StartGingivaFreeforming());
    }

    #region dependency properties
    /// <summary>
    /// The five command properties below let the host react to the start, end and cancel of
    /// generation and to the start and end of freeforming; a null command is skipped by the
    /// ?.Execute calls.
    /// </summary>
    public static readonly DependencyProperty StartedGingivaGenerationCommandProperty = DependencyProperty.Register(
        "StartedGingivaGenerationCommand", typeof(ICommand), typeof(SmileDesignVirtualGingivaGenerator), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty CompletedGingivaGenerationCommandProperty = DependencyProperty.Register(
        "CompletedGingivaGenerationCommand", typeof(ICommand), typeof(SmileDesignVirtualGingivaGenerator), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty CanceledGingivaGenerationCommandProperty = DependencyProperty.Register(
        "CanceledGingivaGenerationCommand", typeof(ICommand), typeof(SmileDesignVirtualGingivaGenerator), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty StartedFreeformingCommandProperty = DependencyProperty.Register(
        "StartedFreeformingCommand", typeof(ICommand), typeof(SmileDesignVirtualGingivaGenerator), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty CompletedFreeformingCommandProperty = DependencyProperty.Register(
        "CompletedFreeformingCommand", typeof(ICommand), typeof(SmileDesignVirtualGingivaGenerator), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Registered without metadata, so it defaults to false until the host binds or sets it.
    /// </summary>
    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
        "IsExpanded", typeof(bool), typeof(SmileDesignVirtualGingivaGenerator));

    public ICommand StartedGingivaGenerationCommand
    {
        get => (ICommand)GetValue(StartedGingivaGenerationCommandProperty);
        set => SetValue(StartedGingivaGenerationCommandProperty, value);
    }

    public ICommand CompletedGingivaGenerationCommand
    {
        get => (ICommand)GetValue(CompletedGingivaGenerationCommandProperty);
        set => SetValue(CompletedGingivaGenerationCommandProperty, value);
    }

    public ICommand CanceledGingivaGenerationCommand
    {
        get => (ICommand)GetValue(CanceledGingivaGenerationCommandProperty);
        set => SetValue(CanceledGingivaGenerationCommandProperty, value);
    }

    public ICommand StartedFreeformingCommand
    {
        get => (ICommand)GetValue(StartedFreeformingCommandProperty);
        set => SetValue(StartedFreeformingCommandProperty, value);
    }

    public ICommand CompletedFreeformingCommand
    {
        get => (ICommand)GetValue(CompletedFreeformingCommandProperty);
        set => SetValue(CompletedFreeformingCommandProperty, value);
    }

    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Stores the value and raises PropertyChanged only when it differs by Equals, returning
    /// whether a change happened; setters that must refresh derived properties raise those
    /// separately.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
    {
        if (Equals(field, value))
            return false;

        field = value;
        OnPropertyChanged(name);
        return true;
    }

    protected void OnPropertyChanged([CallerMemberName] string name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Re-reads the singleton on every access; the long-running methods copy it into a local and
    /// compare against this property to notice that the model was replaced mid-run.
    /// </summary>
    SmileDesignModel _model => SmileDesignModel.Instance;

    /// <summary>
    /// Set by Activate and cleared by Deactivate; option change events arriving while inactive are
    /// ignored.
    /// </summary>
    private bool _IsActive;

    public bool IsSlidersVisible
    {
        get => _isSlidersVisible;
        set => SetProperty(ref _isSlidersVisible, value);
    }

    /// <summary>
    /// Reset to Upper on each Activate and switched to Lower there when only the lower jaw has
    /// relevant parts.
    /// </summary>
    private GingivaGenerationMode _generationMode = GingivaGenerationMode.Upper;
    public GingivaGenerationMode GenerationMode
    {
        get => _generationMode;
        set => SetProperty(ref _generationMode, value);
    }

    private bool _isGenerationModeRadioButtonsVisible;
    public bool IsGenerationModeRadioButtonsVisible
    {
        get => _isGenerationModeRadioButtonsVisible;
        set => SetProperty(ref _isGenerationModeRadioButtonsVisible, value);
    }

    /// <summary>
    /// Raises change notifications for the three properties derived from it even when the value
    /// itself did not change, so bound button states refresh on every assignment.
    /// </summary>
    private bool _isProgressBarVisible;
    public bool IsProgressBarVisible
    {
        get => _isProgressBarVisible;
        set
        {
            SetProperty(ref _isProgressBarVisible, value);
            OnPropertyChanged(nameof(IsGenerateGingivaEnabled));
            OnPropertyChanged(nameof(IsFreeformingGingivaEnabled));
            OnPropertyChanged(nameof(InNotGingivaGenerationInProgress));
        }
    }

    /// <summary>
    /// Generation is disabled both during a run and while a freeform editor window is open.
    /// </summary>
    public bool IsGenerateGingivaEnabled => IsProgressBarVisible == false && IsFreeformingGingiva == false;
    /// <summary>
    /// Reads the field directly; it is true exactly when the progress bar is hidden.
    /// </summary>
    public bool InNotGingivaGenerationInProgress => _isProgressBarVisible == false;

    public ICommand GenerateGingivaCommand { get; }
    public ICommand CancelGingivaGenerationCommand { get; }
    public ICommand RemoveGingivaCommand { get; }
    VirtualWaxUpBaseProcessor VirtualWaxUpBaseProcessor { get; set; }

    /// <summary>
    /// Recreated for each jaw in the per-jaw GenerateGingiva; the timer reads its step counts and
    /// CancelGingivaGeneration signals it.
    /// </summary>
    AsyncOperationWatchDog GingivaGenerationWatchDog { get; set; }
    DispatcherTimerWithStopEvent GenerateGingivaTimer { get; set; }

    private double _generateGingivaProgressMin;

    public double GenerateGingivaProgressMin
    {
        get => _generateGingivaProgressMin;
        set => SetProperty(ref _generateGingivaProgressMin, value);
    }

    private double _generateGingivaProgressMax;

    public double GenerateGingivaProgressMax
    {
        get => _generateGingivaProgressMax;
        set => SetProperty(ref _generateGingivaProgressMax, value);
    }

    private double _generateGingivaProgressValue;

    public double GenerateGingivaProgressValue
    {
        get => _generateGingivaProgressValue;
        set => SetProperty(ref _generateGingivaProgressValue, value);
    }

    /// <summary>
    /// Replaced on each generation start after the previous one is disposed;
    /// CancelGingivaGeneration cancels whichever source is current.
    /// </summary>
    private CancellationTokenSource _generateGingivaCancellationTokenSource = null;

    /// <summary>
    /// Guards OnGenerateGingivaAsync against a second start while one is awaited.
    /// </summary>
    private bool _generateGingivaIsRunning;

    /// <summary>
    /// Whole jaws already finished in the current run, added to the fractional step progress; it is
    /// 1 only after the upper jaw of a two-jaw run.
    /// </summary>
    private int _generateGingivaProgressGingivasGenerated;

    /// <summary>
    /// Extra distance, in scene units, that the waxup bottom plane is pushed beyond the highest
    /// reference point along the inverted occlusal axis.
    /// </summary>
    private double GingivaOffset { get; set; } = 1.5;
    /// <summary>
    /// Recomputed by every GenerateWaxupBottom call from the teeth's bounding box; the initial
    /// value is replaced before first use.
    /// </summary>
    private double WaxupBottomScale { get; set; } = 100;

    private bool _isFreeformingGingivaEnabled;

    /// <summary>
    /// The getter ANDs the stored flag with "not generating" and "not freeforming"; the setter
    /// stores only the flag, so SetProperty notifies only when that stored flag flips.
    /// </summary>
    public bool IsFreeformingGingivaEnabled
    {
        get => _isFreeformingGingivaEnabled && !IsProgressBarVisible && !IsFreeformingGingiva;
        set => SetProperty(ref _isFreeformingGingivaEnabled, value);
    }

    private bool _isFreeformingGingiva;

    public bool IsFreeformingGingiva
    {
        get => _isFreeformingGingiva;
        set
        {
            SetProperty(ref _isFreeformingGingiva, value);
            OnPropertyChanged(nameof(IsGenerateGingivaEnabled));
            OnPropertyChanged(nameof(IsFreeformingGingivaEnabled));
        }
    }

    /// <summary>
    /// Hosting window of the freeform processor launched from here, kept so Deactivate can detach
    /// its Closed handler.
    /// </summary>
    Window _freeformProcessorWindow;

    public ICommand StartGingivaFreeformingCommand { get; }

    bool _isSlidersVisible;

    private string _segmentedGingiveFreeformProcessorName;

    public string SegmentedGingiveFreeformProcessorName
    {
        get => _segmentedGingiveFreeformProcessorName;
        private set => SetProperty(ref _segmentedGingiveFreeformProcessorName, value);
    }

    /// <summary>
    /// Cached applicability of the three freeform processors; UpdateGingivaAvailableFlags refreshes
    /// all of them, and OnRemoveGingiva refreshes the virtual one.
    /// </summary>
    private bool _orthoGingivaAvailable = false;
    private bool _segmentedGingivaAvailable = false;
    private bool _virtualGingivaAvailable = false;

    /// <summary>
    /// Prepares the control for the current jaw; it recreates the timer if Deactivate dropped it,
    /// so the Activate/Deactivate pair can repeat.
    /// </summary>
    public void Activate()
    {
        _IsActive = true;
        if (GenerateGingivaTimer == null)
        {
            GenerateGingivaTimer = new DispatcherTimerWithStopEvent();
            GenerateGingivaTimer.Tick += GingivaGenerationTimerTick;
            GenerateGingivaTimer.OnStop += GingivaGenerationTimerOnStop;
        }
        // Assigns the field directly, so this reset raises no change notification; the Lower
        // switch below goes through the property and does notify.
        _generationMode = GingivaGenerationMode.Upper;

        UpdateGingivaAvailableFlags();
        SetFreeformGingivaButtonState();

        // A jaw counts as present when any of its teeth has an anatomic part or a part type listed
        // for planned restorations; the break leaves only the inner loop, and the flag stays true
        // once set.
        var hasLowerTeethToothPart = false;
        foreach (var tooth in _model.Jaw.LowerTeeth)
        {
            foreach (var toothPart in tooth.Parts)
            {
                if (ToothPartTypeCollection.AnatomicParts.Contains(toothPart.PartType) || ToothPartVisibilityView.TeethWhereAreRestorationsPlanned.Contains(toothPart.PartType))
                {
                    hasLowerTeethToothPart = true;
                    break;
                }
            }
        }

        var hasUpperTeethToothPart = false;
        foreach (var tooth in _model.Jaw.UpperTeeth)
        {
            foreach (var toothPart in tooth.Parts)
            {
                if (ToothPartTypeCollection.AnatomicParts.Contains(toothPart.PartType) || ToothPartVisibilityView.TeethWhereAreRestorationsPlanned.Contains(toothPart.PartType))
                {
                    hasUpperTeethToothPart = true;
                    break;
                }
            }
        }

        // When only the lower jaw qualifies, the lower jaw is chosen; in every other case,
        // including neither jaw, the Upper default stays.
        if (hasLowerTeethToothPart && !hasUpperTeethToothPart)
        {
            GenerationMode = GingivaGenerationMode.Lower;
        }

        // The choice between jaws is offered only when both jaws have relevant parts.
        IsGenerationModeRadioButtonsVisible = hasLowerTeethToothPart && hasUpperTeethToothPart;

        ConfigureValueSliders();
        var newOptions = _model.Jaw.TreatmentPlanOptions;
        if (newOptions != null)
        {
            // Removing before adding keeps a single subscription when Activate runs more than once
            // on the same options object.
            newOptions.PropertyChanged -= TreatmentPlanOptions_PropertyChanged;
            newOptions.PropertyChanged += TreatmentPlanOptions_PropertyChanged;
        }
    }

    /// <summary>
    /// Any change to the treatment plan options can change which freeform processor applies, so the
    /// button state and title are recomputed.
    /// </summary>
    void TreatmentPlanOptions_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_model == null || _model.Jaw == null || _IsActive == false)
            return;
        SetFreeformGingivaButtonState();
    }

    /// <summary>
    /// Stops any generation (which also fires the Canceled command), unhooks the options and the
    /// timer, and forgets the freeform window without closing it.
    /// </summary>
    public void Deactivate()
    {
        CancelGingivaGeneration();
        var currentTreatmentPlanOptions = _model?.Jaw?.TreatmentPlanOptions;

        if(currentTreatmentPlanOptions != null)
        {
            currentTreatmentPlanOptions.PropertyChanged -= TreatmentPlanOptions_PropertyChanged;
        }
        // The timer is nulled so that pending ticks see a null field and stop themselves.
        if (GenerateGingivaTimer != null)
        {
            GenerateGingivaTimer.Stop();
            GenerateGingivaTimer = null;
        }
        // Calls the close handler directly to unsubscribe from the window and clear the field; the
        // window itself stays open.
        if (_freeformProcessorWindow != null)
        {
            OnFreeformProcessorHostingWindowClosed(_freeformProcessorWindow, null);
        }
        _IsActive = false;
    }

    /// <summary>
    /// Loads the three sliders from the construction parameters of the teeth in both jaws' bridges.
    /// </summary>
    private void ConfigureValueSliders()
    {
        // Union of the upper and lower bridges; the sliders take values from teeth with
        // reconstructions when there are any, otherwise from the whole union.
        List<Tooth> currentBridge = GetCurrentBridge(true).Union(GetCurrentBridge(false)).ToList();
        List<Tooth> relevantTeeth = currentBridge.Where(t => ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType)).ToList();
        List<Tooth> teethForSliders = relevantTeeth.Any() ? relevantTeeth : currentBridge;

        IProcessorControl.ConfigureValueSliderFromParam(teethForSliders, ConstructionParam.VirtualGingivaThickness, ThicknessSlider);
        IProcessorControl.ConfigureValueSliderFromParam(teethForSliders, ConstructionParam.VirtualGingivaThicknessCervical, CervicalThicknessSlider);
        // The checkbox is hidden and forced on, and its handler is invoked by hand so that the
        // cervical slider is shown and given a default if its stored value is zero.
        CervicalThicknessCheckbox.Visibility = Visibility.Collapsed;
        CervicalThicknessCheckbox.IsChecked = true;
        CervicalThicknessCheckbox_Checked(this, null);
        IProcessorControl.ConfigureValueSliderFromParam(teethForSliders, ConstructionParam.VirtualGingivaMorphologicalClosureRadius, MorphologicalClosureRadiusSlider);

        // sets the valueRange for CervicalThicknessSlider
        ThicknessSlider_ValueChanged(this, null);
    }

    /// <summary>
    /// Builds a square plane patch that sits past the teeth of one jaw along the inverted occlusal
    /// direction; it is the bottom surface that the prosthetic base is built against. Returns null
    /// when the model is gone or no occlusal axis can be found.
    /// </summary>
    ToothPart GenerateWaxupBottom(bool isUpper, bool debugVisualize, List<ToothPart> toothParts, Vec3 axisRight, Vec3 axisUp,
        Vec3 axisZ)
    {
        SmileDesignModel model = _model;
        if (model == null)
            return null; //does not exist anymore

        const int numberOfSubdiveSegments = 200;

        // A 200 by 200 segment patch; later scaled by WaxupBottomScale and placed by the
        // translation below.
        ViewerObject waxupMesh = MeshFactoryDotNet.CreatePlanePatch(model.Scene, numberOfSubdiveSegments, numberOfSubdiveSegments, pFlatNormal: true);

        ToothPart result = new ToothPart(ToothPartType.WaxupBottom, model.Scene);
        result.IsAddedToViewer = true;
        result.Opacity = 1;
        result.Visible = false;
        result.NameShort = "Generated Waxup Bottom";
        result.SetMeshFrom(waxupMesh, false);


        // Only the parts of the requested jaw shape the box and occlusal axis.
        toothParts = toothParts.Where(tp => tp.IsUpper == isUpper).ToList();
        //determine occlusal direction
        Vec3? occlusal = SmileDesignUtils.CalculateMinimumOcclusal(model.Scene, toothParts, axisRight);
        if (!occlusal.HasValue)
        {
            ErrorReporting.AddSessionEvent("SmileCreator.GenerateWaxupBottomCalculationFailed(Reason=CalculateMinimumOcclusal)");
            return null;
        }


        result.AxisOcclusal = occlusal.Value;
        Vec3 occlusalInv = -occlusal.Value;

        // The box is oriented by the inverted occlusal axis and its cross product with the view's
        // Z axis; its first axis plus center gives the default highest point.
        Vec3 axisOcclusalCrossZ = occlusalInv.Cross(axisZ);
        List<ViewerObject> convertedList = toothParts.ConvertAll(x => (ViewerObject)x);
        OBox3 obox = new OBox3(convertedList, axisOcclusalCrossZ, occlusalInv);
        Vec3 highestPoint = obox.Center + obox.GetAxis(0);
        if (debugVisualize)
        {
            ViewerObject boxOurTeethBoundingBox = model.Scene.AddBoxMarker(obox, Color.Cyan);
            boxOurTeethBoundingBox.Wireframe = true;
        }

        // When an opposing mouth part exists, each corner of the teeth box is projected onto a
        // plane at the extreme face of that part's box, and the highest point becomes whichever
        // projection lies farthest along the inverted occlusal axis.
        if (model.MouthPart != null)
        {
            OBox3 boxOpposingJaw = new OBox3(new List<ViewerObject>() { model.MouthPart }, axisRight, axisUp);
            Vec3 centerOpposing = isUpper
                ? boxOpposingJaw.Center + boxOpposingJaw.GetAxis(0)
                : boxOpposingJaw.Center - boxOpposingJaw.GetAxis(0);
            CPlane planeHigherThanExtremaOpposingJaw = new CPlane(isUpper ? axisUp : -axisUp, centerOpposing);

            //find out highest point
            obox.Corners.ForEach(x =>
            {
                Vec3 proj = planeHigherThanExtremaOpposingJaw.projectPoint(x);
                // Comparison by dot product with the inverted occlusal axis: a projection replaces
                // the current point only if it lies strictly farther along that axis.
                highestPoint = occlusalInv.Dot(proj) > occlusalInv.Dot(highestPoint) ? proj : highestPoint;
                if (debugVisualize)
                {
                    model.Scene.AddArrowMarker(x, proj, Color.Purple);
                }
            });

            if (debugVisualize)
            {
                ViewerObject boxOpposingJawOBox =
                    model.Scene.AddBoxMarker(boxOpposingJaw, Color.Yellow);
                boxOpposingJawOBox.Wireframe = true;
            }
        }

        // Signed distance from the box center to the highest point along the inverted occlusal
        // axis; e.g. dist 8 places the plane 8 + 1.5 = 9.5 units from the center.
        double dist = (highestPoint - obox.Center).Dot(occlusalInv);
        Matrix4 translation = Matrix4.Translation(obox.Center + occlusalInv * (dist + GingivaOffset));

        if (debugVisualize)
        {
            model.Scene.AddDebugArrow(obox.Center, highestPoint, Color.Green);
            model.Scene.AddDebugArrow(obox.Center, obox.Center + occlusalInv * (dist + GingivaOffset), Color.Red);
        }

        //calculate transformation for our waxupBottom scalar
        OBox3 testBox = new OBox3(convertedList, result.AxisOcclusal);
        Matrix4 testTran = Matrix4.Identity;
        for (int i = 0; i < 3; i++)
        {
            testTran.SetRow(i, testBox.GetAxis(i).GetNormalized());
        }
        // take the lengths of the second and third axis, chose the bigger one and multiply with 1.5 to receive a cylinder that covers an axis-rectified box of the teeth to replace once the basis
        WaxupBottomScale = Math.Max(obox.AxisLengths[1], obox.AxisLengths[2]) * 1.5;
        // The rotation rows come from a separate box oriented by the occlusal axis, combined with
        // the scale and the translation computed above.
        result.Transform(testTran * Matrix4.Scaling(WaxupBottomScale) * translation);
        return result;
    }

    /// <summary>
    /// Entry point of the generate command: sets up progress, captures parameters and a fresh
    /// token, notifies the host and awaits both-jaw generation.
    /// </summary>
    async Task OnGenerateGingivaAsync()
    {
        // A second invocation while one is running returns at once.
        if (_generateGingivaIsRunning)
            return;

        _generateGingivaIsRunning = true;
        SmileDesignModel model = _model;
        if (model == null)
        {
            _generateGingivaIsRunning = false;
            return;
        }

        VirtualWaxUpBaseProcessor?.Dispose();
        TreatmentPlanOptions opt = model.Jaw.TreatmentPlanOptions;

        // Progress is polled every 100 ms by GingivaGenerationTimerTick; the timer keeps ticking
        // after the run and only Deactivate stops it.
        GenerateGingivaTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
        GenerateGingivaTimer.Start();

        GenerateGingivaProgressMax = 1;
        GenerateGingivaProgressValue = 0;
        IsProgressBarVisible = true;
        // Slider values are captured now so that moving a slider during the run does not affect
        // it; an unchecked cervical checkbox means a cervical thickness of 0.
        VirtualGingivaGenerationArguments gingivaGenerationArguments = new VirtualGingivaGenerationArguments
        {
            Thickness = ThicknessSlider.Value,
            CervicalThickness = CervicalThicknessCheckbox.IsChecked ?? false ? CervicalThicknessSlider.Value : 0,
            MorphologicalClosureRadius = MorphologicalClosureRadiusSlider.Value
        };

        // The previous source is disposed before replacement so that only the newest run can be
        // cancelled through the field.
        _generateGingivaCancellationTokenSource?.Dispose();
        _generateGingivaCancellationTokenSource = new CancellationTokenSource();

        SolverenAppInfo.StatisticsLogUsage("SmileCreator.StartGenerateVirtualGingiva");
        IsFreeformingGingivaEnabled = false;
        StartedGingivaGenerationCommand?.Execute(null);

        // The running flag is cleared only after the awaited generation finishes.
        await GenerateGingiva(gingivaGenerationArguments, _generateGingivaCancellationTokenSource.Token);
        _generateGingivaIsRunning = false;
    }

    /// <summary>
    /// Removes every Gingiva part in the jaw, upper and lower alike, and refreshes the button
    /// states that depend on it.
    /// </summary>
    void OnRemoveGingiva()
    {
        IEnumerable<ToothPart> toothParts = _model.Jaw.AllParts.Where(tp => tp.PartType == ToothPartType.Gingiva);

        _model.Jaw.RemoveParts(toothParts.ToList());
        OnPropertyChanged(nameof(IsGenerateGingivaEnabled));
        OnPropertyChanged(nameof(IsFreeformingGingivaEnabled));

        _virtualGingivaAvailable = GetVirtualGingivaAvailable();
        SetFreeformGingivaButtonState();
    }

    /// <summary>
    /// Creates a processor bound to the jaw's teeth and stores an undo backup right away, so that a
    /// cancelled run can be undone to this state.
    /// </summary>
    VirtualWaxUpBaseProcessor GenerateVirtualWaxUpBaseProcessor()
    {
        VirtualWaxUpBaseProcessor ret = new VirtualWaxUpBaseProcessor();
        ret.Teeth = _model.Jaw.Teeth;
        ret.UndoActionStoreBackup();

        if (ret.UndoRedoControlInformation == null)
        {
            ret.UndoRedoControlInformation = new UndoRedoControlInformation();
        }

        return ret;
    }

    /// <summary>
    /// Signals every cancel path at once: the watchdog, the processor if it is running, and the
    /// token checked between jaws. Called from the cancel command and from Deactivate.
    /// </summary>
    void CancelGingivaGeneration()
    {
        GingivaGenerationWatchDog?.CancelAsync();
        if (VirtualWaxUpBaseProcessor != null && VirtualWaxUpBaseProcessor.IsRunning)
        {
            VirtualWaxUpBaseProcessor?.Cancel();
        }
        _generateGingivaCancellationTokenSource?.Cancel();
        IsProgressBarVisible = false;
        SetFreeformGingivaButtonState();
        CanceledGingivaGenerationCommand?.Execute(null);
    }

    /// <summary>
    /// Computes the bridge from the parts that SmileDesignUtils considers relevant for gingiva.
    /// </summary>
    ToothList GetCurrentBridge(bool isUpper)
    {
        List<ToothPart> toothParts = SmileDesignUtils.GetGingivaRelevantToothParts(_model.Jaw);
        return GetCurrentBridge(isUpper, toothParts);
    }
    /// <summary>
    /// Collects the jaw's teeth whose upper flag matches isUpper and that belong to at least one of
    /// the given parts; returns an empty list when the model or jaw is missing.
    /// </summary>
    ToothList GetCurrentBridge(bool isUpper, List<ToothPart> toothParts)
    {
        SmileDesignModel model = _model;
        ToothList bridge = new ToothList();

        if (model == null)
            return bridge;

        if (model.Jaw == null)
            return bridge;

        foreach (Tooth tooth in model.Jaw.Teeth)
        {
            // For isUpper true this skips every tooth whose IsUpper is not true; for isUpper false
            // it skips teeth whose IsUpper value is true.
            if (!(isUpper && tooth.IsUpper == true) && (isUpper || tooth.IsUpper.Value))
                continue;
            if (toothParts.Any(tp => tp.Teeth.Contains(tooth)))
                bridge.Add(tooth);
        }

        return bridge;
    }

    /// <summary>
    /// Builds gingiva for one jaw: waxup bottom, processor preparation, parameter lookup, then the
    /// base update, with an undo of the action when the watchdog reports cancellation. Returns
    /// early when the model is gone, the bridge is empty or no waxup bottom could be built.
    /// </summary>
    void GenerateGingiva(object o, bool isUpper, List<ToothPart> toothParts)
    {
        SmileDesignModel model = _model;
        if (model == null)
            return;

        ToothList currentBridge = GetCurrentBridge(isUpper, toothParts);
        if (currentBridge.Count == 0)
            return;

        GingivaGenerationWatchDog = new AsyncOperationWatchDog();
        // Two main steps per bridge tooth plus seven fixed ones; e.g. a 4-tooth bridge gives 15
        // steps, the denominator of the timer's progress.
        GingivaGenerationWatchDog.MainStepCount = currentBridge.Count * 2
                                                  + 6 + 1;

        // The first three columns of the default view matrix serve as right, up and depth axes for
        // placing the waxup bottom.
        Vec3 axisRight = model.DefaultViewMatrix.GetColumn3(0);
        Vec3 axisUp = model.DefaultViewMatrix.GetColumn3(1);
        Vec3 axisZ = model.DefaultViewMatrix.GetColumn3(2);
        ToothPart waxupBottom = GenerateWaxupBottom(isUpper, false, toothParts, axisRight, axisUp, axisZ);
        if (waxupBottom == null)
            return;

        if (VirtualWaxUpBaseProcessor == null)
        {
            VirtualWaxUpBaseProcessor = GenerateVirtualWaxUpBaseProcessor();
        }

        VirtualWaxUpBaseProcessor.Teeth = model.Jaw.Teeth;
        VirtualWaxUpBaseProcessor.UndoActionStoreBackup();

        if (VirtualWaxUpBaseProcessor.UndoRedoControlInformation == null)
        {
            VirtualWaxUpBaseProcessor.UndoRedoControlInformation = new UndoRedoControlInformation();
        }

        // PrepareAction runs while the hourglass cursor is shown; it is released when the using
        // block ends.
        using (var hourglassHolder = new HourGlassHolder())
        {
            VirtualWaxUpBaseProcessor.PrepareAction();
        }

        // UpdateProcessorParameters writes the captured slider values to this jaw's bridge right
        // before this method runs, and they are read back here as combined per-bridge values.
        float thickness = (float)
            IProcessor.GetCombinedParameterForTeethOrDefaultValue(currentBridge, ConstructionParam.VirtualGingivaThickness);
        float cervicalThickness = (float)
            IProcessor.GetCombinedParameterForTeethOrDefaultValue(currentBridge, ConstructionParam.VirtualGingivaThicknessCervical);
        float morphologicalClosureRadius = (float)
            IProcessor.GetCombinedParameterForTeethOrDefaultValue(currentBridge, ConstructionParam.VirtualGingivaMorphologicalClosureRadius);

        var toothPartTypesConsideredAsCheekLingualLips = ToothPartTypeCollection.AnatomicParts;
        var toothPartTypesConsideredAsCheekLingualLipsOrtho = ToothPartTypeCollection.OrthoPlanRestorativeToothModels;
        var toothPartTypesInitialSegmentedTeeth = ToothPartTypeCollection.SmileDesignGingivaPatientInitialSegmentedTeeth;
        var toothPartTypesOrthoPlanSegmentedTeeth = ToothPartTypeCollection.SmileDesignGingivaPatientOrthoPlannedTeeth;
        // Anatomic, ortho restorative and both kinds of segmented patient tooth parts are passed
        // together as the part types the base should take into account.
        ToothPartTypeCollection toothPartTypesConsidered = [.. toothPartTypesConsideredAsCheekLingualLips, .. toothPartTypesConsideredAsCheekLingualLipsOrtho, .. toothPartTypesInitialSegmentedTeeth, .. toothPartTypesOrthoPlanSegmentedTeeth];
        // Bakes each part's transformation into its mesh before the geometry is computed.
        foreach (ToothPart toothPart in toothParts)
        {
            toothPart.ApplyTransformationToMesh();
        }

        // Clearing the bridge and flushing the cache makes the processor recompute its applicable
        // teeth from the current jaw.
        VirtualWaxUpBaseProcessor.CurrentBridge = null;
        VirtualWaxUpBaseProcessor.ApplicableTeethFlushCache();
        VirtualWaxUpBaseProcessor.AsyncUpdateProstheticBase(
            model.Scene, model.Jaw, currentBridge, waxupBottom,
            toothPartTypesConsidered, null, thickness, cervicalThickness, morphologicalClosureRadius, GingivaGenerationWatchDog);

        // The waxup bottom is a temporary part and is disposed once the base has been computed.
        waxupBottom.Dispose();

        // _model re-reads the singleton. If it was replaced while the base was computed, stop
        // before touching the new model's parts.
        if (model != _model || model == null)
            return;

        // Every gingiva part of the jaw is made fully opaque, not only the one just generated.
        foreach (ToothPart gingiva in model.Jaw.AllPartsOfType(ToothPartType.Gingiva))
        {
            gingiva.Opacity = 1;
        }

        if (model == _model)
        {
            SetFreeformGingivaButtonState();
        }
        // A cancellation that reached the watchdog during the update is rolled back by cancelling,
        // finalizing and undoing the action, which restores the backup taken beforehand.
        if (GingivaGenerationWatchDog.CancellationPending)
        {
            using (var hourglassHolder = new HourGlassHolder())
            {
                VirtualWaxUpBaseProcessor.Cancel();
                VirtualWaxUpBaseProcessor.FinalizeAction();
                VirtualWaxUpBaseProcessor.UndoAction();
            }
        }
    }

    /// <summary>
    /// Runs the selected jaws in order, upper first, each through the helper bound to the
    /// application dispatcher, and checks the token and model identity before and after each jaw.
    /// </summary>
    private async Task GenerateGingiva(VirtualGingivaGenerationArguments gingivaGenerationArguments, CancellationToken cancellationToken)
    {
        using var awaitHelper = new AsyncAwaitHelper(Application.Current.Dispatcher);

        SmileDesignModel model = _model;
        if (model == null)
        {
            IsProgressBarVisible = false;
            return;
        }

        _generateGingivaProgressGingivasGenerated = 0;
        // The bar counts whole jaws: maximum 2 when both jaws are generated, otherwise 1, with
        // fractions coming from the watchdog steps.
        GenerateGingivaProgressMax = GenerationMode == GingivaGenerationMode.Both ? 2 : 1;

        var toothParts = SmileDesignUtils.GetGingivaRelevantToothParts(model.Jaw);

        // A fresh processor is used for every run and disposed at the end, so no undo state
        // carries over between runs.
        VirtualWaxUpBaseProcessor?.Dispose();
        VirtualWaxUpBaseProcessor = GenerateVirtualWaxUpBaseProcessor();

        if (GenerationMode.HasFlag(GingivaGenerationMode.Upper) && cancellationToken.IsCancellationRequested == false)
        {
            // The token and model are checked again inside the callback, because cancelling or a
            // model switch may happen between queuing and running it.
            await awaitHelper.callFuncAsync(() =>
                {
                    if (cancellationToken.IsCancellationRequested
                        || (model != _model || model == null))
                        return;

                    UpdateProcessorParameters(VirtualWaxUpBaseProcessor, isUpper: true, gingivaGenerationArguments);
                    GenerateGingiva(gingivaGenerationArguments, true, toothParts);
                });
            // Marks the upper jaw as done so that lower-jaw progress shows between 1 and 2.
            _generateGingivaProgressGingivasGenerated = 1;
            // The Completed command fires once per jaw that finished without token or watchdog
            // cancellation, so a two-jaw run can fire it twice.
            if (!cancellationToken.IsCancellationRequested
                && model == _model
                && GingivaGenerationWatchDog != null
                && !GingivaGenerationWatchDog.CancellationPending)
            {
                CompletedGingivaGenerationCommand?.Execute(null);
            }
        }
        if (GenerationMode.HasFlag(GingivaGenerationMode.Lower) && cancellationToken.IsCancellationRequested == false)
        {
            await awaitHelper.callFuncAsync(() =>
                {
                    if (cancellationToken.IsCancellationRequested
                        || (model != _model || model == null))
                        return;
                    UpdateProcessorParameters(VirtualWaxUpBaseProcessor, isUpper: false, gingivaGenerationArguments);
                    GenerateGingiva(gingivaGenerationArguments, false, toothParts);
                });
            if (!cancellationToken.IsCancellationRequested
                && model == _model
                && GingivaGenerationWatchDog != null
                && !GingivaGenerationWatchDog.CancellationPending)
            {
                CompletedGingivaGenerationCommand?.Execute(null);
            }
        }
        // Reached on success and on cancellation alike: the processor is released and the progress
        // bar hidden.
        VirtualWaxUpBaseProcessor?.Dispose();
        VirtualWaxUpBaseProcessor = null;
        IsProgressBarVisible = false;
    }

    /// <summary>
    /// Converts the watchdog's current main step into the bound progress value; when the timer
    /// field has been nulled by Deactivate, the ticking timer stops itself instead.
    /// </summary>
    void GingivaGenerationTimerTick(object sender, EventArgs e)
    {
        if (GenerateGingivaTimer == null)
        {
            if (sender is System.Windows.Threading.DispatcherTimer timer && timer.IsEnabled)
                timer.Stop();

            return;
        }

        // Only updates while a run is visible and a watchdog exists; before the first jaw starts,
        // the value stays at 0.
        if (GingivaGenerationWatchDog != null && IsProgressBarVisible)
        {
            int total = GingivaGenerationWatchDog.MainStepCount;
            int progress = GingivaGenerationWatchDog.ProgressMainStep + 1;
            // Clamps the step: a total below 1 becomes 0 and the step is kept within 0 to total;
            // e.g. step 6 of 15 shows as (6 + 1) / 15 ≈ 0.47 added to the finished jaws.
            if (total < 1)
            {
                total = 0;
            }
            if (progress > total)
            {
                progress = total;
            }
            else if (progress < 1)
            {
                progress = 0;
            }

            // A zero total gives a fraction of 0 rather than dividing by zero.
            double part = total > 0 ? (double)progress / total : 0.0;
            GenerateGingivaProgressValue = _generateGingivaProgressGingivasGenerated + part;
        }
    }

    /// <summary>
    /// Acts only after Deactivate has nulled the timer: it stops the sender if still enabled and
    /// refreshes the freeform button state.
    /// </summary>
    void GingivaGenerationTimerOnStop(object sender, EventArgs e)
    {
        if (GenerateGingivaTimer == null)
        {
            if (sender is System.Windows.Threading.DispatcherTimer timer && timer.IsEnabled)
                timer.Stop();

            SetFreeformGingivaButtonState();
            return;
        }
    }

    /// <summary>
    /// Refreshes the three applicability flags, enables freeforming if any applies and picks the
    /// button title by the same priority StartGingivaFreeforming uses: virtual, then ortho, then
    /// segmented.
    /// </summary>
    public void SetFreeformGingivaButtonState()
    {
        UpdateGingivaAvailableFlags();

        IsFreeformingGingivaEnabled = _virtualGingivaAvailable || _orthoGingivaAvailable || _segmentedGingivaAvailable;
        // Raising a change for the command property prompts bindings to re-read it after the
        // gingiva state changes.
        OnPropertyChanged(nameof(RemoveGingivaCommand));

        if (IsFreeformingGingivaEnabled == false)
        {
            SegmentedGingiveFreeformProcessorName = ConfigBase.Translation["DentalProcessors.FreeformVirtualWaxUpBaseProcessor.Title"];
            return;
        }

        // With nothing applicable the virtual waxup base title is shown; otherwise the first
        // applicable processor in priority order names the button.
        SegmentedGingiveFreeformProcessorName = _virtualGingivaAvailable
                                                    ? ConfigBase.Translation["DentalProcessors.FreeformVirtualWaxUpBaseProcessor.Title"]
                                                : _orthoGingivaAvailable
                                                    ? ConfigBase.Translation["DentalProcessors.OrthoFreeformVirtualGingivaDesignForOrthoPlanProcessor.Title"]
                                                : ConfigBase.Translation["DentalProcessors.FreeformGingivaSegmentedProcessor.Title"];
    }

    /// <summary>
    /// Each of the three checks builds a throwaway processor on the jaw's teeth, counts its
    /// applicable teeth and disposes it; more than zero means available.
    /// </summary>
    private bool GetVirtualGingivaAvailable()
    {
        List<Tooth> teeth = _model?.Jaw?.Teeth;
        if (teeth == null)
        {
            return false;
        }
        var processor = new FreeformVirtualWaxUpBaseProcessor();
        processor.Teeth = teeth;
        bool applicable = processor.ApplicableTeeth.Count > 0;
        processor.Dispose();
        return applicable;
    }
    private bool GetOrthoGingivaAvailable()
    {
        if (_model?.Jaw?.Teeth == null)
        {
            return false;
        }
        var processor = new OrthoFreeformVirtualGingivaDesignForOrthoPlanProcessor();
        processor.Teeth = _model.Jaw.Teeth;
        bool applicable = processor.ApplicableTeeth.Count > 0;
        processor.Dispose();
        return applicable;
    }
    private bool GetSegmentedGingivaAvailable()
    {
        var processor = new FreeformGingivaSegmentedProcessor();
        processor.Teeth = _model.Jaw.Teeth;
        bool applicable = processor.ApplicableTeeth.Count > 0;
        processor.Dispose();
        return applicable;
    }

    private void UpdateGingivaAvailableFlags()
    {
        _orthoGingivaAvailable = GetOrthoGingivaAvailable();
        _segmentedGingivaAvailable = GetSegmentedGingivaAvailable();
        _virtualGingivaAvailable = GetVirtualGingivaAvailable();
    }

    /// <summary>
    /// Launches the first applicable freeform processor and, if it opened a freeform processor
    /// control, marks freeforming until its hosting window closes. The Started command fires before
    /// launching, even when none applies.
    /// </summary>
    async void StartGingivaFreeforming()
    {
        UpdateGingivaAvailableFlags();

        StartedFreeformingCommand?.Execute(null);

        ProcessorControlLaunchEventArgs ret = null;
        // The priority virtual, ortho, segmented matches the title chosen in
        // SetFreeformGingivaButtonState.
        if (_virtualGingivaAvailable)
        {
            SolverenAppInfo.StatisticsLogUsage("SmileCreator.FreeformVirtualGingivaDesign");
            ret = await SmileDesignModel.Instance.MainWindow.LaunchProcessor(this, new ProcessorArgs(typeof(FreeformVirtualWaxUpBaseProcessor), _model.Jaw.Teeth)
            {
                IgnoreProcessorLaunchCheckPossibility = true
            });
        }
        else if (_orthoGingivaAvailable)
        {
            SolverenAppInfo.StatisticsLogUsage("SmileCreator.FreeformOrthoGingivaDesign");
            ret = await SmileDesignModel.Instance.MainWindow.LaunchProcessor(this, new ProcessorArgs(typeof(OrthoFreeformVirtualGingivaDesignForOrthoPlanProcessor), _model.Jaw.Teeth)
            {
                IgnoreProcessorLaunchCheckPossibility = true
            });
        }
        else if (_segmentedGingivaAvailable)
        {
            SolverenAppInfo.StatisticsLogUsage("SmileCreator.FreeformSegmentedGingivaDesign");
            ret = await SmileDesignModel.Instance.MainWindow.LaunchProcessor(this, new ProcessorArgs(typeof(FreeformGingivaSegmentedProcessor), _model.Jaw.Teeth)
            {
                IgnoreProcessorLaunchCheckPossibility = true
            });
        }
        // Only a FreeformProcessorControl result switches on freeforming; any other or null result
        // leaves the state unchanged.
        if (ret != null && ret.Control is FreeformProcessorControl)
        {
            IsFreeformingGingiva = true;
            _model.FreeFormGingivaOnPreviewStarted();
            SetFreeFormProcessorWindow(ret);
            // This handler clears the freeforming flag and notifies the host; the handler added in
            // SetFreeFormProcessorWindow separately clears the stored window.
            ret.HostingWindow.Closed += (s, e) =>
            {
                IsFreeformingGingiva = false;
                CompletedFreeformingCommand?.Execute(null);
            };
        }
    }

    /// <summary>
    /// Stores the launched window and hooks its close so the reference is dropped when the user
    /// closes it.
    /// </summary>
    internal void SetFreeFormProcessorWindow(ProcessorControlLaunchEventArgs ret)
    {
        _freeformProcessorWindow = ret.HostingWindow;
        _freeformProcessorWindow.Closed += OnFreeformProcessorHostingWindowClosed;
    }

    /// <summary>
    /// Unsubscribes and forgets the window; Deactivate also calls it directly with the stored
    /// window as sender.
    /// </summary>
    private void OnFreeformProcessorHostingWindowClosed(object sender, EventArgs e)
    {
        Window window = sender as Window;
        window.Closed -= OnFreeformProcessorHostingWindowClosed;
        _freeformProcessorWindow = null;
    }

    /// <summary>
    /// Writes the captured thickness, cervical thickness and closure radius to the teeth of one
    /// jaw's bridge, where the per-jaw GenerateGingiva reads them back.
    /// </summary>
    void UpdateProcessorParameters(IProcessor processor, bool isUpper, VirtualGingivaGenerationArguments gingivaGenerationArguments)
    {
        List<Tooth> currentBridge = GetCurrentBridge(isUpper: isUpper).ToList();
        processor.SetCommonParameterForTeeth(currentBridge, ConstructionParam.VirtualGingivaThickness, gingivaGenerationArguments.Thickness);
        processor.SetCommonParameterForTeeth(currentBridge, ConstructionParam.VirtualGingivaThicknessCervical, gingivaGenerationArguments.CervicalThickness);
        processor.SetCommonParameterForTeeth(currentBridge, ConstructionParam.VirtualGingivaMorphologicalClosureRadius, gingivaGenerationArguments.MorphologicalClosureRadius);
    }

    /// <summary>
    /// When checked, the label is cleared and the slider shown; a stored cervical thickness of
    /// exactly 0 on the upper bridge resets the slider to the configured default, while a missing
    /// value is treated as 1.0 and leaves it alone. When unchecked, the label text is shown and the
    /// slider hidden.
    /// </summary>
    private void CervicalThicknessCheckbox_Checked(object sender, RoutedEventArgs e)
    {
        if (CervicalThicknessCheckbox.IsChecked ?? false)
        {
            CervicalThicknessCheckbox.Content = "";
            CervicalThicknessSlider.Visibility = Visibility.Visible;

            if ((IProcessor.GetCommonParameterForTeeth(GetCurrentBridge(true).ToList(), ConstructionParam.VirtualGingivaThicknessCervical) ?? 1.0) == 0.0)
            {
                CervicalThicknessSlider.Value = DentalData.Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.VirtualGingivaThicknessCervical];
            }
        }
        else
        {
            CervicalThicknessCheckbox.Content = ConfigBase.Translation["VirtualWaxUpBase.GingivaAroundTeeth"];
            CervicalThicknessSlider.Visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// Keeps the cervical slider's maximum equal to the overall thickness (0 when unset) and
    /// re-applies the previous cervical value if it is below that maximum; e.g. thickness 2 and
    /// cervical 1.5 keep 1.5 with a maximum of 2.
    /// </summary>
    private void ThicknessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
    {
        double? cervicalValue = CervicalThicknessSlider.Value;
        CervicalThicknessSlider.MaxSlider = ThicknessSlider.Value ?? 0;
        if (cervicalValue != null && cervicalValue < CervicalThicknessSlider.MaxSlider)
        {
            CervicalThicknessSlider.Value = cervicalValue;
        }
    }
}
