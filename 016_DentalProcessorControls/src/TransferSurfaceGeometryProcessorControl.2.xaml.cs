/*
 * A WPF control that drives a TransferSurfaceGeometryProcessor. Preparation hides every other jaw
 * part, shows the target scan at half opacity and the source scan opaque, and starts texture
 * painting so regions on the scans can be marked with a two-colour brush. It then shows an initial
 * suggestion. Applying the correction fills holes from the marked regions on a worker task. Accept
 * finalizes the processor and Reject undoes it, and both then dispose the control. The static
 * fields hold a single control, processor and tool window, which CreateProcessor replaces after
 * disposing any earlier pair.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for TransferSurfaceGeometryProcessorControl.xaml
    /// </summary>
    public partial class TransferSurfaceGeometryProcessorControl : IProcessorControl
    {
        #region Properties
        /// <summary>
        /// Colours are looked up in the configuration on every access rather than cached, so
        /// configuration changes show up the next time painting starts.
        /// </summary>
        private Color BrushColor => DentalData.Config.ColorParams.GetColor("ToothSegmentation.BrushColor");
        private Color EraseBrushColor => DentalData.Config.ColorParams.GetColor("LoadSingleToothmodelProcessorNew.EraseBrushColor");
        private Color SelectedColor => DentalData.Config.ColorParams.GetColor("ToothSegmentation.Selected");
        private Color NotSelectedColor => DentalData.Config.ColorParams.GetColor("ToothSegmentation.Notselected");
        /// <summary>
        /// The setter casts, so assigning a processor of any other type throws
        /// InvalidCastException.
        /// </summary>
        public override IProcessor Processor { get => m_processor; set => m_processor = (TransferSurfaceGeometryProcessor)value; }
        #endregion

        private TransferSurfaceGeometryProcessor m_processor;
        private bool appliedOnce = false;
        /// <summary>
        /// Guards StopSegmentationPainting so scene settings and the texture are restored only once
        /// per start.
        /// </summary>
        private bool segmentationPaintingRunning = false;
        /// <summary>
        /// Static, so only one control created by CreateProcessor is alive at a time; KillProc
        /// disposes the previous one.
        /// </summary>
        private static IProcessorControl _control;
        /// <summary>
        /// Dentaltoolwindow
        /// </summary>
        private static DentalToolWindow _dtw;

        public TransferSurfaceGeometryProcessorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Painting is stopped first, then transparency and mouse-collider flags, then visibility
        /// flags are restored, undoing what PrepareControlActionAsync set up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            StopSegmentationPainting();
            RestoreTransparencyAndMouseColliderFlag();
            RestoreVisibilityFlags();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Flags are saved before anything is changed, so Dispose can put them back.
        /// </summary>
        public async override Task PrepareControlActionAsync()
        {
            SaveTransparencyAndMouseColliderFlag();
            SaveVisibilityFlags();
            // Stays disabled until applyCorrection_Click finishes without an exception.
            AcceptEnabled = false;

            // Every part except the two scans is hidden; a null scan matches nothing, so it hides
            // nothing extra.
            List<ToothPart> listParts = GetJaw().AllParts.Where(p => p != m_processor.TargetJawScan && p != m_processor.SourceJawScan).ToList();

            foreach (ToothPart p in listParts)
            {
                p.Visible = false;
            }

            if (m_processor.TargetJawScan != null)
            {
                // The source scan gets DynamicAndKinematic below, while the target scan is limited
                // to KinematicOnly.
                m_processor.TargetJawScan.IsMouseCollider = DentalBaseDotNet.MouseColliderState.KinematicOnly;
                m_processor.TargetJawScan.Visible = true;
                m_processor.TargetJawScan.Opacity = 0.5;
            }

            if (m_processor.SourceJawScan != null)
            {
                m_processor.SourceJawScan.Visible = true;
                m_processor.SourceJawScan.Opacity = 1;
                m_processor.SourceJawScan.IsMouseCollider = DentalBaseDotNet.MouseColliderState.DynamicAndKinematic;
            }
            // Forces a redraw with the new visibility before painting begins.
            GetScene().EnforceDrawNow();
            StartSegmentationPainting();

            // PrepareAction runs before ShowSuggestion, which is then run on a worker task.
            m_processor.PrepareAction();

            // A null slider value falls back to 0.05, and null checkbox states fall back to true;
            // suggestArea_Click uses the same defaults.
            float suggestDist = (float)suggestDistSlider.Value.GetValueOrDefault(0.05f);
            bool includeRegionsWithoutHoles = chkIncludeRegionsWithoutHoles.IsChecked.GetValueOrDefault(true);
            bool includeBoundaryRegions = chkBoundary.IsChecked.GetValueOrDefault(true);

            await AsyncAwaitHelper.callFuncAsync(delegate
            {
                m_processor.ShowSuggestion(suggestDist, includeRegionsWithoutHoles, includeBoundaryRegions);
                return true;
            });

            // Runs after the suggestion is shown.
            UpdateTransparencyAndVisibilityFlag();
        } 

        public override bool Accept()
        {
            //never false
            m_processor.FinalizeAction();
            // Finalize before Dispose, because Dispose restores the scene flags afterwards; the
            // method always returns true.
            Dispose();
            return true;
        }

        public override bool Reject()
        {
            // The processor's changes are undone before the scene flags are restored.
            m_processor.UndoAction();
            Dispose();
            return true;
        }

        /// <summary>
        /// Static partner of _control, filled by the out parameter of CreateControlAndProcessor.
        /// </summary>
        private static IProcessor proc = null;
        public static void CreateProcessor(ProcessorFactory factory, List<Tooth> ApplicableTeeth)
        {
            // Disposes any previous control and processor, so repeated calls leave only one of
            // each.
            KillProc();

            _control = factory.CreateControlAndProcessor(out proc, typeof(TransferSurfaceGeometryProcessor), ApplicableTeeth);

            ControlHostDialog chd = new ControlHostDialog(_control, true, chd_OnControlHostClosed);
            // Takes the scene from the first part of the first tooth's jaw, so ApplicableTeeth
            // must hold at least one tooth. The title key is the processor's full type name plus
            // ".Title".
            _dtw = new DentalToolWindow(null, ApplicableTeeth[0].Jaw.AllParts[0].Scene, chd, 
                DentalConfig.ConfigBase.Translation[proc.GetType().ToString() + ".Title"], "TransferSurfaceGeometryProcessor", true);
            // Show is queued on the current dispatcher instead of being called directly, so it
            // runs after this method returns.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                _dtw.Show();
            }));
        }

        /// <summary>
        /// Each disposal sits in its own try, so an exception in the control's Dispose does not
        /// keep the processor from being disposed.
        /// </summary>
        private static void KillProc()
        {
            try
            {
                if (_control != null)
                {
                    _control.Dispose();
                    _control = null;
                }
            }
            catch (Exception ex) { }

            try
            {
                if (proc != null)
                {
                    proc.Dispose();
                    proc = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Closing the host dialog disposes both the control and the processor.
        /// </summary>
        private static void chd_OnControlHostClosed(object sender, EventArgs e)
        {
            KillProc();
        }

        /// <summary>
        /// Rebuilds the brush weight function from the new slider value.
        /// </summary>
        private void brushSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            UpdateBrush();
        }

        private async void applyCorrection_Click(object sender, RoutedEventArgs e)
        {
            // The backup is disposed in finally, which hands the ProcessorAsyncSettings changes
            // below back to the backup object.
            IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup settingsBackup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor);

            bool userbreak = false;
            try
            {
                // The source scan is hidden while filling runs and shown again in finally, except
                // after a user break, where it stays hidden.
                m_processor.SourceJawScan.Visible = false;
                
                ProcessorAsyncSettings.EnableCancel = true;
                ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = btnApply;
                bool success = await AsyncAwaitHelper.callFuncAsync(delegate
                {
                    return FillHolesWithMarkedRegions();
                });

                // A false result only shows a notification; the marks are still cleared and Accept
                // is still enabled.
                if (!success) SolverenNotification.Show(ConfigBase.Translation["TransferSurfaceGeometryProcessor.NotAllSuccessfull"], true);
                resetCorrection_Click(null, null);
                AcceptEnabled = true;
            }
            catch (ToothProcessorException ex)
            {
                SolverenNotification.Show(ConfigBase.Translation["TransferSurfaceGeometryProcessor.NotAllSuccessfull"], true);
            }
            catch (UserBreakException ex)
            {
                System.Diagnostics.Trace.WriteLine("user break");
                userbreak = true;
            }
            finally
            {
                if (!userbreak)
                {
                    m_processor.SourceJawScan.Visible = true;
                }
                settingsBackup.Dispose();
            }
        }

        private bool FillHolesWithMarkedRegions()
        {
            // The helper's WatchDog is handed to the processor along with the work.
            bool ret = m_processor.FillHolesWithMarkedRegions(AsyncAwaitHelper.WatchDog);
            return ret;
        }

        private void resetCorrection_Click(object sender, RoutedEventArgs e)
        {
            m_processor.MarkNone();
        }

        private void markAll_Click(object sender, RoutedEventArgs e)
        {
            m_processor.MarkAll();
        }

        private async void suggestArea_Click(object sender, RoutedEventArgs e)
        {
            IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup settingsBackup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor);
            try
            {
                // Unlike applyCorrection_Click, cancelling is turned off here, and the selection
                // buttons are replaced while the suggestion runs.
                ProcessorAsyncSettings.EnableCancel = false;
                ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = selectionButtons;
                float suggestDist = (float)suggestDistSlider.Value.GetValueOrDefault(0.05f);
                bool includeRegionsWithoutHoles = chkIncludeRegionsWithoutHoles.IsChecked.GetValueOrDefault(true);
                bool includeBoundaryRegions = chkBoundary.IsChecked.GetValueOrDefault(true);

                await AsyncAwaitHelper.callFuncAsync(delegate
                {
                    m_processor.ShowSuggestion(suggestDist, includeRegionsWithoutHoles, includeBoundaryRegions);
                    return true;
                });
            }
            catch (UserBreakException ex)
            {
                System.Diagnostics.Trace.WriteLine("user break");
            }
            finally
            {
                settingsBackup.Dispose();
            }
        }

        #region Texture painting
        /// <summary>
        /// Starts segmentation painting mode.
        /// </summary>
        protected virtual void StartSegmentationPainting()
        {
            // Calling Start while painting is already running stops it first, which turns it into
            // a restart.
            if (m_processor == null) return;
            if (segmentationPaintingRunning) StopSegmentationPainting();
            if (m_processor == null) return;

            TemporaryDisableDistanceToAntagonist(true);
            TemporaryDisableSollaDor(true);

            // Index 0 of the texture palette is the not-selected colour and index 1 is the
            // selected colour.
            Color[] texColors = new Color[] { NotSelectedColor, SelectedColor };
            int id = m_processor.SwitchToTexture(texColors);

            // A negative id from SwitchToTexture ends the method with the running flag still
            // false.
            if (id < 0)
            {
                StopSegmentationPainting();
                return;
            }

            FreeformSettings fs = DentalBaseDotNet.FreeformSettings.GetDefaultSettings();
            // This placeholder weight function is replaced by UpdateBrush at the end of this
            // method with one based on the slider value.
            fs.wfnc = WeightFunction.equalDistribution(2, float.MaxValue);
            fs.type = FreeformType.Modify;
            fs.TextureId = id;
            fs.brushType = FreeformBrushType.Gaussian;
            fs.DeformationWeightBrushLevelCount = 0;

            GetScene().ShowBrushOnMeshes = true;
            GetScene().ShowFreeformBrushOnMesh = false;
            GetScene().BrushClipValue = 1;

            GetScene().ShowFreeformBrushOnMesh_SetBrushColors(
                 EraseBrushColor,
                 BrushColor, BrushColor, BrushColor);

            // Shift plus the mouse wheel moves brushSizeSlider, whose ValueChanged handler calls
            // UpdateBrush.
            GetScene().MouseWheelShiftSlider = brushSizeSlider;

            GetScene().FreeformSettings = fs;
            GetScene().FreeformButtons = ViewerMouseButtons.left;
            UpdateBrush();

            // The flag is set last, so every early return above leaves painting marked as not
            // running.
            segmentationPaintingRunning = true;
        }

        /// <summary>
        /// Stops segmentation painting mode.
        /// </summary>
        protected virtual void StopSegmentationPainting()
        {
            // Does nothing unless painting is running, so Dispose can call it whether or not
            // painting was started.
            if (!segmentationPaintingRunning) return;
            TemporaryDisableDistanceToAntagonist(false);
            TemporaryDisableSollaDor(false);

            GetScene().FreeformSettings = DentalBaseDotNet.FreeformSettings.GetDefaultSettings();
            m_processor.DisableTexture();

            segmentationPaintingRunning = false;
        }

        protected virtual void UpdateBrush()
        {
            if (m_processor == null) return;
            FreeformSettings fs = GetScene().FreeformSettings;
            // A null slider value gives a brush size of 1; only the weight function changes, and
            // the other settings are kept.
            fs.wfnc = WeightFunction.equalDistribution(brushSizeSlider.Value.GetValueOrDefault(1), 10);
            GetScene().FreeformSettings = fs;
            GetScene().EnforceDrawNow();
        }
        #endregion
    }
}
