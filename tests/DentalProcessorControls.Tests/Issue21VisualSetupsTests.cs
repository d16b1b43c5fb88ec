using System.Linq;
using DentalData;
using DentalProcessorControls.SmileDesign.VisualSetups;

namespace DentalProcessorControls.Tests
{
    public class Issue21VisualSetupsTests
    {
        [Fact]
        public void PartSetups_OfAPart_AreMergedInOrder_TheEarlierWinning()
        {
            var part = new ToothPart(ToothPartType.UpperJaw);
            var hidden = new PartSetup { IsVisible = false, Targets = new[] { new SmileDesignObjectIdentifier(ToothPartType.UpperJaw) } };
            var halfVisible = new PartSetup { IsVisible = true, Opacity = 0.5, Targets = new[] { new SmileDesignObjectIdentifier(ToothPartType.UpperJaw) } };
            var other = new PartSetup { IsVisible = true, Targets = new[] { new SmileDesignObjectIdentifier(ToothPartType.LowerJaw) } };

            PartSetup merged = new[] { hidden, other, halfVisible }.Where(s => s.IsTarget(part)).Merge();

            Assert.False(merged.IsVisible);
            Assert.Equal(0.5, merged.Opacity);
            Assert.Null(new[] { other }.Where(s => s.IsTarget(part)).Merge());
        }
    }
}
