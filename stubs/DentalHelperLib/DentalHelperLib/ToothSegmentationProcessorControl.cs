// Stand-in for the CAD host's DentalHelperLib.ToothSegmentationProcessorControl: the base control of the steps that cut a tooth
// out along a margin spline (the spline editing, cut and mesh generation are the host's).
using System.Windows;
using DentalBaseDotNet;
using DentalData;
using DentalProcessors;

namespace DentalHelperLib
{
    public class ToothSegmentationProcessorControl : IProcessorControl
    {
        protected ToothSegmentationProcessor m_processor;

        public override IProcessor Processor
        {
            get => m_processor;
            set => m_processor = value as ToothSegmentationProcessor;
        }

        // Buttons that move the whole margin up or down; hidden unless a step shows them.
        protected readonly FrameworkElement moveAllUpDownControls = new System.Windows.Controls.StackPanel { Visibility = Visibility.Collapsed };

        // The tab of the host's control where the margin is drawn.
        protected readonly System.Windows.Controls.TabItem tabMargin = new System.Windows.Controls.TabItem();

        // The margin the user draws on the input part.
        protected SplineCurveDrawingInterface SegmentMargin { get; set; }

        public Tooth CurrentTooth => m_processor?.CurrentTooth;

        public ToothPart CurrentInputPart => CurrentTooth == null ? null : m_processor.GetPartForInput(CurrentTooth);

        public Type NextProcessorOverride { get; set; }

        public virtual bool InitializeWithSegmentedToothIfExists => false;

        protected virtual string BoundaryMetaDataKey => null;

        protected virtual TextureMaterialMode SegmentationTextureMaterialMode => default;

        // Whether a change of the margin disables accept until the part is generated again.
        protected virtual bool DisableAcceptOnMarginChange => false;

        // The host enables accept and reject by the margin state; the steps refine it in their overrides.
        protected virtual void UpdateAcceptRejectEnabled()
        {
        }

        protected virtual void SetMarginClickTargets()
        {
        }

        protected virtual void UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undoFailed_otherwise_redo_failed)
        {
        }

        protected void RemoveGeneratedPart()
        {
            if (m_processor?.GeneratedToothPart == null)
                return;
            m_processor.CurrentTooth?.RemovePart(m_processor.GeneratedToothPart);
            m_processor.GeneratedToothPart = null;
        }

        // The correction of the margin is the host's; there is none to reset here.
        protected void resetCorrection_Click(object sender, RoutedEventArgs e)
        {
        }

        // The host generates the mesh along the margin; nothing is generated here.
        protected void startMeshGeneration(bool regenerate = false)
        {
        }

        // The host enables its buttons by the step's state; there are none here.
        protected void UpdateButtonStates()
        {
        }
    }
}
