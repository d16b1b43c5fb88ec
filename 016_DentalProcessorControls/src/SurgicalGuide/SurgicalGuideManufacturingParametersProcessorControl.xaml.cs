/*
 * Shows the surgical guide manufacturing parameters step, where the user sets a radial
 * manufacturing offset for the processor's applicable teeth. PrepareControlAction saves the
 * current view state, applies this control's default visibilities and opacities, highlights the
 * active parts and loads the offset slider from the teeth. Accept first asks the user to drop
 * existing surgical guide output, then writes a changed slider value into each tooth and removes
 * that tooth's radial-offset-dependent parts. Accept and Reject both finalize the processor and
 * restore the saved view state through ShutDownProcessorControl.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using Tooth = DentalData.Tooth;

namespace DentalProcessorControls.SurgicalGuide
{
    /// <summary>
    /// Interaction logic for SurgicalGuideManufacturingParametersProcessorControl.xaml
    /// </summary>
    public partial class SurgicalGuideManufacturingParametersProcessorControl
    {
        /// <summary>
        /// Holds the processor with its concrete type, so the code below can reach ApplicableTeeth
        /// and HighlightActiveParts without casting.
        /// </summary>
        private SurgicalGuideManufacturingParametersProcessor m_processor;
        private bool m_AutoAcceptWhenDone;

        public SurgicalGuideManufacturingParametersProcessorControl()
        {
            InitializeComponent();
        }

        #region further Properties

        public override IProcessor Processor
        {
            get
            {
                return m_processor;
            }
            set
            {
                // Only a SurgicalGuideManufacturingParametersProcessor is stored; any other value,
                // null included, leaves the current field unchanged.
                if (value != null
                    && (value as SurgicalGuideManufacturingParametersProcessor) != null)
                {
                    m_processor = value as SurgicalGuideManufacturingParametersProcessor;
                }
            }
        }

        public override ToothPartTypeCollection DefaultVisibleToothParts
        {
            get
            {
                // Applied on entry by ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates,
                // with the opacities from DefaultOpacitiesToothParts.
                ToothPartTypeCollection visibleToothParts = new ToothPartTypeCollection
                {
                    ToothPartType.ToothOpaque,
                    ToothPartType.PrepMarginTooth,
                    ToothPartType.ToothModelOpaqueFullSize,
                    ToothPartType.BoundingBox,
                    ToothPartType.SoftTissueScan,
                    ToothPartType.MExtendedScan
                };

                return visibleToothParts;
            }
        }

        public override ToothPartTypeCollection DefaultInvisibleToothParts
        {
            get
            {
                var invisibleToothParts = new ToothPartTypeCollection
                {
                    ToothPartType.ToothPartTypeUnknown,
                    ToothPartType.ToothTransparent,
                    ToothPartType.GenericImplant,
                    ToothPartType.ImplantBundle
                };

                invisibleToothParts.AddRange(ToothPartTypeCollection.ToothModelToothPartTypes);
                invisibleToothParts.AddRange(ToothPartTypeCollection.AbutmentParts);
                // PrepMarginTooth is in the visible list, so it is removed after the two ranges
                // are added to keep it out of the invisible set.
                invisibleToothParts.Remove(ToothPartType.PrepMarginTooth);

                return invisibleToothParts;
            }
        }

        public override List<Type> DefaultInvisibleViewerObjects
        {
            get
            {
                return new List<Type>
                {
                    typeof (DicomScan),
                    typeof (DentalBaseDotNet.SplineCurveDrawingInterface)
                };
            }
        }

        public override Dictionary<ToothPartType, double> DefaultOpacitiesToothParts
        {
            get
            {
                // Lower values are more transparent: the opaque tooth at 0.4 stays the clearest,
                // and the scans and bounding box at 0.1 stay faint.
                return new Dictionary<ToothPartType, double>
                {
                    {ToothPartType.ToothOpaque, 0.4},
                    {ToothPartType.PrepMarginTooth, 0.2},
                    {ToothPartType.ToothModelOpaqueFullSize, 0.2},
                    {ToothPartType.SoftTissueScan, 0.1},
                    {ToothPartType.MExtendedScan, 0.1},
                    {ToothPartType.BoundingBox, 0.1}
                };
            }
        }

        #endregion

        #region further Methods

        public override bool AllowSaveSceneInCurrentState
        {
            get
            {
                // Saving the scene is allowed only while no processor is attached.
                return Processor == null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // With no processor or no scene, this returns without calling base.Dispose.
            if (Processor == null
                || GetScene() == null)
            {
                return;
            }

            try
            {
                base.Dispose(disposing);
            }
            finally
            {
                Processor = null;
            }
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            base.ReattachExistingProcessor(processor);

            // A reattached processor goes through the same preparation as a new one, so highlights
            // and the slider reflect its teeth.
            PrepareControlAction();
        }

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();

            Processor.PrepareAction();

            m_AutoAcceptWhenDone = false;

            // The flags must be saved before the defaults are applied, or ShutDownProcessorControl
            // would restore this step's view instead of the previous one.
            SaveVisibilityFlags();
            SaveTransparencyAndMouseColliderFlag();
            ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates();

            m_processor.HighlightActiveParts();

            // Loads the slider from the ManufacturingOffsetRadial values of the applicable teeth.
            ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ManufacturingOffsetRadial, ManufacturingOffsetRadialSlider, false);
        }

        public override bool Accept()
        {
            // Before doing anything.. ask the user if it is ok, to remove any
            // Output data currently attached to our surgical guide..
            if(SurgicalGuideOutputManager.Instance(GetJaw()).AskUserToDeleteSurgicalGuideOutputData() == false)
            {
                // If the user declines, nothing is finalized or changed and the control stays
                // open.
                return false;
            }

            Processor.FinalizeAction();
            base.Accept();

            // A slider with no value leaves every tooth's offset as it is.
            if (ManufacturingOffsetRadialSlider.Value.HasValue)
            {
                bool radialOffsetDependantPartsRemoved = false;
                foreach (Tooth tooth in m_processor.ApplicableTeeth)
                {
                    // Only teeth whose offset differs are touched. With the slider at 0.3, a tooth
                    // at 0.3 keeps its parts, while a tooth at 0.2 is set to 0.3 and loses its
                    // dependent parts.
                    if (ManufacturingOffsetRadialSlider.Value != tooth.GetConstructionParam(ConstructionParam.ManufacturingOffsetRadial))
                    {
                        tooth.SetConstructionParam(ConstructionParam.ManufacturingOffsetRadial, ManufacturingOffsetRadialSlider.Value);

                        foreach (ToothPartType toothPartType in ToothPartTypeCollection.SurgicalGuideManufacturingParametersProcessorRadialOffsetDependantParts)
                        {
                            // The indexer may yield null when the tooth has no part of that type;
                            // such types are skipped.
                            ToothPart toothPart = tooth[toothPartType];
                            if (toothPart != null)
                            {
                                toothPart.RemovePart();
                                toothPart.Dispose();

                                radialOffsetDependantPartsRemoved = true;
                            }
                        }
                    }
                }
                // The notice is shown once, however many parts or teeth were affected.
                if (radialOffsetDependantPartsRemoved)
                {
                    DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation["SurgicalGuide.SurgicalGuideManufacturingParametersProcessor.RadialOffsetDependantPartsRemoved.Message"], ConfigBase.Translation["SurgicalGuide.SurgicalGuideManufacturingParametersProcessor.RadialOffsetDependantPartsRemoved.Header"], MessageBoxImage.Asterisk, true);
                }
            }

            ShutDownProcessorControl();

            return true;
        }

        public override bool Reject()
        {
            // Unlike Accept, this writes no slider value to the teeth and asks no question.
            m_processor.FinalizeAction();
            base.Reject();

            ShutDownProcessorControl();

            return true;
        }

        private void ShutDownProcessorControl()
        {
            // Undoes what PrepareControlAction applied, using the flags it saved.
            RestoreVisibilityFlags();
            RestoreTransparencyAndMouseColliderFlag();

            GetScene().ZoomToFullScene();
        }

        #endregion
    }
}
