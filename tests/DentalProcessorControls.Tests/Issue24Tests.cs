using System.Collections.Immutable;
using DentalData.ImplantPlanning;
using DentalProcessorControls.ImplantPlanning;
using DentalProcessorControls.ImplantPlanning.UtilityTools;

namespace DentalProcessorControls.Tests
{
    public class Issue24Tests
    {
        public enum GenerationState { Idle, Preparing, Writing, Done }

        private static readonly ImmutableDictionary<GenerationState, int> Progress = new Dictionary<GenerationState, int>
        {
            [GenerationState.Idle] = 0, [GenerationState.Preparing] = 30, [GenerationState.Writing] = 60, [GenerationState.Done] = 100,
        }.ToImmutableDictionary();

        [Fact]
        public void InfoGenerationStepsThroughTheStatesAndStopsAtTheLast()
        {
            var vm = new InfoGenerationViewModel<GenerationState>(null, "Test.InfoGeneration", Progress, () => Task.CompletedTask);
            Assert.Equal(GenerationState.Idle, vm.InfoGenerationState);
            vm.SwitchState();
            vm.SwitchState();
            Assert.Equal(GenerationState.Writing, vm.InfoGenerationState);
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
            vm.AbortNotStartedOutputGeneration();
            Assert.False(vm.HasUserAbortedOutputGeneration);
            vm.SavingDataSuccessful = true;
            Assert.True(vm.IsSuccessContainerVisible);
            Assert.False(vm.IsStartGenerationBlockVisible);
            vm.HasUserAbortedOutputGeneration = true;
            Assert.False(vm.IsSuccessContainerVisible);
        }

        [Fact]
        public void InfoGenerationNeedsAStateWithNoProgress()
        {
            var noStart = Progress.SetItem(GenerationState.Idle, 5);
            Assert.Throws<InvalidOperationException>(() => new InfoGenerationViewModel<GenerationState>(null, "k", noStart, () => Task.CompletedTask));
        }

        private class Implant : IImplantInformation { }

        [Fact]
        public void AngleRowKeepsAListOfAnglesAndDropsOtherSequences()
        {
            var implant = new Implant();
            var angles = new List<AngleItem>();
            var row = new AngleRow(implant, angles);
            Assert.Same(implant, row.Implant);
            Assert.Same(angles, row.Angles);
            Assert.Null(new AngleRow(implant, new AngleItem[0]).Angles);
        }
    }
}
