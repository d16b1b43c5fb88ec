/*
 * A multi-tooth segmentation control for the smile design workflow that narrows its processor to
 * the smile design type and reads application settings to decide whether tooth models and the
 * scene are saved automatically on accept.
 */
using System.Threading.Tasks;
using DentalProcessors;
using DentalHelperLib;
using DentalConfig;
using DentalBaseDotNet;
using DentalData;
using DentalData.Config;

namespace DentalProcessorControls.SmileDesign
{
    public class SmileDesignMultiToothSegmentationProcessorControl : MultiToothSegmentationProcessorControl
    {
        private SmileDesignMultiToothSegmentationProcessor _processor;
        public override IProcessor Processor
        {
            get => _processor;
            set
            {
                // Assigning a processor of another type throws InvalidCastException, since this is
                // a direct cast rather than an as-cast.
                _processor = (SmileDesignMultiToothSegmentationProcessor)value;
                base.Processor = value;
            }
        }

        /// <summary>
        /// Tooth models are saved automatically only when all three settings are true.
        /// </summary>
        public override bool AcceptAutoSaveToothModels => Config.ApplicationSettings.SaveToothModelsAutomaticallyInSmileDesignWorkflows && Config.ApplicationSettings.SaveSegmentedToothModels && Config.ApplicationSettings.SaveSegmentedToothModelAutomatically;
        /// <summary>
        /// If either setting is false, the prefix is null; otherwise it is "-smile_segmentation".
        /// </summary>
        public override string AcceptAutoSaveScenePrefix => Config.ApplicationSettings.AutoSaveSceneOnImportantSteps && Config.ApplicationSettings.AutoSaveSceneOnImportantSteps_AlsoAfterSmileCreator ? "-smile_segmentation" : null;

        public override async Task<bool> AcceptAsync()
        {
            return await base.AcceptAsync();
        }

        protected override TextureMaterialMode SegmentationTextureMaterialMode => TextureMaterialMode.Smile;

    }
}
