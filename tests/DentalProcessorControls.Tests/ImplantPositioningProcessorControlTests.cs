/*
 * Checks that the library popup allows an implant to be placed only once both a type and a subtype
 * are selected; a type alone is not enough.
 */
using DentalData;
using DentalProcessorControls.ImplantPlanning.LibraryViewPopup;

namespace DentalProcessorControls.Tests
{
    public class ImplantPositioningProcessorControlTests
    {
        [Fact]
        public void APopupImplantCanBePlacedOnlyWithATypeAndASubtypeChosen()
        {
            var popup = new LibraryViewPopupImplants { SelectedType = new ImplantTypeConfig() };
            Assert.False(popup.HasTypeSubtypeSelection);

            popup.SelectedSubtype = new ImplantSubtypeConfig();
            Assert.True(popup.HasTypeSubtypeSelection);
        }
    }
}
