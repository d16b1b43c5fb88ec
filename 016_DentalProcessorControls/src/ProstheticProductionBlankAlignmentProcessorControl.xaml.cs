/*
 * The code-behind of a processor control that hosts a production blank alignment processor.
 * PrepareControlAction widens the processor's set of teeth, saves the scene's visibility and
 * transparency state, applies defaults, starts the processor and subscribes to the
 * launch-possibility event. Accept finalizes the processor action and Reject undoes it, and both
 * then dispose the control. Disposing unsubscribes the handler, restores the saved scene state and
 * drops the processor. A launch-possibility check accepts the current alignment and closes the
 * host window.
 */
using System.Windows;
using System.Windows.Controls;
using DentalHelperLib;
using DentalData;
using DentalProcessors;
using DentalGUIHelper;
using DentalBaseDotNet;
using System.Linq;

namespace DentalProcessorControls
{
    public partial class ProstheticProductionBlankAlignmentProcessorControl : IProcessorControl
    {
        private ProstheticProductionBlankAlignmentProcessor m_processor;
        public override DentalHelperLib.IProcessor Processor
        {
            get
            {
                return m_processor;
            }
            set
            {
                // The cast throws for any other processor type, so only the alignment processor
                // can be assigned.
                m_processor = (ProstheticProductionBlankAlignmentProcessor)value;
            }
        }
        public override ToothPartTypeCollection DefaultVisibleToothParts
        {
            get
            {
                // A new collection is built on each read.
                return new ToothPartTypeCollection(ToothPartType.WorkPrep | ToothPartType.GapTissue | ToothPartType.Modification);
            }
        }

        public ProstheticProductionBlankAlignmentProcessorControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Without a processor or a scene there is nothing to restore. After a first Dispose
            // the processor is null, so repeated calls return here.
            if (Processor == null || this.GetScene() == null)
            {
                return;
            }
            try
            {
                ProcessorLaunchCheckPossibility -= new ProcessorLaunchCheckPossibilityHandler(IProcessorControl_ProcessorLaunchCheckPossibility);
                // The restores take the same false argument as the saves in PrepareControlAction
                // and run in reverse order.
                RestoreVisibilityFlags(false);
                RestoreTransparencyAndMouseColliderFlag(false);
                base.Dispose(disposing);
            }
            finally
            {
                Processor = null;
            }
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            Processor = processor;
            PrepareControlAction();
        }

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();
            // Teeth that belong to any part to modify are counted once each and offered to the
            // processor, unless they are already applicable.
            foreach (Tooth item in m_processor.GetAllPartsToModify(false).SelectMany((ToothPart tp) => tp.Teeth).Distinct()
                                   .Except(m_processor.ApplicableTeeth))
            {
                m_processor.AddPossiblyApplicableTooth(item);
            }
            // The state is saved before the defaults are applied, so Dispose can return the scene
            // to how it was before this control opened.
            SaveTransparencyAndMouseColliderFlag(false);
            SaveVisibilityFlags(false);
            ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates();
            m_processor.PrepareAction();
            ProcessorLaunchCheckPossibility += new ProcessorLaunchCheckPossibilityHandler(IProcessorControl_ProcessorLaunchCheckPossibility);
        }


        private void IProcessorControl_ProcessorLaunchCheckPossibility(object sender, ProcessorArgs pargs, ref bool cancel)
        {
            // The cancel flag is left untouched. Instead, the check accepts the alignment and
            // closes the host window.
            Accept();
            ProcessorControlHostWindow.Close();
        }

        public override bool Accept()
        {
            using (new HourGlassHolder())
            {
                m_processor.FinalizeAction();
            }
            // Disposing after finalizing unsubscribes the handler and restores the saved scene
            // state.
            Dispose();
            return true;
        }

        public override bool Reject()
        {
            using (new HourGlassHolder())
            {
                m_processor.UndoAction();
            }
            Dispose();
            return true;
        }

        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            // This resets the alignment to the processor's initial preset without closing the
            // control.
            m_processor.RestoreInitialPresetProductionBlankAlignment();
        }
    }
}
