/*
 * Tests VisualSetup in three ways: how a tooth part's visibility is resolved from its part setups,
 * how a child setup merges over a parent, and that cloning keeps the view-button and draw-to-image
 * flags.
 */
using DentalData;
using DentalProcessorControls.SmileDesign.VisualSetups;

namespace DentalProcessorControls.Tests
{
    public class VisualSetupsTests
    {
        /// <summary>
        /// Builds a part setup aimed at a single part type; passing null for opacity leaves it
        /// unset.
        /// </summary>
        private static PartSetup Setup(bool visible, double? opacity, ToothPartType target)
            => new PartSetup { IsVisible = visible, Opacity = opacity, Targets = new[] { new SmileDesignObjectIdentifier(target) } };

        [Fact]
        public void IsVisibileInSetup_MergesThePartSetupsOfThePartInOrder_TheEarlierWinning()
        {
            var setup = new VisualSetup
            {
                PartSetups = new[] { Setup(false, null, ToothPartType.UpperJaw), Setup(true, 0.5, ToothPartType.LowerJaw), Setup(true, 0.5, ToothPartType.UpperJaw) },
            };

            // Two setups target the upper jaw: a hidden one first and a visible one later. The
            // earlier one wins, so the result is false.
            Assert.False(setup.IsVisibileInSetup(new ToothPart(ToothPartType.UpperJaw)));
            Assert.True(setup.IsVisibileInSetup(new ToothPart(ToothPartType.LowerJaw)));
            // No setup targets the face scan, so the answer is null rather than false.
            Assert.Null(setup.IsVisibileInSetup(new ToothPart(ToothPartType.FaceScan)));
        }

        [Fact]
        public void Merge_TakesTheChildsValues_TheParentsWhereTheChildHasNone_AndBothPartSetups()
        {
            var parent = new VisualSetup { Name = "Parent", IsAnimationEnabled = true, AnimationDuration = 300, PartSetups = new[] { Setup(true, null, ToothPartType.LowerJaw) } };
            var child = new VisualSetup { IsAnimationEnabled = false, PartSetups = new[] { Setup(false, null, ToothPartType.UpperJaw) } };

            // Values the child sets win, so IsAnimationEnabled is false. Values the child leaves
            // unset, Name and AnimationDuration, come from the parent. The part setups of both are
            // kept.
            VisualSetup merged = child.Merge(parent);

            Assert.Equal("Parent", merged.Name);
            Assert.False(merged.IsAnimationEnabled);
            Assert.Equal(300, merged.AnimationDuration);
            Assert.False(merged.IsVisibileInSetup(new ToothPart(ToothPartType.UpperJaw)));
            Assert.True(merged.IsVisibileInSetup(new ToothPart(ToothPartType.LowerJaw)));
        }

        [Fact]
        public void Clone_KeepsTheViewButtonAndDrawToImageSettings()
        {
            var setup = new VisualSetup { AreCustomViewButtonsEnabled = false, AreDefaultViewButtonsEnabled = true, DrawToImageEnforceClearColorAlphaToZero = false };

            VisualSetup clone = setup.Clone();

            Assert.False(clone.AreCustomViewButtonsEnabled);
            Assert.True(clone.AreDefaultViewButtonsEnabled);
            Assert.False(clone.DrawToImageEnforceClearColorAlphaToZero);
        }
    }
}
