using System.Collections.Generic;
using DentalData;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.Utility;
using DentalProcessors;

namespace DentalProcessorControls.Tests
{
    public class Issue21ModelingPageViewModelTests
    {
        private static ToothPart AddPart(Tooth tooth, ToothPartType type, System.Type placedBy = null)
        {
            var part = new ToothPart(type);
            if (placedBy != null)
                part.SetProcessorsUsed(placedBy.FullName);
            tooth.AddPart(part);
            return part;
        }

        [Fact]
        public void ObjectsModifiedByCorrectPlacement_AreTheEditedPartsALoaderPlaced()
        {
            var tooth = new Tooth(11);
            var fromLibrary = AddPart(tooth, ToothPartType.ToothLibraryModel, typeof(LoadCustomToothmodelProcessor));
            var fromBridge = AddPart(tooth, ToothPartType.Waxup, typeof(LoadBridgeModelsProcessor));
            AddPart(tooth, ToothPartType.Crown);
            AddPart(tooth, ToothPartType.AdvancedPreprocessGingiva, typeof(LoadCustomToothmodelProcessor));
            var jaw = new Jaw();
            jaw.Teeth.Add(tooth);

            var parts = SmileDesignUtils.GetObjectsOfInterestModifiedByCorrectPlacementProcessor(jaw, onlyParts: true);

            Assert.Equal(new[] { fromLibrary, fromBridge }, parts);
            Assert.True(SmileDesignUtils.AreObjectsForEditingAvailable(jaw));
            Assert.False(SmileDesignUtils.AreObjectsForEditingAvailable(new Jaw()));
        }

        [Fact]
        public void CreateEntriesAndSelected_ListsCopySegmentedEntriesOnlyWhenShown()
        {
            var teeth = new List<Tooth> { new Tooth(11) };

            var hidden = CreateLibrarySelectionEntries.CreateEntriesAndSelected(teeth, teeth, null, null, showCopySegmentedSelection: false);
            var shown = CreateLibrarySelectionEntries.CreateEntriesAndSelected(teeth, teeth, null, null, showCopySegmentedSelection: true);

            Assert.Empty(hidden.Item1);
            Assert.Equal(new[] { ToothLibrary.ToothLibraryCopySegmentedTooth, ToothLibrary.ToothLibraryCopySegmentedToothAlignment },
                shown.Item1.ConvertAll(e => e.LibraryEntry));
        }
    }
}
