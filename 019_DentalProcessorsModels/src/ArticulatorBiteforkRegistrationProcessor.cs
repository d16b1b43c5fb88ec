using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Ioc;
using DentalConfig.Services.UI;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface;
using System.Collections.Generic;

namespace DentalProcessors.Models
{
    /// <summary>
    /// Registers the articulator bite fork. If allowed, it reverts the jaw's tilt projection during
    /// prepare and restores it on undo.
    /// </summary>
    public class ArticulatorBiteforkRegistrationProcessor : IProcessor, IArticulatorBiteforkRegistrationProcessor
    {
        /// <summary>
        /// Zero means nothing stored; UndoAction restores only non-zero, finite matrices.
        /// </summary>
        private Matrix4 _viewMatrixToRestore = Matrix4.Zero;
        private Matrix4 _tiltProjectMatrixToRestore = Matrix4.Zero;

        internal ApplicationSettingsProviderCAD Settings { get; set; } = DependencyLocator.GetDependency<ApplicationSettingsProviderCAD>();
        internal IUIMessagingService UIMessagingService { get; set; } = DependencyLocator.GetDependency<IUIMessagingService>();
        internal ITranslationProvider TranslationProviderService { get; set; } = DependencyLocator.GetDependency<ITranslationProvider>();

        public ArticulatorBiteforkRegistrationProcessor() { ControlTypeName = "DentalProcessors.ViewModels.ArticulatorBiteforkRegistrationViewModel, DentalProcessors.ViewModels"; }

        public override void PrepareAction()
        {
            this.LogPrepareActionCall();
            ProcessorExceptionReset();
            // The part backup is taken before the tilt is reverted below.
            this.UndoActionStoreBackup(false);
            if (Settings.ArticulatorBiteforkRegistrationAllowAutomaticTiltProjectMatrixUndo)
            {
                //if active tiltProjectMatrix of the jaw is active
                var matrix = GetJaw().TiltProjectMatrix;
                if (!matrix.isIdentity)
                {
                    // keep as a backup to restore the original view matrix in Undo / or change of schedule
                    _viewMatrixToRestore = GetScene().ViewMatrix;
                    _tiltProjectMatrixToRestore = matrix;
                    // 1. Reset tiltProjectMatrix and prepare the inverse for calculation in Finalize
                    var invertedTiltProjectMatrix = matrix.Inverse();
                    GetJaw().TiltProject(invertedTiltProjectMatrix, "ArticulatorBiteforkRegistrationUndoTiltProjectMatrix");
                    // 2. Finalize the registration with the (original) viewmatrix, so its registration can be calculated in this
                    // altered view
                    GetScene().ViewMatrix = invertedTiltProjectMatrix * _viewMatrixToRestore;
                    var title = TranslationProviderService["ArticulatorBiteforkRegistrationProcessor.UndoTiltProjectMatrixNotification.Title"];
                    var description = TranslationProviderService["ArticulatorBiteforkRegistrationProcessor.UndoTiltProjectMatrixNotification.Description"];
                    UIMessagingService.SolverenNotificationShow(title, description, PromptImage.RotateRealRestore, true);
                }
            }
        }

        public override void FinalizeAction()
        {
            //after ArticulatorBiteforkRegistration is finalized, the tiltProjectMatrix is always discarded (if it previously was enabled by a user), because the registration
            //has been re-calculated with it as a correction made in order to make the registration proccess easier for the user.
            base.FinalizeAction();
            MarkProcessorUsed();
            // Cleared on every finalize, whether or not a tilt was reverted in prepare.
            GetJaw().TiltProjectRequired = false;

            foreach (ToothPart toothPart in GetAllPartsToModifyIncludingGetModifiedPartsIndirectly())
            {
                toothPart.ApplyTransformationToMeshAndToothPartAxes();
            }
            // Must follow the part transforms so the axis is taken from the moved parts.
            GetJaw().SetAxisOcclusalAfterTiltProject();
        }

        public override void UndoAction()
        {
            //1. restore the tiltProjectMatrix
            if (!_tiltProjectMatrixToRestore.isZero && !_tiltProjectMatrixToRestore.isNaN_Or_Infinity)
            {
                // Restored before the base undo so parts come back under the original tilt.
                GetJaw().TiltProjectMatrix = _tiltProjectMatrixToRestore;
            }
            //2. undo the changes made to the parts. Respecting the viewMatrix that is restored in 3) on undo.
            base.UndoAction();
            //3. restore the initial viewMatrix
            if (!_viewMatrixToRestore.isZero && !_viewMatrixToRestore.isNaN_Or_Infinity)
            {
                GetScene().ViewMatrix = _viewMatrixToRestore;
            }
        }

        public override List<Tooth>? GetApplicableTeeth(List<Tooth>? tryTeeth, ref int priority)
        {
            var result = base.GetApplicableTeeth(tryTeeth, ref priority);
            if (result == null || result.Count == 0)
            {
                return new List<Tooth>();
            }
            if (!DentalData.Config.ApplicationSettings.ArticulatorBiteforkRegistrationAllowed)
            {
                return new List<Tooth>();
            }
            foreach (Tooth tooth in result)
            {
                ToothPart? partToModify = GetPartToModify(tooth);
                if (partToModify != null)
                {
                    // Priority drops to 0 if any applicable tooth's part was already registered by
                    // this processor.
                    if (partToModify.GetProcessorsUsed(GetType()))
                    {
                        priority = 0;
                    }
                }
            }

            return result;
        }

        public override ToothPartTypeCollection GetInputParts()
        {
            return new ToothPartTypeCollection(ToothPartType.ArticulatorBiteforkRegistration);
        }

        public override ToothPartTypeCollection GetModifiedParts()
        {
            return ToothPartTypeCollection.All;
        }
    }
}
