using System.Collections.Generic;
using System.Threading.Tasks;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// Tells the margin editor the margin drawn (its points); true when it was taken.
    /// </summary>
    public delegate bool NestingPreparationMarginResultHandlerDelegate(List<Vec3> marginPoints);

    public partial class EditReconstructionControl
    {
        /// <summary>
        /// The margin step of the reconstruction editor: a preparation margin drawn on the reconstruction's part (of the
        /// given surface type); the result goes to the editor's handler instead of a tooth of the jaw.
        /// </summary>
        public class NestingPreparationMarginProcessor : DentalProcessors.PreparationMarginProcessor
        {
            public NestingPreparationMarginProcessor(Tooth toothToAddPreparationOn, SurfaceType? surfaceType)
            {
                ToothToAddPreparationOn = toothToAddPreparationOn;
                SurfaceType = surfaceType;
            }

            public Tooth ToothToAddPreparationOn { get; }

            public SurfaceType? SurfaceType { get; }

            public Vec3 m_PreparationMarginAxis
            {
                get { return PreparationMarginAxis; }
                set { PreparationMarginAxis = value; }
            }

            public List<Tooth> Teeth
            {
                get { return ApplicableTeeth; }
                set { ApplicableTeeth = value; }
            }

            public NestingPreparationMarginResultHandlerDelegate NestingPreparationMarginResultHandler { get; set; }

            /// <summary>
            /// The handler's answer for the last margin handed over (null: none handed over).
            /// </summary>
            public bool? NestingPreparationMarginResultHandlerSuccess { get; set; }

            public override string ControlTypeName => typeof(NestingPreparationMarginProcessorControl).FullName;
        }

        /// <summary>
        /// The members of the margin tool that its rest (EditReconstructionControl.MarginToolHandlers.cs) calls and that no rest declares:
        /// the drawn line goes to the processor's result handler (the editor) instead of cutting a tooth of the jaw.
        /// </summary>
        public partial class NestingPreparationMarginProcessorControl
        {
            /// <summary>
            /// The processor the tool runs for (marks the parts it made).
            /// </summary>
            protected IProcessor thisProcessorController => Processor;

            /// <summary>
            /// Hands the closed free line to the editor; the part the margin lies on when it was taken.
            /// </summary>
            protected ToothPart createToothFromFreeline(Tooth t, bool writeFeaturesToScanData)
            {
                return HandOver(t, DrawInterfaceFreeClosed?.RenderPoints);
            }

            /// <summary>
            /// Hands the preparation margin (detected or corrected) to the editor; the part it lies on when it was taken.
            /// </summary>
            protected ToothPart createToothFromManualLine(Tooth t, bool writeFeaturesToScanData)
            {
                return HandOver(t, PreparationMargin?.GetAllPoints());
            }

            private ToothPart HandOver(Tooth t, List<Vec3> points)
            {
                var processor = Processor as NestingPreparationMarginProcessor;
                if (processor?.NestingPreparationMarginResultHandler == null || points == null || points.Count < 3)
                    return null;
                processor.NestingPreparationMarginResultHandlerSuccess = processor.NestingPreparationMarginResultHandler(new List<Vec3>(points));
                return processor.NestingPreparationMarginResultHandlerSuccess == true ? t?.PartOfHighestLevel : null;
            }

            /// <summary>
            /// The tool may be left unless a step of it is still running.
            /// </summary>
            protected Task<bool> checkCanCancelCutControlAsync()
            {
                return Task.FromResult(!AsyncAwaitHelper.IsRunning);
            }
        }
    }
}
