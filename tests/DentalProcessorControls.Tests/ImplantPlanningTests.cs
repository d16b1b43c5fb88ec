/*
 * Tests the generic info-generation view model and some small implant-planning helpers. The view
 * model steps through an enum's states in declaration order and takes each state's percentage from
 * the Progress map; its constructor needs one state mapped to 0. The helper tests cover how an
 * angle row keeps its angle list, how alignment entries get their display names, and when an
 * implant counts as angulated.
 */
using System.Collections.Immutable;
using DentalBaseDotNet;
using DentalData;
using DentalData.ImplantPlanning;
using DentalProcessorControls.ImplantPlanning;
using DentalProcessorControls.ImplantPlanning.UtilityTools;

namespace DentalProcessorControls.Tests
{
    public class ImplantPlanningTests
    {
        /// <summary>
        /// SwitchState walks these states in declaration order, which is the order the first test
        /// asserts.
        /// </summary>
        public enum GenerationState { Idle, Preparing, Writing, Done }

        /// <summary>
        /// Idle is the only state mapped to 0, and the view model needs such a state; the third
        /// test removes it to make the constructor throw.
        /// </summary>
        private static readonly ImmutableDictionary<GenerationState, int> Progress = new Dictionary<GenerationState, int>
        {
            [GenerationState.Idle] = 0, [GenerationState.Preparing] = 30, [GenerationState.Writing] = 60, [GenerationState.Done] = 100,
        }.ToImmutableDictionary();

        [Fact]
        public void InfoGenerationStepsThroughTheStatesAndStopsAtTheLast()
        {
            var vm = new InfoGenerationViewModel<GenerationState>(null, "Test.InfoGeneration", Progress, () => Task.CompletedTask);
            Assert.Equal(GenerationState.Idle, vm.InfoGenerationState);
            // Two switches from Idle pass Preparing and reach Writing.
            vm.SwitchState();
            vm.SwitchState();
            Assert.Equal(GenerationState.Writing, vm.InfoGenerationState);
            // One switch reaches Done and the next leaves it at Done, since it is the last state;
            // the waiting message is then empty.
            vm.SwitchState();
            vm.SwitchState();
            Assert.Equal(GenerationState.Done, vm.InfoGenerationState);
            Assert.Equal(string.Empty, vm.WaitingMessage);
        }

        [Fact]
        public void InfoGenerationVisibilityFollowsSuccessAndAbort()
        {
            var vm = new InfoGenerationViewModel<GenerationState>(null, "Test.InfoGeneration", Progress, () => Task.CompletedTask);
            Assert.True(vm.IsStartGenerationBlockVisible);
            Assert.False(vm.IsSupportBlockVisible);
            // Aborting a generation that never started does not set
            // HasUserAbortedOutputGeneration.
            vm.AbortNotStartedOutputGeneration();
            Assert.False(vm.HasUserAbortedOutputGeneration);
            // A successful save shows the success container and hides the start block.
            vm.SavingDataSuccessful = true;
            Assert.True(vm.IsSuccessContainerVisible);
            Assert.False(vm.IsStartGenerationBlockVisible);
            // A user abort hides the success container, even though SavingDataSuccessful stays
            // true.
            vm.HasUserAbortedOutputGeneration = true;
            Assert.False(vm.IsSuccessContainerVisible);
        }

        [Fact]
        public void InfoGenerationNeedsAStateWithNoProgress()
        {
            // SetItem returns a new immutable dictionary, so the shared Progress map is unchanged
            // for the other tests; in the new one no state has progress 0.
            var noStart = Progress.SetItem(GenerationState.Idle, 5);
            Assert.Throws<InvalidOperationException>(() => new InfoGenerationViewModel<GenerationState>(null, "k", noStart, () => Task.CompletedTask));
        }

        /// <summary>
        /// This empty implementation serves only as an object the row must hand back by reference.
        /// </summary>
        private class Implant : IImplantInformation { }

        [Fact]
        public void AngleRowKeepsAListOfAnglesAndCopiesOtherSequences()
        {
            var implant = new Implant();
            var angles = new List<AngleItem>();
            var row = new AngleRow(implant, angles);
            Assert.Same(implant, row.Implant);
            // A List argument is kept as the very same instance; an array with one item also
            // yields a one-entry Angles list.
            Assert.Same(angles, row.Angles);
            Assert.Single(new AngleRow(implant, new AngleItem[1]).Angles);
        }

        [Fact]
        public void AlignmentPartsShowPlaneAndDirectionNamesElsePartAndTooth()
        {
            var plane = new ToothPartForAlignment { tp = new ImplantPlanningGeneralReferencePlane { ReferencePlaneName = "Plane 1" } };
            var direction = new ToothPartForAlignment { tp = new ImplantPlanningReferenceDirectionObject { ReferenceDirectionName = "Direction 1" } };
            var implant = new PlanningImplant { Tooth = new Tooth(36) };
            Assert.Equal("Plane 1", plane.Name);
            Assert.Equal("Direction 1", direction.Name);
            // Parts other than planes and directions are named by their display part type and
            // tooth number, joined by a space.
            Assert.Equal(implant.PartTypeForDisplay + " " + implant.ToothNumberStringForDisplay, new ToothPartForAlignment { tp = implant }.Name);
        }

        [Fact]
        public void AnImplantIsAngulatedOnlyWhenItsFirstToothHasASecondaryConnection()
        {
            // An implant with no tooth is never angulated.
            Assert.False(new ImplantForAlignment { implant = new PlanningImplant() }.IsAngulatedImplant);
            var tooth = new Tooth(36) { ImplantConfigs = new ImplantConfigs { ImplantForImplantPlanningConfig = new ImplantConfig() } };
            var straight = new ImplantForAlignment { implant = new PlanningImplant { Tooth = tooth } };
            Assert.False(straight.IsAngulatedImplant);
            // Setting the secondary-connection matrix on the tooth's planning config flips the
            // same wrapper to true, so the flag is read from the tooth on every call and not fixed
            // when the wrapper is built.
            tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedMatrixToSecondaryConnection = Matrix4.Identity;
            Assert.True(straight.IsAngulatedImplant);
        }
    }
}
