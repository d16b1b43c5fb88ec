/*
 * Tests for three orthodontic setup helpers: the naming of ALF files, the rule that decides which
 * files are imported automatically, and how the FiPos engine selection view model keeps the engine
 * on the form and on every tooth in step. The JawWithTeeth helper builds a jaw whose form and
 * teeth carry different engines, so each test can see which value wins. The view model reads the
 * jaw in its constructor and writes back whenever the selection changes.
 */
using DentalData;
using DentalData.SolverenOrtho;
using DentalProcessorControls.Ortho;
using DentalProcessorControls.Ortho.Utils;
using DentalProcessors;
using DentalServices;

namespace DentalProcessorControls.Tests
{
    public class OrthoVirtualSetupViewModelTests
    {
        [Fact]
        public void AlfFileNames_DefaultNamesAndCounters()
        {
            var provider = new AlfFileNameProvider();
            // The jaw name "A:1" becomes "A_1", so the colon is replaced by an underscore. The
            // file type is then appended after a hyphen, and the approval variant adds
            // ".forApproval" before the extension.
            Assert.Equal("A_1-FiPos.alf", provider.CreateDefault("A:1", OrthoVirtualSetupViewModel.AlfFileType.FiPos));
            Assert.Equal("A_1-Segmented.forApproval.alf", provider.CreateDefaultForApproval("A:1", OrthoVirtualSetupViewModel.AlfFileType.Segmented));
            // A name with no counter gets "_1" before ".alf", and an existing counter is
            // incremented, so "_2" becomes "_3".
            Assert.Equal("P_1.alf", provider.GetNextFileName("P.alf"));
            Assert.Equal("P_3.alf", provider.GetNextFileName("P_2.alf"));
        }

        [Fact]
        public void AlfFileNames_OnlyApprovedFilesAreImportedAutomatically()
        {
            var provider = new AlfFileNameProvider();
            // Only the ".APPROVED" marker qualifies. The ".forApproval" name for the same file
            // type is rejected.
            Assert.True(provider.IsNameForAutomaticImport("P-FiPos.APPROVED.alf"));
            Assert.False(provider.IsNameForAutomaticImport("P-FiPos.forApproval.alf"));
        }

        /// <summary>
        /// Builds a jaw whose form engine and per-tooth engine can differ. Both teeth, 11 and 21,
        /// get the same tooth engine through the PathPlanningEngine construction parameter.
        /// </summary>
        private static Jaw JawWithTeeth(ToothAlignmentEngine formEngine, ToothAlignmentEngine toothEngine)
        {
            var jaw = new Jaw { RxFormDataModel = new RxFormDataModel() };
            jaw.RxFormDataModel.RxForm.SolverenArtRx.General.AlignmentEngine = formEngine;
            foreach (int number in new[] { 11, 21 })
            {
                var tooth = new Tooth(number);
                tooth.SetConstructionParamAsEnum(ConstructionParam.PathPlanningEngine, toothEngine);
                jaw.Teeth.Add(tooth);
            }
            return jaw;
        }

        [Fact]
        public void FiposEngineSelection_DefaultFormTakesTheTeethsEngine()
        {
            // The form says DEFAULT and the teeth say GO_PLUS. The constructor takes the teeth's
            // engine and also writes it back onto the form.
            var jaw = JawWithTeeth(ToothAlignmentEngine.DEFAULT, ToothAlignmentEngine.GO_PLUS);
            var viewModel = new FiposEngineSelectionViewModel(jaw);
            Assert.Equal(ToothAlignmentEngine.GO_PLUS, viewModel.SelectedFiposEngine);
            Assert.Equal(ToothAlignmentEngine.GO_PLUS, jaw.RxFormDataModel.RxForm.SolverenArtRx.General.AlignmentEngine);
        }

        [Fact]
        public void FiposEngineSelection_ChosenEngineGoesToEveryToothAndTheForm()
        {
            var jaw = JawWithTeeth(ToothAlignmentEngine.GO, ToothAlignmentEngine.GO);
            var viewModel = new FiposEngineSelectionViewModel(jaw);
            var raised = new List<ToothAlignmentEngine>();
            viewModel.OnFiposEngineChanged += raised.Add;

            // Assigning the same value twice checks that the change event fires only on an actual
            // change, because the list at the end holds a single entry.
            viewModel.SelectedFiposEngine = ToothAlignmentEngine.COMPREHENSIVE;
            viewModel.SelectedFiposEngine = ToothAlignmentEngine.COMPREHENSIVE;

            Assert.All(jaw.Teeth, t => Assert.Equal(ToothAlignmentEngine.COMPREHENSIVE, t.GetConstructionParamAsEnum(ConstructionParam.PathPlanningEngine, ToothAlignmentEngine.DEFAULT)));
            Assert.Equal(ToothAlignmentEngine.COMPREHENSIVE, jaw.RxFormDataModel.RxForm.SolverenArtRx.General.AlignmentEngine);
            Assert.Equal(new[] { ToothAlignmentEngine.COMPREHENSIVE }, raised);
        }

        [Fact]
        public void FiposEngineSelection_WithoutJawTheChosenEngineIsKeptAndRaised()
        {
            // With no jaw there is nothing to write to, but the selection is still kept and the
            // event is still raised.
            var viewModel = new FiposEngineSelectionViewModel(null);
            var raised = new List<ToothAlignmentEngine>();
            viewModel.OnFiposEngineChanged += raised.Add;

            viewModel.SelectedFiposEngine = ToothAlignmentEngine.GO;

            Assert.Equal(ToothAlignmentEngine.GO, viewModel.SelectedFiposEngine);
            Assert.Equal(new[] { ToothAlignmentEngine.GO }, raised);
        }
    }
}
