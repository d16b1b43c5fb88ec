/*
 * Tests three provisional crown bottom helpers. SelectableToothPart reports check changes, and
 * ToothSelectionViewModel swaps its teeth for a placeholder while disabled. PointAssociation
 * releases its viewer markers when cleared.
 */
using DentalConfig.Services;
using DentalData;
using DentalProcessorControls.ProvisionalCrownBottom;

namespace DentalProcessorControls.Tests
{
    public class ToothPartSelectionAndPointAssociationTests
    {
        [Fact]
        public void CheckingAPartForRemovalReportsItUnlessTriggeringIsSuspended()
        {
            var part = new ToothPart();
            var reported = new List<(ToothPart, bool)>();
            var selectable = new SelectableToothPart(part, false);
            selectable.ToothPartSelected += (p, state) => reported.Add((p, state));

            // The part starts unchecked, so the first true is a change and is reported, while the
            // repeated true is not.
            selectable.IsChecked = true;
            selectable.IsChecked = true;
            // With triggering off, the change to false passes silently. The last true is a change
            // again and is reported.
            selectable.TriggerCheckedChanged = false;
            selectable.IsChecked = false;
            selectable.TriggerCheckedChanged = true;
            selectable.IsChecked = true;

            Assert.Equal(new[] { (part, true), (part, true) }, reported);
            // Without the second argument, a part starts checked.
            Assert.True(new SelectableToothPart(part).IsChecked);
        }

        /// <summary>
        /// Returns a new ToothViewModel for any requested type, which is all the picker needs to
        /// build its tiles.
        /// </summary>
        private class ToothViewModelFactory : IObjectFactoryService
        {
            public object Create(Type type) => new ToothViewModel();
        }

        [Fact]
        public void DisablingTheToothPickerShowsOnePlaceholderAndEnablingBringsTeethAndSelectionBack()
        {
            var teeth = new List<Tooth> { new Tooth(11), new Tooth(12), new Tooth(13) };
            var picker = new ToothSelectionViewModel(new ToothViewModelFactory());
            picker.Teeth = teeth;
            picker.SelectedTeeth = new[] { teeth[2] };

            // Disabling sets the teeth and selection aside and shows one view model with a null
            // tooth, which is also the selection.
            picker.IsEnabled = false;
            Assert.Equal(new Tooth[] { null }, picker.ToothViewModels.Select(vm => vm.Model));
            Assert.Equal(new Tooth[] { null }, picker.SelectedTeeth);

            // A second disable must not back up the placeholder over the real teeth.
            picker.IsEnabled = false;
            // Enabling restores the three teeth and the selection of tooth 13.
            picker.IsEnabled = true;
            Assert.Equal(teeth, picker.ToothViewModels.Select(vm => vm.Model));
            Assert.Equal(new[] { teeth[2] }, picker.SelectedTeeth);
        }

        [Fact]
        public void ClearingAPointPairsMarkersDisposesThemAndKeepsItsPoints()
        {
            var from = new DentalBaseDotNet.ObjectPartInfo { VertexID = 3 };
            var to = new DentalBaseDotNet.ObjectPartInfo { VertexID = 7 };
            var pair = new PointAssociation(from, to, 1, System.Drawing.Color.Red, System.Drawing.Color.Green);
            var marker = new DentalBaseDotNet.ViewerObject();
            pair.Markers.Add(marker);

            // Clearing disposes each marker and empties the list, while the associated points
            // stay.
            pair.ClearMarkers();

            Assert.True(marker.IsDisposedViewerObject);
            Assert.Empty(pair.Markers);
            Assert.Same(from, pair.From);
            Assert.Same(to, pair.To);
        }
    }
}
