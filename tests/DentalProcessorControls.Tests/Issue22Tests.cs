using DentalData.Config;
using DentalNesting;
using DentalProcessorControls;
using DentalProcessorControls.NestingControls.Service;
using DentalProcessorControls.NestingControls.ViewModel;

namespace DentalProcessorControls.Tests
{
    public class Issue22Tests
    {
        private class Unit : IProductionUnit
        {
            public MaterialBlockLibraryEntry MaterialBlockLibraryEntry => null;
            public double? SupportDisconnectAfterMillingPercentageFromMaterialDescriptor { get; set; }
            public double? SupportDisconnectAfterMillingPercentage { get; set; }
        }

        private static Nesting NewNesting() => new Nesting
        {
            CurrentMachineDescriptor = new MachineDescriptor { RunCNCSettings = { DisconnectAfterMillingPercentageSupported = true } },
            DisconnectAfterMillingPercentageMin = 20,
            DisconnectAfterMillingPercentageMax = 80,
        };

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
            Assert.Equal((20.0, 80.0, 50.0), (vm.Minimum, vm.Maximum, vm.CurrentValue));
            vm.CurrentValue = 92.4;
            Assert.Equal(80, vm.CurrentValue);
            Assert.True(nesting.DisconnectParamsWhereDefinedByUserResetIsActive());
            Assert.Contains("CurrentValue", changed);
            vm.CurrentValue = 49.6;
            Assert.False(nesting.DisconnectParamsWhereDefinedByUserResetIsActive());
            vm.CurrentValue = double.NaN;
            Assert.Equal(50, vm.CurrentValue);
            Assert.Null(nesting.DisconnectParamsWhereDefinedByUserResetIsActive());
        }

        [Fact]
        public void UpdateModelTakesLimitsAndPercentageFromSupportsAndSettings()
        {
            var nesting = NewNesting();
            nesting.Supports.Add(new Support { DisconnectParamsWhereDefinedByUser = true, DisconnectAfterMillingType = DisconnectAfterMillingType.Disconnect, DisconnectAfterMillingPercentage = 33 });
            var model = NewService(true).CreateModel();
            NewService(true).UpdateModel(model, new Unit(), nesting);
            Assert.Equal(33, model.DisconnectAfterMillingPercentage);
            Assert.False(nesting.DisconnectParamsWhereDefinedByUserReset);

            nesting = NewNesting();
            nesting.NestingParameters[NestingParam.DisconnectAfterMillingPercentageGlobal] = 44;
            nesting.NestingParameters[NestingParam.DisconnectAfterMillingType] = 1;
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
            service.UpdateModel(model, new Unit(), null);
            Assert.False(model.IsDisconnectAfterMillingPercentageAllowed);
            Assert.Throws<ArgumentNullException>(() => service.UpdateModel(null, new Unit(), NewNesting()));
            var crossed = NewNesting();
            crossed.DisconnectAfterMillingPercentageMin = 90;
            Assert.Throws<ArgumentException>(() => service.UpdateModel(model, new Unit(), crossed));
        }

        [Fact]
        public void ViewModelRejectsUnknownModelProperty()
        {
            var model = NewService(true).CreateModel();
            var vm = new SprueEditorDisconnectAfterMillingPercentageEditViewModel(NewService(true)) { SprueEditorModel = model };
            Assert.Throws<Exception>(() => ((DentalConfig.ComponentModel.NotifyPropertyChangedBase)model).OnPropertyChanged("Nesting"));
        }
    }
}
