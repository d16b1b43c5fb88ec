/*
 * Lets the user paint, on a source jaw scan, the faces whose geometry is to be transferred onto a
 * target jaw scan, and then runs that transfer. PrepareControlActionAsync saves the scene flags,
 * hides every other part, makes the target half transparent and unclickable, starts texture
 * painting, calls PrepareAction and shows a first suggested area. Painting ties the processor's
 * two-colour texture to the scene's freeform brush, and the brush size slider drives the brush
 * weight function. Apply fills holes from the marked faces on a background call, Accept finalizes
 * and Reject undoes, and both then dispose, which stops painting and restores the saved flags. The
 * static CreateProcessor disposes the previously created control and processor before building a
 * new pair and its tool window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using Color = System.Drawing.Color;
using Colors = System.Windows.Media.Colors;

namespace DentalProcessorControls
{
    /// <summary>
    /// Control for painting the area where the scan shall be transferred to.
    /// </summary>
    public partial class TransferSurfaceGeometryProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Set through the Processor setter and set to null again at the end of Dispose, which is
        /// why the async handlers check it after each await.
        /// </summary>
        TransferSurfaceGeometryProcessor m_processor;
        bool appliedOnce = false;
        /// <summary>
        /// Set only by ReattachExistingProcessorAsync; PrepareControlActionAsync uses it to decide
        /// whether Accept is enabled before anything is applied.
        /// </summary>
        bool _isReattached = false;
        /// <summary>
        /// Guards Start/StopSegmentationPainting so the texture is disabled and settings reset only
        /// when painting was actually started.
        /// </summary>
        bool segmentationPaintingRunning = false;

        /// <summary>
        /// new Control
        /// </summary>
        public TransferSurfaceGeometryProcessorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the processor used by this control.
        /// </summary>
        public override IProcessor Processor {
            get {
                return m_processor;
            }
            set {
                // A processor of any other type makes this cast throw; null passes through, which
                // Dispose relies on.
                m_processor = (TransferSurfaceGeometryProcessor)value;
            }
        }

        /// <summary>
        /// Colours are read from the configuration on every access rather than cached.
        /// </summary>
        private System.Drawing.Color BrushColor => Config.ColorParams.GetColor("ToothSegmentation.BrushColor");
        private System.Drawing.Color EraseBrushColor => Config.ColorParams.GetColor("ToothSegmentation.EraseBrushColor");

        private System.Drawing.Color SelectedColor => Config.ColorParams.GetColor("ToothSegmentation.Selected");

        private System.Drawing.Color NotSelectedColor => Config.ColorParams.GetColor("ToothSegmentation.Notselected");

        /// <summary>
        /// free the satisfied parts
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless: Accept, Reject and KillProc may all dispose
            // the control, and the first call nulls Processor.
            if (Processor == null)
                return;

            try
            {
                // free what has to be freed first
                StopSegmentationPainting();

                // Puts back the flags saved in PrepareControlActionAsync; painting is stopped
                // first so the paint texture is removed before visibility and transparency are
                // restored.
                RestoreTransparencyAndMouseColliderFlag();
                RestoreVisibilityFlags();
            }
            finally
            {
                // Runs even if restoring throws, so the base is disposed and the processor
                // reference dropped in every case.
                base.Dispose(disposing);
                Processor = null;
            }
        }

        public override async Task ReattachExistingProcessorAsync(IProcessor processor)
        {
            _isReattached = true;
            // Undoes the processor's action on the source scan before preparing again; because
            // _isReattached is now true, Accept is enabled at once.
            m_processor.UndoAction(m_processor.SourceJawScan);
            await PrepareControlActionAsync();
        }

        /// <summary>
        /// initialize control elements and show the suggested area for the transfer
        /// </summary>
        public override async Task PrepareControlActionAsync()
        {
            // Must run before any visibility, opacity or collider change below, otherwise Dispose
            // would restore the modified values.
            SaveTransparencyAndMouseColliderFlag();
            SaveVisibilityFlags();

            // allow accepting right away only when jaw has been reattached
            AcceptEnabled = _isReattached;

            // hide everything except of source and target mesh
            foreach (var item in GetJaw().AllParts.Where(p => p != m_processor.TargetJawScan && p != m_processor.SourceJawScan).ToList())
                item.Visible = false;

            if (m_processor.TargetJawScan != null)
            {
                // The target only serves as a half-transparent reference and takes no mouse hits,
                // so brush strokes land on the source.
                m_processor.TargetJawScan.IsMouseCollider = MouseColliderState.None;
                m_processor.TargetJawScan.Visible = true;
                m_processor.TargetJawScan.Opacity = 0.5;
            }
            if (m_processor.SourceJawScan != null)
            {
                m_processor.SourceJawScan.Visible = true;
                m_processor.SourceJawScan.Opacity = 1;
                // Only the source mesh collides with the mouse, making it the painting surface.
                m_processor.SourceJawScan.IsMouseCollider = MouseColliderState.OnlyMesh;

                // Merging confidential files is not possible
                if (m_processor.SourceJawScan.IsConfidentialByFileNameCheckOnly ||
               m_processor.SourceJawScan.OutputAsForgedMeshOnly ||
               m_processor.SourceJawScan.IsMeshForbiddenToBeUsedForLibraryPurposesBecauseOfLicenseIssues)
                {
                    // The session event is recorded, then the control stops before painting starts
                    // or PrepareAction runs; the flags have already been saved and other parts
                    // hidden at this point.
                    ErrorReporting.AddSessionEvent("ScanMergeForbiddenDueToConfidentialFile");
                    throw new StopProcessorControlWithoutErrorException("Confidential source mesh");
                }
            }

            GetScene().EnforceDrawNow();

            StartSegmentationPainting();

            m_processor.PrepareAction();

            // Show suggestion for target jaw by marking some faces on the source jaw
            float suggestDist = (float)suggestDistSlider.Value.GetValueOrDefault(0.05f);
            // Control values are read on the UI thread before the background call; if a value is
            // null, the defaults are 0.05, true and true.
            bool includeRegionsWithoutHoles = chkIncludeRegionsWithoutHoles.IsChecked.GetValueOrDefault(true);
            bool includeBoundaryRegions = chkBoundary.IsChecked.GetValueOrDefault(true);

            // The lambda returns true only because the helper runs a function; ShowSuggestion
            // itself is what marks the suggested faces.
            await AsyncAwaitHelper.callFuncAsync(() =>
            {
                m_processor.ShowSuggestion(suggestDist, includeRegionsWithoutHoles, includeBoundaryRegions);

                return true;
            });

            // update transparency and visibility flag outside CheckInOutHandler and thereby not doing a checkout in between VM setting and Undo/do action for
            // every visibility change.
            UpdateTransparencyAndVisibilityFlag();
        }

        /// <summary>
        /// FinalizeAction commits the changed data, then Dispose restores the scene; the result is
        /// always true.
        /// </summary>
        public override bool Accept()
        {
            // finalize action (overwrite backup with changed data)
            m_processor.FinalizeAction();
            Dispose();
            return true;
        }

        /// <summary>
        /// Unlike reattaching, which passes the source scan, Reject calls UndoAction with null.
        /// </summary>
        public override bool Reject()
        {
            // undo action
            m_processor.UndoAction(null);
            Dispose();
            return true;
        }

        /// <summary>
        /// Static and shared by all instances: they hold only the most recently created processor,
        /// control and tool window, which KillProc disposes.
        /// </summary>
        private static IProcessor proc = null;
        private static IProcessorControl _control;
        private static DentalToolWindow _dtw;


        /// <summary>
        /// create new transfer surface geometry processor
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="ApplicableTeeth"></param>
        public static void CreateProcessor(ProcessorFactory factory, List<Tooth> ApplicableTeeth)
        {
            // Tears down any earlier pair so only one transfer window's objects are tracked at a
            // time.
            KillProc();

            _control = factory.CreateControlAndProcessor(out proc, typeof(TransferSurfaceGeometryProcessor), ApplicableTeeth);

            ControlHostDialog ClientArea = new ControlHostDialog(_control, true, chd_OnControlHostClosed);
            // The scene comes from the first part of the first applicable tooth's jaw, so an empty
            // ApplicableTeeth list throws here; the title key is the processor type name plus
            // ".Title".
            _dtw = new DentalToolWindow(null, ApplicableTeeth[0].Jaw.AllParts[0].Scene, ClientArea, ConfigBase.Translation[proc.GetType().ToString() + ".Title"], "TransferSurfaceGeometryProcessor", true);


            // Showing is queued on the calling thread's dispatcher, so CreateProcessor returns
            // before the window appears.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => _dtw.Show()));

        }
        /// <summary>
        /// Each disposal sits in its own try so a failing control dispose does not leave the
        /// processor undisposed; the control goes first because its Dispose still uses the
        /// processor to restore the scene.
        /// </summary>
        static void KillProc()
        {
            try
            {
                if (_control != null)
                {
                    _control.Dispose();
                    _control = null;
                }
            }
            catch (Exception)
            {

            }

            try
            {
                if (proc != null)
                {
                    proc.Dispose();
                    proc = null;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Closing the host dialog disposes the static control and processor.
        /// </summary>
        static void chd_OnControlHostClosed(object sender, EventArgs e)
        {
            KillProc();
        }

        /// <summary>
        /// Also fires when Shift plus the mouse wheel changes the slider, because
        /// StartSegmentationPainting hands it to the scene.
        /// </summary>
        private void brushSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            UpdateBrush();
        }

        private async void applyCorrection_Click(object sender, RoutedEventArgs e)
        {
            bool userBreak = false;
            // The using block restores the processor's async settings changed below once the apply
            // finishes or fails.
            using (new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
            {
                try
                {
                    // The source is hidden while the transfer runs; the finally block shows it
                    // again unless the user cancelled.
                    m_processor.SourceJawScan.Visible = false;
                    ProcessorAsyncSettings.EnableCancel = true;
                    // Cancelling is allowed for the transfer, unlike the suggestion, and btnApply
                    // is the control the helper replaces while it runs.
                    ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = btnApply;

                    bool fromDifferentMesh = chkFromDifferentMesh.IsChecked.GetValueOrDefault(false);

                    var ret = await AsyncAwaitHelper.callFuncAsync(() => m_processor.FillHolesWithMarkedRegions(AsyncAwaitHelper.WatchDog, fromDifferentMesh));


                    // if processor is null because of using undo/redo or cancel button
                    if (m_processor == null)
                        return;

                    // Turning a cancel into UserBreakException sets userBreak, so the source stays
                    // hidden afterwards.
                    if (ret == RetVal.OperationCancelled)
                        throw new UserBreakException();

                    if (ret == RetVal.InvalidInputData)
                        throw new ToothProcessorException("InvalidInputData");

                    // OK and Partly get their own messages, and any other result besides cancel
                    // and invalid input shows the not-all-successful warning.
                    if (ret == RetVal.OK)
                        SolverenNotification.Show(ConfigBase.Translation["TransferSurfaceGeometryProcessor.Successfull"], Title, System.Windows.MessageBoxImage.Information);
                    else if (ret == RetVal.Partly)
                        SolverenNotification.Show(ConfigBase.Translation["TransferSurfaceGeometryProcessor.SuccessfullPartially"], Title, System.Windows.MessageBoxImage.Warning);
                    else
                        SolverenNotification.Show(ConfigBase.Translation["TransferSurfaceGeometryProcessor.NotAllSuccessfull"], Title, System.Windows.MessageBoxImage.Warning);

                    // The marks are cleared through MarkNone and only then is Accept enabled, so a
                    // successful apply is needed before accepting a non-reattached jaw.
                    resetCorrection_Click(null, null);
                    AcceptEnabled = true;

                }
                catch (UserBreakException)
                {
                    Trace.WriteLine("user break");
                    userBreak = true;
                }
                catch (ToothProcessorException toothException)
                {
                    toothException.ShowToothProcessorErrorToUser(false, ConfigBase.Translation["TransferSurfaceGeometryProcessor.NotAllSuccessfull"], Title);
                }
                catch (Exception ex)
                {
                    // Other exceptions are wrapped and rethrown out of this async void handler
                    // onto the UI synchronization context.
                    throw new Exception("TransferSurfaceGeometryProcessor crash", ex);
                }
                finally
                {
                    // no need to hide the source mesh, as an undo/accept for this step will change it anyway
                    if (!userBreak && m_processor != null && m_processor.SourceJawScan != null)
                        m_processor.SourceJawScan.Visible = true;
                }
            }
        }

        private void resetCorrection_Click(object sender, RoutedEventArgs e)
        {
            m_processor.MarkNone();
        }

        private void markAll_Click(object sender, RoutedEventArgs e)
        {
            m_processor.MarkAll();
        }

        /// <summary>
        /// Recomputes the suggestion with the current slider and checkbox values, with no cancel
        /// option, replacing selectionButtons while it runs.
        /// </summary>
        private async void suggestArea_Click(object sender, RoutedEventArgs e)
        {
            using (new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
            {
                try
                {
                    float suggestDist = (float)suggestDistSlider.Value.GetValueOrDefault(0.05f);
                    bool includeRegionsWithoutHoles = chkIncludeRegionsWithoutHoles.IsChecked.GetValueOrDefault(true);
                    bool includeBoundaryRegions = chkBoundary.IsChecked.GetValueOrDefault(true);
                    ProcessorAsyncSettings.EnableCancel = false;
                    ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = selectionButtons;

                    await AsyncAwaitHelper.callFuncAsync(() =>
                    {
                        m_processor.ShowSuggestion(suggestDist, includeRegionsWithoutHoles, includeBoundaryRegions);

                        return true;
                    });

                }
                catch (UserBreakException)
                {
                    Trace.WriteLine("user break");
                }
            }
        }
        /// <summary>
        /// If painting is already running it is stopped first, so a second start does not stack
        /// textures or brush settings.
        /// </summary>
        protected virtual void StartSegmentationPainting()
        {
            if (m_processor == null)
                return;

            if (segmentationPaintingRunning == true)
                StopSegmentationPainting();


            // In case a timeout occured during the check
            if (m_processor == null)
                return;
            TemporaryDisableDistanceToAntagonist(true);
            // Index 0 holds the unselected colour and index 1 the selected colour, in the order
            // SwitchToTexture receives them.
            Color[] colors = new[] { NotSelectedColor, SelectedColor };

            int textureID = m_processor.SwitchToTexture(colors);

            // A negative id means no texture was created, and painting setup ends here without
            // setting the running flag.
            if (textureID < 0)
            {
                StopSegmentationPainting();
                return;
            }

            FreeformSettings freeformSettings = FreeformSettings.GetDefaultSettings();


            // This weight function is temporary; UpdateBrush below replaces it with one built from
            // the slider value.
            freeformSettings.wfnc = WeightFunction.equalDistribution(2.0f, Single.MaxValue);
            freeformSettings.type = FreeformType.AdaptivMinErrorErrorFunction;
            freeformSettings.TextureId = textureID;
            freeformSettings.brushType = FreeformBrushType.Artificial;
            freeformSettings.DeformationWeightBrushLevelCount = 0; // deactivate artifical weights

            GetScene().ShowBrushOnMeshes = true;

            GetScene().ShowFreeformBrushOnMesh = false;
            GetScene().BrushClipValue = 1f;

            GetScene().ShowFreeformBrushOnMesh_SetBrushColors(EraseBrushColor, BrushColor, BrushColor, BrushColor);
            // Shift plus mouse wheel moves brushSizeSlider, whose ValueChanged handler calls
            // UpdateBrush.
            GetScene().MouseWheelShiftSlider = brushSizeSlider;

            GetScene().FreeformSettings = freeformSettings;
            GetScene().FreeformButtons = ViewerMouseButtons.Left;

            UpdateBrush();

            // Set last, only after setup completed, so StopSegmentationPainting undoes only a full
            // setup.
            segmentationPaintingRunning = true;
        }


        /// <summary>
        /// Reverses StartSegmentationPainting: distance to antagonist is re-enabled, default
        /// freeform settings are restored and the paint texture is removed.
        /// </summary>
        protected virtual void StopSegmentationPainting()
        {
            if (segmentationPaintingRunning == false)
                return;

            TemporaryDisableDistanceToAntagonist(false);

            GetScene().FreeformSettings = FreeformSettings.GetDefaultSettings();

            // remove texture
            m_processor.DisableTexture();

            segmentationPaintingRunning = false;
        }

        protected virtual void UpdateBrush()
        {
            if (m_processor == null)
                return;

            // Reads the current settings, changes only the weight function and writes them back,
            // keeping texture id and brush type; for slider value 3 this gives
            // equalDistribution(3, 10.0), and a null value uses 1.0.
            FreeformSettings freeformSettings = GetScene().FreeformSettings;

            // adapt to new brush size range here 
            freeformSettings.wfnc = WeightFunction.equalDistribution(brushSizeSlider.Value.GetValueOrDefault(1.0f), 10.0);

            GetScene().FreeformSettings = freeformSettings;
            GetScene().EnforceDrawNow();
        }
    }
}
