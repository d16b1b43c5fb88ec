/*
 * Lets the user mark a region on the processor's input mesh, either by painting with a brush tool
 * or by drawing a border spline curve, and then has the processor extract that region as a
 * separate mesh. Processor and AsyncHelper must be set before any public method runs, because most
 * members use them without a null check. PrepareControlAction checks which modes the processor
 * supports and picks one. SwitchMode then tears down both tool setups and builds the one matching
 * the processor's current approach. Auto-detection and extraction run through
 * AsyncHelper.callFuncAsync with its WatchDog, and a UserBreakException there rolls the marking
 * back. Results reach the host through the UpdateUIAfterChanges and UpdateUIAfterMeshChanges
 * events and through PropertyChanged bindings.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight;


namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ExtractMeshSelectionControl.xaml
    /// </summary>
    public partial class ExtractMeshSelectionControl : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Brush tool created by InitializeBrushTool and disposed and nulled by CleanupBrushTool,
        /// so it is null in spline mode. AutomaticallyDetectSelection uses it without a check
        /// whenever the processor is in brush mode, so the brush tool must have been built first.
        /// </summary>
        private Registration3DToolBrush m_BrushTool;

        public ExtractViewerObjectFromOtherViewerObjectProcessor Processor { get; set; } = null;

        public bool IsSurgicalGuideExtractGingivaContactSurfaceProcessor
        {
            get
            {
                // GetType() == typeof(...) matches only these six exact runtime types, so a
                // subclass of any of them gives false. Only UpdateUIAfterModeSwitch reads this, to
                // decide whether to swap the preview images and explanation texts.
                return Processor != null && (Processor.GetType() == typeof(ExtractSurgicalGuideBottomProcessor) || Processor.GetType() == typeof(SurgicalGuideExtractGingivaContactSurfaceForStaticJawProcessor) || Processor.GetType() == typeof(SurgicalGuideExtractGingivaContactSurfaceForMovingJawProcessor) || Processor.GetType() == typeof(FixationGuideExtractGingivaContactSurfaceProcessor) || Processor.GetType() == typeof(FixationGuideExtractGingivaContactSurfaceForStaticJawProcessor) || Processor.GetType() == typeof(FixationGuideExtractGingivaContactSurfaceForMovingJawProcessor));
            }
        }

        /// <summary>
        /// Both events are raised through Dispatcher.Invoke with new object[2], so handlers receive
        /// null for both sender and args.
        /// </summary>
        public event EventHandler<EventArgs> UpdateUIAfterChanges;
        public event EventHandler<EventArgs> UpdateUIAfterMeshChanges;
        /// <summary>
        /// These setters do not raise PropertyChanged. UpdateUIAfterModeSwitch raises it for both
        /// images by hand after assigning them.
        /// </summary>
        public ImageSource PreviewImage1 { get; set; }
        public ImageSource PreviewImage2 { get; set; }

        /// <summary>
        /// Colour callback for the brush tool: it passes Blue together with the mesh's own diffuse
        /// colour. A null mesh yields null instead of throwing.
        /// </summary>
        private BrushingMeshColors RegistrationMarkerGetColorDelegate(ViewerObject mesh)
        {
            if (mesh == null)
            {
                return null;
            }
            return new BrushingMeshColors(System.Drawing.Color.Blue, mesh.ColorDiffuse);
        }



        /// <summary>
        /// Passed to ShowHideBaseMeshForJaw at the end of every SwitchMode call.
        /// </summary>
        public JawType JawTypeForVisibleToothParts { get; set; }

        public AsyncAwaitHelper AsyncHelper { get; set; } = null;

        /// <summary>
        /// These wrappers return false while Processor is null, so XAML bindings can evaluate
        /// before a processor is assigned.
        /// </summary>
        public bool UseBrushApproach { get { return Processor != null && Processor.UseBrushApproach; } }

        public bool UseSplineApproach { get { return Processor != null && Processor.UseSplineApproach; } }

        public bool IsRegionMarked { get { return Processor != null && Processor.IsRegionMarked(); } }

        /// <summary>
        /// Auto-detection applies only when nothing is marked yet. It also requires that implant
        /// planning mode is off or that its settings enable auto-detection. Example: region
        /// unmarked, planning mode on, setting off gives false.
        /// </summary>
        public bool IsAutoDetectionApplicable { get { return !IsRegionMarked && (!DentalData.Config.ApplicationSettings.ImplantPlanningMode || DentalData.ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.ExtractSurgicalGuideBottomProcessorUseAutoDetection);  } }


        /// <summary>
        /// DataContext is the control itself, so the XAML binds directly to properties such as
        /// IsRegionMarked and UseBrushApproach.
        /// </summary>
        public ExtractMeshSelectionControl()
        {

            InitializeComponent();
            VisualTreeConfigurator.Walk(this);

            DataContext = this;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it: it returns at the first await while
        /// detection keeps running.
        /// </summary>
        public async void InitializeAfterLoad()
        {
            SwitchMode();           
            if (IsAutoDetectionApplicable)
            {
                await AutomaticallyDetectSelection();
            }
            
        }


        /// <summary>
        /// Returns early when there is no processor or input mesh. Both cleanups run first so scene
        /// handlers are not registered twice and an old brush tool is disposed before a new one
        /// replaces it. The mode-specific UI update runs only when a tool was set up, but
        /// UpdateUIAfterModeSwitch and the base-mesh visibility update run every time.
        /// </summary>
        public void SwitchMode()
        {
            if (this.Processor == null || this.Processor.GetInputMesh() == null)
            {
                return;
            }

            CleanupBrushTool();
            CleanupSplineTool();

            if (Processor.UseBrushApproach)
            {
                InitializeBrushTool();
                UpdateUIAfterChangesMade();
            }
            else if (Processor.UseSplineApproach)
            {
                InitializeSplineTool();
                UpdateUIAfterChangesMade();
            }
            UpdateUIAfterModeSwitch();
            Processor.GuideDesignInformation.ShowHideBaseMeshForJaw(JawTypeForVisibleToothParts, true, true);

        }

        /// <summary>
        /// PrepareAction runs before the supported modes are read. Button visibility follows the
        /// supported flags. The initial mode is spline when spline is supported and a spline backup
        /// exists, brush is unsupported, or no brush backup exists. Otherwise it is brush.
        /// Examples: both supported with no backups gives spline. Both supported with only a brush
        /// backup gives brush. Brush only gives brush.
        /// </summary>
        public void PrepareControlAction()
        {
            Processor.PrepareAction();
            if (Processor.GetSupportedExtractionModes() == ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes.None)
            {
                throw new Exception("Dear developer, the processor has to at least support 1 extraction mode");
            }
            ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes supportedModes = Processor.GetSupportedExtractionModes();
            
            bool supportsSpline = (supportedModes & ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes.Spline) != 0;
            bool supportsBrush = (supportedModes & ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes.Brush) != 0;
            // This second check catches a non-None value that sets neither the Spline nor the
            // Brush flag, which the None test above lets through.
            if (!supportsSpline && !supportsBrush)
            {
                throw new Exception("At least one extraction mode has to be available");

            }

            this.splineTool.Visibility = supportsSpline ? Visibility.Visible : Visibility.Collapsed;
            this.brushTool.Visibility = supportsBrush ? Visibility.Visible :  Visibility.Collapsed;

            this.splineTool.ToolTip = ConfigBase.Translation["DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor.SplineButton.Tooltip"];
            this.brushTool.ToolTip = ConfigBase.Translation["DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor.BrushButton.Tooltip"];
            if (supportsSpline && (Processor.SplineBackupExists() || !supportsBrush || !Processor.BrushBackupExists()))
            {
                this.Processor.SetExtractionMode(ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes.Spline);
            }
            else
            {
                this.Processor.SetExtractionMode(ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes.Brush);   
            }


        }

        /// <summary>
        /// IsRegionMarked is computed from the processor, so the binding only refreshes when this
        /// is called.
        /// </summary>
        public void UpdateRegionMarkedBinding()
        {
            RaisePropertyChanged("IsRegionMarked");
        }

        /// <summary>
        /// Dispatcher.Invoke runs the handlers synchronously on the UI thread, so this works even
        /// when called from a worker thread.
        /// </summary>
        public void UpdateUIAfterChangesMade()
        {
            UpdateRegionMarkedBinding();
            Dispatcher.Invoke(UpdateUIAfterChanges, new object[2]);
        }

        /// <summary>
        /// Same sequence as InitializeAfterLoad, with the auto-detection condition written out
        /// instead of read from IsAutoDetectionApplicable.
        /// </summary>
        public async void OnTabChange()
        {
            SwitchMode();

            if (!IsRegionMarked)
            {
                if (!DentalData.Config.ApplicationSettings.ImplantPlanningMode || (DentalData.ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.ExtractSurgicalGuideBottomProcessorUseAutoDetection))
                {                    
                    await AutomaticallyDetectSelection();
                }
            }

        }

        /// <summary>
        /// The undo information is created once and kept on the processor, so it survives switching
        /// modes and is shared with undoRedoControl. Each handler is removed before it is added, so
        /// repeated calls leave exactly one subscription. Any existing brush region is then turned
        /// into a border spline so a switch from brush to spline keeps the marking.
        /// </summary>
        public void InitializeSplineTool()
        {
            if (Processor.UndoRedoControlInformation == null)
            {
                this.Processor.UndoRedoControlInformation = new UndoRedoControlInformation();
            }

            undoRedoControl.UndoRedoControlInformation = Processor.UndoRedoControlInformation;

            undoRedoControl.OnUndoRedoAfter -= undoRedoControl_OnUndoRedoAfter;
            undoRedoControl.OnUndoRedoAfter += undoRedoControl_OnUndoRedoAfter;  
            Processor.GetScene().MouseDoubleClick -= OnMouseDoubleClick;
            Processor.GetScene().MouseDoubleClick += OnMouseDoubleClick;
            Processor.RestoreAndSetupSplineCurve();
            Processor.ConvertBrushRegionToBorderSplineCurve();

        }

        /// <summary>
        /// Processor is not null-checked here; SwitchMode only calls this after confirming a
        /// processor exists.
        /// </summary>
        public void CleanupSplineTool()
        {
            if (this.undoRedoControl != null)
            {
                this.undoRedoControl.OnUndoRedoAfter -= undoRedoControl_OnUndoRedoAfter;
            }
            if (this.Processor.GetScene() != null)
            {
                this.Processor.GetScene().MouseDoubleClick -= OnMouseDoubleClick;
            }
            
        }

        /// <summary>
        /// Builds a brush that works only on the input mesh and hides the tool's automatic,
        /// mesh-selection, delete, invert and inverse-brush controls. The Mark All button is
        /// relabelled and wired to ClearBrushMarking_Click. The tool defaults to the eraser with
        /// size 10. The tool's texture id goes to the processor so both refer to the same marking
        /// texture.
        /// </summary>
        public void InitializeBrushTool()
        {            
            m_BrushTool = new Registration3DToolBrush(Processor.GetScene(), new List<ToothPart>() { Processor.GetInputMesh() }, ExtractViewerObjectFromOtherViewerObjectProcessor.MarkFeatureLabel, RegistrationMarkerGetColorDelegate, new ToothPartTypeCollection() { Processor.GetInputMesh().PartType });


            m_BrushTool.SetInitialSelectionForAllParts(true);

            m_BrushTool.buttonMarkAutomatic.Visibility = Visibility.Collapsed;
            m_BrushTool.sliderAutomaticMarkingDistance.Visibility = Visibility.Collapsed;
            m_BrushTool.panelMeshSelection.Visibility = Visibility.Collapsed;
            m_BrushTool.panelMeshTypeSelection.Visibility = Visibility.Collapsed;
            m_BrushTool.buttonDeleteMarks.Visibility = Visibility.Collapsed;
            m_BrushTool.buttonInvertMarks.Visibility = Visibility.Collapsed;
            m_BrushTool.checkBoxInverseBrush.Visibility = Visibility.Collapsed;
            m_BrushTool.buttonMarkAll.Content = ConfigBase.Translation["ExtractViewerObjectFromOtherViewerObjectProcessor.MarkerTool.DeleteAllMarkings"];

            
            m_BrushTool.BrushSlider.Description = ConfigBase.Translation["ExtractViewerObjectFromOtherViewerObjectProcessor.MarkerTool.BrushSizeLabel"] ;            
            m_BrushTool.BrushSlider.ButtonsVisible = false;
            m_BrushTool.BrushSizeSlider.Value = 10;
            m_BrushTool.BrushSizeSlider.Slider.Margin = new Thickness(0, -4, 0, 4);
            m_BrushTool.BrushRadiusIgnoringCurvature = 0;
            m_BrushTool.BrushType = FreeformBrushType.Eraser;
            m_BrushTool.Margin = new Thickness(0, -4, 0, 0);

            this.BrushTool.Content = m_BrushTool;
            this.m_BrushTool.buttonMarkAll.Click += ClearBrushMarking_Click;
            
            m_BrushTool.BrushRemoveModeByDefault = true;
            this.Processor.BrushTextureId = this.m_BrushTool.TextureID;
            // Weights are stored with 0 first. If an output mesh already exists, the marking is
            // restored from metadata. Otherwise it is rebuilt from the border spline, which lets a
            // spline drawn earlier carry over into brush mode.
            this.Processor.StoreDeformationWeights(0);
            if (this.Processor.GetOutputMesh() != null)
            {
                this.Processor.RestoreDeformationWeightsFromMetaData();                
            }
            else
            {              
                this.Processor.ConvertBorderSplineCurveToBrushRegion(AsyncHelper.WatchDog);
            }
           
        }

        /// <summary>
        /// The click handler is removed before Dispose, and the field is nulled so a second call
        /// does nothing. If the scene is null, the tool is neither disposed nor released.
        /// </summary>
        public void CleanupBrushTool()
        {
            if(m_BrushTool != null && this.Processor.GetScene() != null)
            {
                this.m_BrushTool.buttonMarkAll.Click -= ClearBrushMarking_Click;
                m_BrushTool.Dispose();
                m_BrushTool = null;
            }
              
        }

        /// <summary>
        /// Returns true once detection completes, whatever its RetVal. In brush mode the selection
        /// is reset, and the spline is converted to a brush region only when detection returned ok.
        /// A user break deletes the curves, clears the mesh, restores the per-mode starting state
        /// and returns false. The finally block refreshes the UI on every path, including that
        /// false return and any other exception, which still propagates.
        /// </summary>
        public async Task<bool> AutomaticallyDetectSelection()
        {

            try
            {

                await AsyncHelper.callFuncAsync(() =>
                {
                    var res = Processor.AutomaticallyDetectBorderSplineCurve(AsyncHelper.WatchDog);

                    if (Processor.UseBrushApproach)
                    {
                        m_BrushTool.SetInitialSelectionForAllParts(true);
                        if (res == RetVal.ok) 
                        {
                            Processor.ConvertBorderSplineCurveToBrushRegion(AsyncHelper.WatchDog);
                        }
                    }

                });
            }
            catch (UserBreakException)
            {                                            
                if (Processor != null)
                {
                    Processor.DeleteSplineCurves();                
                    Processor.CleanupMesh();
                    if (Processor.UseSplineApproach)
                    {
                        Processor.RemoveMarkingTexture();
                        Processor.RestoreAndSetupSplineCurve();
                    }
                    else if (Processor.UseBrushApproach)
                    {
                        m_BrushTool.SetInitialSelectionForAllParts(true);
                    }
                }                
                return false;
            }
            finally
            {
                UpdateUIAfterChangesMade();
            }

            return true;
        }

        /// <summary>
        /// Images and texts change only for the six processor types above, and only for the active
        /// approach. PropertyChanged for both images is raised in every case, even when nothing was
        /// assigned.
        /// </summary>
        public void UpdateUIAfterModeSwitch()
        {
            if (IsSurgicalGuideExtractGingivaContactSurfaceProcessor)
            {
                RaisePropertyChanged("UseBrushApproach");
                RaisePropertyChanged("UseSplineApproach");
                if (Processor.UseBrushApproach)
                {
                    PreviewImage1 = ConfigBase.Icon["ExtractSurgicalGuideBottomBrush1"];
                    PreviewImage2 = ConfigBase.Icon["ExtractSurgicalGuideBottomBrush2"];
                    PleaseExtract.Text = ConfigBase.Translation["DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor.ExplanationText.BrushTool"];
                    PopupTextGoodExample.Text = ConfigBase.Translation["DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor.PopupTextBrush"];
                    PopupTextBadExample.Text = ConfigBase.Translation["DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor.PopupTextBrush2"];
                    PopupTextGoodExampleExplanation.Text = ConfigBase.Translation["DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor.ExplanationText.BrushToolPartA"];
                    PopupTextBadExampleExplanation.Text = ConfigBase.Translation["DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor.ExplanationText.BrushToolPartB"];
                }
                else if (Processor.UseSplineApproach)
                {
                    PreviewImage1 = ConfigBase.Icon["ExtractSurgicalGuideBottomSpline1"];
                    PreviewImage2 = ConfigBase.Icon["ExtractSurgicalGuideBottomSpline2"];
                    PleaseExtract.Text = ConfigBase.Translation["DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor.ExplanationText.SplineTool"];
                    PopupTextGoodExample.Text = ConfigBase.Translation["DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor.PopupTextCurve"];
                    PopupTextBadExample.Text = ConfigBase.Translation["DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor.PopupTextCurve2"];
                    PopupTextGoodExampleExplanation.Text = ConfigBase.Translation["DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor.ExplanationText.SplineToolPartA"];
                    PopupTextBadExampleExplanation.Text = ConfigBase.Translation["DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor.ExplanationText.SplineToolPartB"];
                }
            }

            RaisePropertyChanged("PreviewImage1");
            RaisePropertyChanged("PreviewImage2");
        }

        /// <summary>
        /// result starts as ok, so when no region is marked nothing is extracted and the method
        /// returns true. The lambda assigns the captured result on the worker. Neither approach
        /// gives kInvalidArguments, then CleanupMesh and false. A user break cleans the mesh and
        /// returns false directly.
        /// </summary>
        public async Task<bool> ExtractMesh()
        {
            RetVal result = RetVal.ok;

            if (Processor.IsRegionMarked())
            {
                try
                {
                    await AsyncHelper.callFuncAsync(() =>
                    {
                        if (Processor.UseBrushApproach)
                        {
                            result = Processor.ExtractBrushMethod(AsyncHelper.WatchDog);
                        }
                        else if (Processor.UseSplineApproach)
                        {
                            result = Processor.ExtractSplineMethod(AsyncHelper.WatchDog);

                        }
                        else
                        {
                            result = RetVal.kInvalidArguments;
                        }

                    });

                }
                catch (UserBreakException)
                {
                    if (Processor != null)
                    {
                        Processor.CleanupMesh();
                    }
                    return false;
                }
            }

            if (result != RetVal.ok && Processor != null)
            {
                Processor.CleanupMesh();
            }

            return result == RetVal.ok;
        }

        /// <summary>
        /// In spline mode the double-click handler is detached while the selection is hidden, so
        /// double-clicks no longer reach the processor.
        /// </summary>
        public void HideSelection()
        {
            Processor.HideSelection();
            if (Processor.ExtrationMode == ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes.Spline)
            {
                Processor.GetScene().MouseDoubleClick -= OnMouseDoubleClick;
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription even if ShowSelection
        /// is called twice.
        /// </summary>
        public void ShowSelection()
        {
            Processor.ShowSelection();
            if (Processor.ExtrationMode == ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes.Spline)
            {
                Processor.GetScene().MouseDoubleClick -= OnMouseDoubleClick;
                Processor.GetScene().MouseDoubleClick += OnMouseDoubleClick;
            }
        }



        /// <summary>
        /// The sender decides the target mode. Marking is discarded and the tools rebuilt only when
        /// the processor accepts the mode (SetExtractionMode returns true); a rejected mode leaves
        /// everything as it was.
        /// </summary>
        private void SwitchMode_Click(object sender, RoutedEventArgs e)
        {

            ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes newMode = ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes.None;

            if (sender == this.splineTool)
            {
                newMode = ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes.Spline;
            }
            else if (sender == this.brushTool)
            {
                newMode = ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes.Brush;
            }

            if (newMode != ExtractViewerObjectFromOtherViewerObjectProcessor.ExtractionModes.None && Processor.SetExtractionMode(newMode))
            {
                Processor.CleanupMesh();
                Processor.RemoveMarkingTexture();
                SwitchMode();
            }
        }

        /// <summary>
        /// SaveStep is called before CleanupMesh, so the state before clearing is stored first.
        /// </summary>
        private void ClearBrushMarking_Click(object sender, RoutedEventArgs e)
        {
            Processor.SaveStep();
            Processor.CleanupMesh();
            UpdateUIAfterChangesMade();
        }

        /// <summary>
        /// Clears the curves, the mesh result and the marking texture together, so no stale marking
        /// remains visible after the spline is gone.
        /// </summary>
        private void ClearSpline_Click(object sender, RoutedEventArgs e)
        {
            Processor.ClearSplineCurves();
            Processor.CleanupMesh();
            Processor.RemoveMarkingTexture();
            UpdateUIAfterChangesMade();
        }

        private async void DetectMarginSpline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await AutomaticallyDetectSelection();

            }
            catch (UserBreakException)
            {

            }
        }

        /// <summary>
        /// The boolean from ExtractMesh is discarded. UpdateUIAfterMeshChanges is raised in
        /// finally, so the host is notified after success, failure or a break alike.
        /// </summary>
        private async void ExtractBottom_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                await ExtractMesh();
            }
            catch (UserBreakException)
            {

            }
            finally
            {
                this.Dispatcher.Invoke(UpdateUIAfterMeshChanges, new object[2]);
            }

        }

        /// <summary>
        /// The scene raises Windows Forms mouse events, so the button is checked with the WinForms
        /// enum. Only left double-clicks are forwarded.
        /// </summary>
        private void OnMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Processor.OnMouseDoubleClick();
                this.UpdateUIAfterChangesMade();
            }
        }

        /// <summary>
        /// Each undo or redo step is followed by a UI refresh so IsRegionMarked and the host
        /// reflect the restored state.
        /// </summary>
        private void buttonUndo_Click(object sender, RoutedEventArgs e)
        {
            Processor.UndoStep();
            this.UpdateUIAfterChangesMade();
        }

        private void buttonRedo_Click(object sender, RoutedEventArgs e)
        {
            Processor.RedoStep();
            this.UpdateUIAfterChangesMade();
        }

        /// <summary>
        /// Both flags are ignored, and the UI refreshes after any undo or redo unless the processor
        /// has been cleared.
        /// </summary>
        private void undoRedoControl_OnUndoRedoAfter(bool isUndoOtherwiseRedo, bool result)
        {
            if (Processor == null)
            {
                return;
            }

            this.UpdateUIAfterChangesMade();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is null when nothing has subscribed, hence the check. Callers pass property
        /// names as strings, so these must match the property names exactly.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }




    }
}
