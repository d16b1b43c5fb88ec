/*
 * Tests the sprue editor's disconnect-after-milling percentage and the reconstruction selection
 * dialog. For the sprue editor, SprueEditorService fills a model from a nesting and a production
 * unit, and the edit view model clamps the value and writes it back. For the dialog, groups and
 * tile states depend on the flags passed to ReconstructionSelectionGroupsBuilder and on
 * ApplicationSettings. Because those settings are static, each test sets every flag it relies on
 * before building anything.
 */
using DentalData.Config;
using DentalNesting;
using DentalProcessorControls;
using DentalData;
using DentalProcessorControls.NestingControls;
using DentalProcessorControls.NestingControls.Service;
using DentalProcessorControls.NestingControls.ViewModel;

namespace DentalProcessorControls.Tests
{
    public class SprueEditorAndReconstructionSelectionTests
    {
        /// <summary>
        /// A minimal IProductionUnit with no material block entry. Each test sets its two nullable
        /// percentages to choose where UpdateModel takes the value from.
        /// </summary>
        private class Unit : IProductionUnit
        {
            public MaterialBlockLibraryEntry MaterialBlockLibraryEntry => null;
            public double? SupportDisconnectAfterMillingPercentageFromMaterialDescriptor { get; set; }
            public double? SupportDisconnectAfterMillingPercentage { get; set; }
        }

        /// <summary>
        /// A nesting whose machine supports the percentage, with limits of 20 to 80 that the view
        /// model clamps to.
        /// </summary>
        private static Nesting NewNesting() => new Nesting
        {
            CurrentMachineDescriptor = new MachineDescriptor { RunCNCSettings = { DisconnectAfterMillingPercentageSupported = true } },
            DisconnectAfterMillingPercentageMin = 20,
            DisconnectAfterMillingPercentageMax = 80,
        };

        /// <summary>
        /// Writes the static setting before building the service, so every later service sees the
        /// same flag until it is changed.
        /// </summary>
        private static SprueEditorService NewService(bool allowed)
        {
            ApplicationSettings.ProductionBlankCreateSupportShowSprueEditorAllowDisconnectAfterMillingPercentage = allowed;
            return new SprueEditorService(new SprueEditorConfigService());
        }

        [Fact]
        public void SprueEditorEditsThePercentageThroughTheViewModel()
        {
            var service = NewService(true);
            var nesting = NewNesting();
            var model = service.CreateModel();
            service.UpdateModel(model, new Unit { SupportDisconnectAfterMillingPercentageFromMaterialDescriptor = 50 }, nesting);
            var vm = new SprueEditorDisconnectAfterMillingPercentageEditViewModel(service) { SprueEditorModel = model };
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.True(vm.IsEditingEnabled);
            // The limits come from the nesting, and the current value comes from the unit's
            // material-descriptor percentage, 50.
            Assert.Equal((20.0, 80.0, 50.0), (vm.Minimum, vm.Maximum, vm.CurrentValue));
            // 92.4 is over the maximum and is clamped to 80. The value then differs from the
            // descriptor's 50, so the nesting's user-reset check reports true.
            vm.CurrentValue = 92.4;
            Assert.Equal(80, vm.CurrentValue);
            Assert.True(nesting.DisconnectParamsWhereDefinedByUserResetIsActive());
            Assert.Contains("CurrentValue", changed);
            // 49.6 is expected to count as the descriptor value, so the check turns false.
            vm.CurrentValue = 49.6;
            Assert.False(nesting.DisconnectParamsWhereDefinedByUserResetIsActive());
            // NaN is not kept: the value falls back to 50, and the check returns null.
            vm.CurrentValue = double.NaN;
            Assert.Equal(50, vm.CurrentValue);
            Assert.Null(nesting.DisconnectParamsWhereDefinedByUserResetIsActive());
        }

        [Fact]
        public void UpdateModelTakesLimitsAndPercentageFromSupportsAndSettings()
        {
            var nesting = NewNesting();
            // A support marked as defined by the user supplies the percentage, 33, and clears the
            // nesting's reset flag.
            nesting.Supports.Add(new Support { DisconnectParamsWhereDefinedByUser = true, DisconnectAfterMillingType = DisconnectAfterMillingType.Disconnect, DisconnectAfterMillingPercentage = 33 });
            var model = NewService(true).CreateModel();
            NewService(true).UpdateModel(model, new Unit(), nesting);
            Assert.Equal(33, model.DisconnectAfterMillingPercentage);
            Assert.False(nesting.DisconnectParamsWhereDefinedByUserReset);

            nesting = NewNesting();
            // With no user-defined support, the global nesting parameters are copied onto the
            // nesting. The type parameter is expected to read back as Disconnect.
            nesting.NestingParameters[NestingParam.DisconnectAfterMillingPercentageGlobal] = 44;
            nesting.NestingParameters[NestingParam.DisconnectAfterMillingType] = 1;
            // With the setting off, the model takes the unit's own percentage, 60, and the
            // percentage can no longer be edited.
            NewService(false).UpdateModel(model, new Unit { SupportDisconnectAfterMillingPercentage = 60 }, nesting);
            Assert.Equal(60, model.DisconnectAfterMillingPercentage);
            Assert.Equal(44, nesting.DisconnectAfterMillingPercentage);
            Assert.Equal(DisconnectAfterMillingType.Disconnect, nesting.DisconnectAfterMillingType);
            Assert.True(nesting.DisconnectParamsWhereDefinedByUserReset);
            Assert.False(model.IsDisconnectAfterMillingPercentageAllowed);
        }

        [Fact]
        public void UpdateModelRejectsMissingModelAndCrossedLimitsAndDisablesWithoutNesting()
        {
            var service = NewService(true);
            var model = service.CreateModel();
            model.IsDisconnectAfterMillingPercentageAllowed = true;
            // Without a nesting the model is disabled, even though it was allowed before.
            service.UpdateModel(model, new Unit(), null);
            Assert.False(model.IsDisconnectAfterMillingPercentageAllowed);
            Assert.Throws<ArgumentNullException>(() => service.UpdateModel(null, new Unit(), NewNesting()));
            var crossed = NewNesting();
            // A minimum of 90 above the maximum of 80 is rejected with ArgumentException.
            crossed.DisconnectAfterMillingPercentageMin = 90;
            Assert.Throws<ArgumentException>(() => service.UpdateModel(model, new Unit(), crossed));
        }

        [Fact]
        public void ViewModelRejectsUnknownModelProperty()
        {
            var model = NewService(true).CreateModel();
            var vm = new SprueEditorDisconnectAfterMillingPercentageEditViewModel(NewService(true)) { SprueEditorModel = model };
            // Once the view model is attached, a change notice for a model property it does not
            // handle throws. Assert.Throws matches exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => ((DentalConfig.ComponentModel.NotifyPropertyChangedBase)model).OnPropertyChanged("Nesting"));
        }

        [Fact]
        public void ReconstructionSelectionGroupsFollowModeAndSettings()
        {
            // Every import flag the builder reads is set here, because these settings are static
            // and other tests change them.
            ApplicationSettings.NestingSTLImportAllowSelectSecondaryTelescope = false;
            ApplicationSettings.NestingSTLImportAllowBar = true;
            ApplicationSettings.NestingSTLImportAllowWaxupSecondary = true;
            ApplicationSettings.NestingPartialInfoImportAllowed = false;
            ApplicationSettings.NestingMockupToothAllowed = true;

            // With these flags the full set has six groups. The premill abutment tile is present
            // but disabled, and the last item of the third group is AdditionalDrillHole.
            var all = ReconstructionSelectionGroupsBuilder.BuildGroups(false, false, false, true);
            Assert.Equal(6, all.Count);
            Assert.Single(all[1].Items);
            Assert.True(all[2].Items.Single(i => i.IsPremillAbutment).IsDisabled);
            Assert.Equal(ReconstructionType.AdditionalDrillHole, all[2].Items.Last().Result);
            Assert.Equal(new[] { ReconstructionType.BiteSplint, ReconstructionType.MockupTooth }, all[5].Items.Select(i => i.Result));

            // The first flag narrows the result to AdditionalDrillHole and WaxupSecondary across
            // all groups. The second flag narrows it to a single group holding only BiteSplint.
            var waxup = ReconstructionSelectionGroupsBuilder.BuildGroups(true, false, true, true);
            Assert.Equal(new[] { ReconstructionType.AdditionalDrillHole, ReconstructionType.WaxupSecondary }, waxup.SelectMany(g => g.Items).Select(i => i.Result));
            var splint = ReconstructionSelectionGroupsBuilder.BuildGroups(false, true, true, true);
            Assert.Equal(ReconstructionType.BiteSplint, Assert.Single(Assert.Single(splint).Items).Result);
        }

        [Theory]
        [InlineData(ReconstructionType.Veneer, ReconstructionFeatureSelection.WithScrewChannelAngulated, false)]
        [InlineData(ReconstructionType.AdditionalDrillHole, ReconstructionFeatureSelection.CementedNoScrewHole, false)]
        [InlineData(ReconstructionType.Abutment, ReconstructionFeatureSelection.CementedNoScrewHole, false)]
        [InlineData(ReconstructionType.Abutment, ReconstructionFeatureSelection.WithScrewChannelStraight, true)]
        [InlineData(ReconstructionType.Veneer, ReconstructionFeatureSelection.Default, true)]
        public void ReconstructionFeatureCombinations(ReconstructionType type, ReconstructionFeatureSelection feature, bool allowed)
        {
            // Abutment and AdditionalDrillHole refuse a cemented no-screw-hole feature, and Veneer
            // refuses an angulated channel. Default and a straight channel on an abutment are
            // allowed.
            Assert.Equal(allowed, ReconstructionSelectionGroupsBuilder.IsCombinationAllowed(type, feature));
        }

        [Fact]
        public void ReconstructionSelectionViewModelPacksColumnsAndGreysTilesByFeature()
        {
            // Angulated screw channels are switched off, so the requested
            // WithScrewChannelAngulated feature cannot stay selected.
            ApplicationSettings.NestingSTLImportAllowAngulatedScrewChannels = false;
            ApplicationSettings.NestingSTLImportAllowSelectSecondaryTelescope = true;
            ApplicationSettings.NestingSTLImportAllowBar = true;
            ApplicationSettings.NestingSTLImportAllowWaxupSecondary = false;
            ApplicationSettings.NestingPartialInfoImportAllowed = true;
            ApplicationSettings.NestingMockupToothAllowed = false;
            var groups = ReconstructionSelectionGroupsBuilder.BuildGroups(false, false, true, false);
            var vm = new ReconstructionSelectionDialogViewModel(null, ReconstructionType.None, groups, ReconstructionFeatureSelection.WithScrewChannelAngulated);

            // The dialog falls back to Default, and the undefined button stays hidden for these
            // arguments.
            Assert.Equal(ReconstructionFeatureSelection.Default, vm.SelectedFeature);
            Assert.False(vm.ShowUndefinedButton);
            // The groups are packed into two columns, holding 2 and 3 groups.
            Assert.Equal(new[] { 2, 3 }, vm.Columns.Select(c => c.Groups.Count));
            // The default-assumption hint shows only while Default is selected.
            Assert.True(vm.Columns[0].Groups[0].ShowDefaultAssumptionHint);
            var veneer = vm.Columns.SelectMany(c => c.Groups).SelectMany(g => g.Items).Single(i => i.Model.Result == ReconstructionType.Veneer);
            Assert.True(veneer.IsInteractive);
            // Switching to a straight channel greys the Veneer tile and hides the hint.
            vm.SelectedFeature = ReconstructionFeatureSelection.WithScrewChannelStraight;
            Assert.False(veneer.IsInteractive);
            Assert.False(vm.Columns[0].Groups[0].ShowDefaultAssumptionHint);
        }
    }
}
