using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;

namespace DentalProcessors.Models.Tests;

public class MarkerMatchingTests
{
    [Fact]
    public void MainModelOffersEachToothItsAllowedProstheticsAndStartsOnTheFirstToothWithoutSelection()
    {
        // Each tooth gets a scan part with a scene.
        Tooth Tooth(int number)
        {
            var tooth = new Tooth(number);
            tooth.AddPart(new ToothPart(ToothPartType.ScanData) { Scene = new Scene() });
            return tooth;
        }
        var config = new ImplantConfig
        {
            SelectedLibraryEntry = new ImplantLibraryEntry { Supplier = "Acme", Keyword = "acme", LibraryType = ImplantLibraryType.CADProsthetic },
            AllowedToothNumbers = { 46 },
        };
        config.MeshFileNames[ToothPartType.Fixture] = "fixture.stl";
        config.MeshFileNames[ToothPartType.AbutmentAnalogModel] = "analog.stl";
        // A bar library entry is no CAD prosthetic and is offered to no tooth.
        var notProsthetic = new ImplantConfig { SelectedLibraryEntry = new ImplantLibraryEntry { LibraryType = ImplantLibraryType.Bar } };
        var t36 = Tooth(36);
        var t46 = Tooth(46);

        var model = Host.Get<IMarkerMatchingMainModelService>().Create(new[] { t36, t46 }, false, new[] { config, notProsthetic });

        // Only tooth 46 is in AllowedToothNumbers, so tooth 36 gets 0 configs and tooth 46 gets 1.
        Assert.Equal(new[] { 0, 1 }, model.ImplantPartsSelectionForTeeth.Select(m => m.ProstheticSelectionModel.ChildConfigs.Count));
        // Tooth 36 comes first and has no selection yet, so it is current.
        Assert.Same(t36, model.ImplantPartsSelectionForCurrentTooth.Tooth);
        Assert.Same(t36, model.MarkerMatchingModelForCurrentTooth.Tooth);
        Assert.True(model.ImplantPartsSelectionForCurrentTooth.ProstheticSelectionModel.IsSelectionOngoing);
    }

    // The main model refreshes only the abutment and cylinder types; the library info still needs the screw and the others.
    [Fact]
    public void ARefreshOfSomePartTypesKeepsTheCachedInfosOfTheOthers()
    {
        var config = new ImplantConfig();
        config.PartInfos[ToothPartType.ImplantAbutment] = new() { PartNumber = "A-1" };
        config.PartInfos[ToothPartType.Screw] = new() { PartNumber = "S-1" };
        var partInfos = Host.Get<IPartInfoService>();
        // This first read caches A-1 and S-1.
        partInfos.GetPartInfos(config);
        config.PartInfos[ToothPartType.ImplantAbutment] = new() { PartNumber = "A-2" };

        // Only the abutment is read again, so A-2 replaces A-1 while S-1 stays.
        partInfos.RefreshCache(new[] { config }, new ToothPartTypeCollection(ToothPartType.ImplantAbutment));

        // Sorted so the check does not depend on the order of the returned numbers.
        Assert.Equal(new[] { "A-2", "S-1" }, partInfos.GetAllCachedPartNumbersFor(config,
            new ToothPartTypeCollection(ToothPartType.ImplantAbutment, ToothPartType.Screw)).Order());
    }
}
