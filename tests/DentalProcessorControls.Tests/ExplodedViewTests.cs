/*
 * Tests the exploded-view model, which collects a jaw's tooth parts into groups and spreads each
 * group's layers along the tooth's occlusal axis. The helpers build teeth whose occlusal axis is
 * +Z and parts whose boxes have a chosen height along Z, all in one Viewer. A part added to
 * several teeth belongs to each of them, so it stands for a bridge. The tests then read group
 * membership, slot offsets, world-matrix translations and the frame the hotkey targets.
 */
using DentalBaseDotNet;
using DentalData;
using DentalProcessorControls.ExplodedView;

namespace DentalProcessorControls.Tests
{
    public class ExplodedViewTests
    {
        /// <summary>
        /// The box's third half-axis is Z × height/2, so the part is height units tall along the
        /// occlusal axis; attaching this one instance to several teeth is how the tests model a
        /// bridge.
        /// </summary>
        static ToothPart Part(Viewer viewer, ToothPartType type, double height, params Tooth[] teeth)
        {
            var part = new ToothPart(type) { Viewer = viewer, BoundingBox = new OBox3(Vec3.AxisX, Vec3.AxisY, Vec3.AxisZ * (height / 2)) };
            foreach (var tooth in teeth)
                tooth.AddPart(part);
            return part;
        }

        static Tooth Tooth(Jaw jaw, int number)
        {
            // With +Z as the occlusal axis, an exploded part is only translated in z, so the tests
            // can check just the z of the transformed origin.
            var tooth = new Tooth(number) { AxisOcclusalForSegmentation = Vec3.AxisZ };
            jaw.Teeth.Add(tooth);
            return tooth;
        }

        [Fact]
        public void ExplodingABridgePullsItsLayersApartAlongTheOcclusalAxis()
        {
            var viewer = new Viewer();
            var jaw = new Jaw();
            Tooth t35 = Tooth(jaw, 35), t36 = Tooth(jaw, 36), t37 = Tooth(jaw, 37);
            Part(viewer, ToothPartType.Preparation, 6, t35);
            Part(viewer, ToothPartType.Crown, 8, t35, t36, t37);
            Part(viewer, ToothPartType.CrownBottom, 4, t35, t37);

            var vm = new ExplodedViewControlViewModel(jaw, null);

            // one group for the bridge; the preparation stays, the bottom takes slot 1, the crown slot 2
            var group = Assert.Single(vm.Groups);
            Assert.Equal(3, group.Members.Count);
            // At step 1 each part moves by its offset times MaxDistance + Spacing; with offsets 0,
            // 1 and 2 the origins land at z = 0, slot and 2 × slot.
            group.NormStep = 1;
            double slot = group.MaxDistance + vm.Spacing;
            Assert.Equal(new[] { 0d, slot, 2 * slot },
                group.Parts.OrderBy(p => p.Offset).Select(p => (p.SharedMesh.MatrixToWorld * Vec3.Zero).z));

            // At step 0 the group collapses again, so every world matrix maps the origin back to
            // the origin.
            group.NormStep = 0;
            Assert.All(group.Parts, p => Assert.Equal(Vec3.Zero, p.SharedMesh.MatrixToWorld * Vec3.Zero));
        }

        [Fact]
        public void SlotsCloseTheirGapsAndBiteNeedsAPreparationLimit()
        {
            var viewer = new Viewer();
            var jaw = new Jaw();
            var tooth = Tooth(jaw, 11);
            Part(viewer, ToothPartType.CancellousIntact, 2, tooth);
            Part(viewer, ToothPartType.CancellousOcclusion, 2, tooth);
            Part(viewer, ToothPartType.Bite, 2, tooth);

            var group = Assert.Single(new ExplodedViewControlViewModel(jaw, null).Groups);
            // no preparation limit: the bite is left out; occlusion slot 3 and intact 3 + 2 close to 1 and 2
            Assert.DoesNotContain(group.Parts, p => p.ToothPart.PartType == ToothPartType.Bite);
            Assert.Equal(1, group.Parts.Single(p => p.ToothPart.PartType == ToothPartType.CancellousOcclusion).Offset);
            Assert.Equal(2, group.Parts.Single(p => p.ToothPart.PartType == ToothPartType.CancellousIntact).Offset);
            // MaxOffset is the highest slot left once the gaps are closed, here the intact layer's
            // 2.
            Assert.Equal(2, group.MaxOffset);

            // This is a second jaw with a preparation limit on its tooth, and there the bite is
            // kept and closes down to slot 1.
            var withLimit = new Jaw();
            var prepared = Tooth(withLimit, 11);
            Part(viewer, ToothPartType.PreparationLimit, 1, prepared);
            Part(viewer, ToothPartType.Bite, 2, prepared);
            var bite = Assert.Single(new ExplodedViewControlViewModel(withLimit, null).Groups).Parts.Single(p => p.ToothPart.PartType == ToothPartType.Bite);
            Assert.Equal(1, bite.Offset);
        }

        [Fact]
        public void HotkeyExplodesWhileAnyGroupIsInElseCollapses()
        {
            var viewer = new Viewer();
            var jaw = new Jaw();
            Part(viewer, ToothPartType.Crown, 8, Tooth(jaw, 11));
            Part(viewer, ToothPartType.Crown, 8, Tooth(jaw, 21));
            // Tooth 22 has no parts, which is why only two groups are expected.
            Tooth(jaw, 22);
            var vm = new ExplodedViewControlViewModel(jaw, null);

            // a tooth without parts to explode gets no group
            Assert.Equal(2, vm.Groups.Count);
            // On the first press every group is still targeted at 0, so all of them start
            // exploding toward frame 30.
            vm.HandleExplodeHotkey();
            Assert.All(vm.Groups, g => Assert.True(g.IsExploding && g.TargetFrame == 30));
            // With every group already targeting frame 30, a second press sends them all back to
            // frame 0.
            vm.HandleExplodeHotkey();
            Assert.All(vm.Groups, g => Assert.Equal(0, g.TargetFrame));
            // Only the first group's step is moved to 1 while both still target 0, and the press
            // sends every group to frame 30 again.
            vm.Groups[0].NormStep = 1;
            vm.HandleExplodeHotkey();
            Assert.All(vm.Groups, g => Assert.Equal(30, g.TargetFrame));
        }
    }
}
