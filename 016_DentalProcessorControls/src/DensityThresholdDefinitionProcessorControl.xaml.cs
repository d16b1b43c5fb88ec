/*
 * Wraps a DensityThresholdDefinitionProcessor in a WPF control where the user sets a density
 * threshold with a slider and sees the effect on the DICOM volume. PrepareControlAction must run
 * first: it switches the volume to SolidCritical display, hooks the slider events, shows the
 * clipping sliders, sizes the slider from the loaded series, and clips the volume to half. Each
 * later slider change is copied into the processor's ThresholdReferenceValue and triggers a
 * redraw. Accept checks that value against the jaw's tissue and tooth reference values and may ask
 * the user to confirm. It then shuts the control down and finalizes the processor, while Reject
 * shuts down and undoes the action.
 */
using DentalConfig;
using DentalGUIHelper;
using System;
using DentalHelperLib;
using DentalProcessors;
using DentalBaseDotNet;
using System.Windows;
using DentalData;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for DensityThresholdDefinitionProcessorControl.xaml
    /// </summary>
    public partial class DensityThresholdDefinitionProcessorControl : ImplantPlanningProcessorControlBase
    {
        /// <summary>
        /// When true, slider ValueChanged events are not forwarded to the processor.
        /// </summary>
        private bool _ignoreSliderChanges;
        private DensityThresholdDefinitionProcessor m_processor;
        /// <summary>
        /// The setter casts, so assigning any other IProcessor type throws InvalidCastException;
        /// null is accepted and makes the getter return null.
        /// </summary>
        public override IProcessor Processor
        {
            get
            {
                return m_processor;
            }

            set
            {
                m_processor = (DensityThresholdDefinitionProcessor)value;
            }
        }

        /// <summary>
        /// Each read calls ShowDicomViewer, so reading this property also brings the viewer up; it
        /// is null when the owning window is not a DentalCADWindow.
        /// </summary>
        private DicomViewControl DicomViewControl
        {
            get
            {
                var currentWindow = DentalCADWindow as DentalCADWindow;

                if (currentWindow != null)
                {
                    return currentWindow.ShowDicomViewer(this);
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Scene saving is blocked while a processor is attached; once Dispose clears m_processor,
        /// saving is allowed again.
        /// </summary>
        public override bool AllowSaveSceneInCurrentState
        {
            get
            {
                if (Processor != null)
                {
                    return false;
                }

                return true;
            }
        }

        public DensityThresholdDefinitionProcessorControl()
        {
            InitializeComponent();
            ImplantPlanningHelper.ApplyDebugModeVisibility(DebugStackPanel);
        }

        /// <summary>
        /// The early return skips base disposal entirely when the control was never fully set up,
        /// and exceptions from base disposal are swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // If not really started, do nothing
            if (Processor == null || Jaw == null || Scene == null)
                return;

            try
            {
                base.Dispose(disposing);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Do not remove this.
                m_processor = null;
            }
        }

        /// <summary>
        /// Reattaching runs the full preparation again, including slider setup and view focusing.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            base.ReattachExistingProcessor(processor);
            PrepareControlAction();
        }


        /// <summary>
        /// This method must be called before any other actions take place
        /// </summary>
        public override void PrepareControlAction()
        {
            base.PrepareControlAction();

            ActivateSolidCriticalMode();

            DensityThresholdSlider.ValueChanged += DensityThresholdSlider_ValueChanged;
            DensityThresholdSlider.OnUserChangedExpansion += DensityThresholdSlider_OnUserChangedExpansion;

            // Wir zeigen im Linkes Panel per default die Schiebeleisten an.
            var currentWindow = DentalCADWindow as DentalCADWindow;
            if (currentWindow != null)
            {
                var dicomViewControl = currentWindow.ShowDicomViewer(this);
                dicomViewControl.ShowHideClippingSliders(true);
            }
           
            // Without a DicomObject the slider keeps its XAML defaults and the camera and clipping
            // are left unchanged.
            if (DicomObject != null)
            {
                // Set range of slider to absolute minimum and maximum values of the dicomobject
                DensityThresholdSlider.SetAbsoluteMinAndAbsoluteMax(DicomObject.LoadedSeries.FullRangeWindow.Min, DicomObject.LoadedSeries.FullRangeWindow.Max);

                // configure slider according to imageseries windows
                DensityThresholdSlider.ConfigureSlider(DicomObject.SmallestIntervalContainingAllWindows.Item1, DicomObject.SmallestIntervalContainingAllWindows.Item2, m_processor.ThresholdReferenceValue, false /* this one does not need to notify the DicomObject */);

                // initialize the smallchange according to level(s), because the configuration above would induce a too big smallchange
                ImplantPlanningHelper.RecalculateSmallChangeForSlider(DensityThresholdSlider);

                // Focusing runs after the slider is configured and clips the volume to half, which
                // ShutDownImplantProcessorControl later undoes.
                FocusDicomObjectAndSetItsClipPlanes();
            }


            // set slider value from processor
            Loaded += (c, e) =>
            {
                // If the new Value differs from the slider's current one, ValueChanged fires and
                // writes it back into the processor, which also triggers a redraw.
                if (Jaw.DicomDataSettings != null)
                {
                    DensityThresholdSlider.Value = m_processor.ThresholdReferenceValue;
                }
            };
        }

        /// <summary>
        /// Returns false, leaving the control open, when the user declines the warning or
        /// base.Accept refuses; returns true only after the processor has been finalized.
        /// </summary>
        public override bool Accept()
        {
            // es darf nicht eine falsche Dichtegrenze geben
            if (m_processor == null)
            {
                throw new Exception("Tried to accept density threshold, but processor is null");
            }
            // Example: with ReferenceForTissue 300 and ReferenceForTooth 1200, a threshold of 250
            // picks the lower-than-tissue text, 1500 picks the higher-than-teeth text, and 800
            // asks nothing; a missing reference skips its check.
            if ((Jaw.DicomDataSettings.ReferenceForTissue.HasValue &&
               m_processor.ThresholdReferenceValue < Jaw.DicomDataSettings.ReferenceForTissue.Value) ||
               (Jaw.DicomDataSettings.ReferenceForTooth.HasValue &&
               m_processor.ThresholdReferenceValue > Jaw.DicomDataSettings.ReferenceForTooth.Value))
            {
                var choice = MultiMessageBox.Show(
                               ConfigBase.Translation["DensityThresholdDefinitionProcessor_ThresholdValueSecurityQuestionCaption"],
                               ConfigBase.Translation[Jaw.DicomDataSettings.ReferenceForTissue.HasValue && 
                               m_processor.ThresholdReferenceValue < Jaw.DicomDataSettings.ReferenceForTissue.Value ?
                               "DensityThresholdDefinitionProcessor_ThresholdValueSecurityQuestionLowerThanTissue" :
                               "DensityThresholdDefinitionProcessor_ThresholdValueSecurityQuestionHigherThanTeeth"],
                               DentalCADWindow,
                               "DensityThresholdDefinitionProcessor_ThresholdValueSecurityQuestionOK",
                               "DensityThresholdDefinitionProcessor_ThresholdValueSecurityQuestionCancel");
                // A returned choice of 1 abandons the accept so the user can keep adjusting the
                // threshold.
                if (choice == 1)
                {
                    return false;
                }
            }

            if (base.Accept())
            {
                // The control is shut down first, restoring the clipping sliders and volume
                // bounds, before the processor finalizes its action.
                ShutDownImplantProcessorControl();
                m_processor.FinalizeAction();

                if (DicomViewControl != null)
                {
                    DicomViewControl.SwitchToCompactMode();
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// With no processor attached there is nothing to undo, so the reject succeeds without
        /// shutting anything down.
        /// </summary>
        public override bool Reject()
        {
            if (m_processor == null)
            {
                return true;
            }
            ShutDownImplantProcessorControl();
            m_processor.UndoAction();
            return true;
        }

        protected override void ShutDownImplantProcessorControl()
        {
            base.ShutDownImplantProcessorControl();

            var currentWindow = DentalCADWindow as DentalCADWindow;
            if (currentWindow != null)
            {
                var dicomViewControl = currentWindow.ShowDicomViewer(this);
                dicomViewControl.ShowHideClippingSliders(false);
            }
            // Bounds appear to be fractions of the volume per axis: a minimum x of 0 restores the
            // full extent after the 0.5 clip set when focusing.
            DicomObject.Bounds = new ABox3(new Vec3(0, 0, 0), new Vec3(1, 1, 1));
            DicomObject.NotifyParametersChanged();
        }

        /// <summary>
        /// Aktiviert den Modus der visualisierung.
        /// </summary>
        private void ActivateSolidCriticalMode()
        {
            // Only switches when the mode is not already active and is not disabled, so
            // NotifyParametersChanged fires only on a real change.
            if (DicomObject != null &&
                    DicomObject.VisualizationType != VoxelationObject.VisualizationMode.SolidCritical &&
                    (!DicomObject.IsModeDisabled(VoxelationObject.VisualizationMode.SolidCritical)))
            {
                DicomObject.VisualizationType = VoxelationObject.VisualizationMode.SolidCritical;
                DicomObject.NotifyParametersChanged();
            }
        }

        private void FocusDicomObjectAndSetItsClipPlanes()
        {
            // set a nice perspective
            Scene.SetViewAxes(-DicomObject.BoundingBoxO.GetAxis(1), DicomObject.BoundingBoxO.GetAxis(2), DicomObject.BoundingBoxO.GetAxis(0));
            Scene.SetRotationCenter(DicomObject.GetCenter());
            Scene.ZoomToBox(DicomObject.BoundingBoxO.GetScaled(1.5));

            // Der Dicom Datensatz kann bis zur Hälfte abgeschnitten werden.
            DicomObject.Bounds = new ABox3(new Vec3(0.5, 0, 0), new Vec3(1, 1, 1));
            // Bounds changes take effect only after this notification.
            DicomObject.NotifyParametersChanged();
        }

        private void DensityThresholdSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // A null slider Value (the slider holds a double?) is ignored rather than cast.
            if (_ignoreSliderChanges || m_processor == null || DensityThresholdSlider == null || DensityThresholdSlider.Value == null)
                return;

            // activate solid mode so user can directly see the effect
            ActivateSolidCriticalMode();

            // The slider's double value is narrowed to float for the processor.
            m_processor.ThresholdReferenceValue = (float)DensityThresholdSlider.Value;
            ImplantPlanningHelper.EnforceDrawSoonAll();
        }

        private void resetViewButton_Click(object sender, RoutedEventArgs e)
        {
            // Restores the camera and half-clip first, then re-enables SolidCritical in case the
            // user switched modes.
            FocusDicomObjectAndSetItsClipPlanes();
            ActivateSolidCriticalMode();
        }

        /// <summary>
        /// Fired when the user changes the slider's expansion; the small step is recomputed from
        /// the new range.
        /// </summary>
        private void DensityThresholdSlider_OnUserChangedExpansion(object sender)
        {
            // Adjust the resolution of the slider according to user wishes
            ImplantPlanningHelper.RecalculateSmallChangeForSlider(DensityThresholdSlider);
        }

        /// <summary>
        /// Prints the processor's stored threshold next to the slider value so the two can be
        /// compared.
        /// </summary>
        private void DebugButton_Click(object sender, RoutedEventArgs e)
        {
            System.Console.WriteLine("Threshold Property: " + m_processor.ThresholdReferenceValue);
            System.Console.WriteLine("Threshold Slider: " + DensityThresholdSlider.Value);
        }
    }
}
