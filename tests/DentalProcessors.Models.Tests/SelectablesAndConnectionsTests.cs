using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models.ProstheticSelection;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services.Factories;
using DentalProcessors.Models.Interface.Services.Favorites;
using DentalProcessors.Models.Services.Favorites;
using AppSettings = DentalData.Config.ApplicationSettings;

namespace DentalProcessors.Models.Tests;

public class SelectablesAndConnectionsTests
{
    /// <summary>
    /// Connection IDs are optional; type and subtype default to null.
    /// </summary>
    private static ImplantConfig Config(ImplantLibraryEntry entry, ImplantTypeConfig type = null, ImplantSubtypeConfig subtype = null, params string[] ids)
        => new() { SelectedLibraryEntry = entry, SelectedType = type, SelectedSubtype = subtype, SelectedImplantConnectionIDs = ids.ToList() };

    [Fact]
    public void SuppliersGroupIgnoringCaseAndSystemsSortByKeywordOrDisplayInformation()
    {
        var zeta = new ImplantLibraryEntry { Supplier = "Zeta", Keyword = "b-sys", DisplayInformation = "A system" };
        // " acme" with a leading space and "ACME" group together, so this supplier has 3 configs.
        var acme = new ImplantLibraryEntry { Supplier = " acme", Keyword = "C-sys", DisplayInformation = "C system" };
        var acme2 = new ImplantLibraryEntry { Supplier = "ACME", Keyword = "a-sys", DisplayInformation = "Z system" };
        var type = new ImplantTypeConfig();
        var configs = new[]
        {
            Config(zeta), Config(acme, type, new ImplantSubtypeConfig(), "A_1"), Config(acme, type, null, "A_2"), Config(acme2),
        };
        // AppSettings.Provider is static; this setting sorts systems by keyword, ignoring case:
        // a-sys, b-sys, C-sys.
        AppSettings.Provider = new ApplicationSettingsProviderCAD { ImplantLibrarySortEntriesBasedOnDirectoryNameForCADProsthetic = true };

        var result = Host.Get<IProstheticSelectablesFactoryService>().CreateSuppliersAndComponentSystems(configs);

        // Acme's group of 3 configs comes before Zeta's 1.
        Assert.Equal(new[] { 3, 1 }, result.AllSuppliers.Select(s => s.ChildConfigs.Count));
        // acme2 is a system of its own although it shares the acme supplier.
        Assert.Equal(new[] { acme2, zeta, acme }, result.AllComponentSystems.Select(c => c.ChildConfigs.First().SelectedLibraryEntry));
        var acmeSystem = result.AllComponentSystems.Single(c => c.ChildConfigs.First().SelectedLibraryEntry == acme);
        // Both acme configs share one type object, so they form one prosthetic type with 2
        // configs.
        Assert.Equal(2, acmeSystem.ProstheticTypes.Single().ChildConfigs.Count);
        // Only A_1 is listed; the A_2 config has no subtype.
        Assert.Equal(new[] { "A_1" }, acmeSystem.ConnectionIDs);

        // The default sorts by display information: A system, C system, Z system.
        AppSettings.Provider = new ApplicationSettingsProviderCAD();
        var byDisplay = Host.Get<IProstheticSelectablesFactoryService>().CreateSuppliersAndComponentSystems(configs);
        Assert.Equal(new[] { zeta, acme, acme2 }, byDisplay.AllComponentSystems.Select(c => c.ChildConfigs.First().SelectedLibraryEntry));
    }

    [Fact]
    public void ConnectionDisplayInfoBecomesSupplierModelsOfTheConfigsConnections()
    {
        var libDir = Host.TempDir();
        // The display info is read from _ConnectionDisplayInfo under the implant library
        // directory.
        Directory.CreateDirectory(Path.Combine(libDir, "_ConnectionDisplayInfo"));
        File.WriteAllText(Path.Combine(libDir, "_ConnectionDisplayInfo", "ImplantConnectionDisplayInfo.xml"), """
            <ImplantConnectionDisplayInfo><ImplantConnectionSuppliers>
              <ImplantConnectionSupplier><SupplierName>Acme</SupplierName><Keyword>AC</Keyword><SupplierIconFilename>acme.png</SupplierIconFilename>
                <ImplantConnections>
                  <ImplantConnection><Keyword>CON</Keyword><ConnectionName>Conical</ConnectionName><ImplantConnectionPlatforms>
                    <ImplantConnectionPlatform><Keyword>NP</Keyword><PlatformName>3.5</PlatformName><PlatformIconFilename>np.png</PlatformIconFilename></ImplantConnectionPlatform>
                    <ImplantConnectionPlatform><Keyword>RP</Keyword><PlatformName>4.1</PlatformName></ImplantConnectionPlatform>
                  </ImplantConnectionPlatforms></ImplantConnection>
                  <ImplantConnection><Keyword>HEX</Keyword><ConnectionName>Hex</ConnectionName><ImplantConnectionPlatforms>
                    <ImplantConnectionPlatform><Keyword>RP</Keyword><PlatformName>4.1</PlatformName></ImplantConnectionPlatform>
                  </ImplantConnectionPlatforms></ImplantConnection>
                </ImplantConnections></ImplantConnectionSupplier>
              <ImplantConnectionSupplier><SupplierName>Other</SupplierName><Keyword>OT</Keyword><ImplantConnections>
                <ImplantConnection><Keyword>X</Keyword><ConnectionName>X</ConnectionName><ImplantConnectionPlatforms>
                  <ImplantConnectionPlatform><Keyword>P</Keyword><PlatformName>P</PlatformName></ImplantConnectionPlatform>
                </ImplantConnectionPlatforms></ImplantConnection></ImplantConnections></ImplantConnectionSupplier>
            </ImplantConnectionSuppliers></ImplantConnectionDisplayInfo>
            """);
        AppSettings.Provider = new ApplicationSettingsProviderCAD { ImplantLibDir = libDir };
        // IDs join the supplier, connection and platform keywords. The configs use only AC_CON, so
        // Hex and the Other supplier are dropped.
        var configs = new[] { Config(new ImplantLibraryEntry(), null, null, "AC_CON_NP", "AC_CON_RP"), Config(new ImplantLibraryEntry(), null, null, "AC_CON_NP") };

        var supplier = Host.Get<IImplantConnectionSelectionModelFactoryService>().CreateSuppliersModel(configs).Single();

        // Icon file names are resolved inside the display info folder.
        Assert.Equal(Path.Combine(libDir, "_ConnectionDisplayInfo", "acme.png"), supplier.LogoFileName);
        var connection = supplier.Connections.Single();
        // The connection ID is the supplier plus the connection keyword; the preview is the NP
        // platform's icon, since RP has none.
        Assert.Equal(("Conical", "AC_CON", "np.png"), (connection.ConnectionDisplayName, connection.ConnectionID, Path.GetFileName(connection.ConnectionPreviewFileName)));
        Assert.Equal(new[] { "AC_CON_NP", "AC_CON_RP" }, connection.PlatformSizes.Select(p => p.ConnectionID));

        // A display info without suppliers throws instead of giving an empty model.
        File.WriteAllText(Path.Combine(libDir, "_ConnectionDisplayInfo", "ImplantConnectionDisplayInfo.xml"), "<ImplantConnectionDisplayInfo />");
        Assert.Throws<ImplantConnectionSelectionModelFactoryServiceException>(() => Host.Get<IImplantConnectionSelectionModelFactoryService>().CreateSuppliersModel(configs));
    }

    [Fact]
    public void FavouritesAreSavedAndLoadedPerLibraryKey()
    {
        // The favorites directory is static; a fresh temp directory keeps earlier files out.
        StringHashSetLibraryFavorites.Directory = Host.TempDir();
        ImplantConnectionModel Connection(string id) => new("S", null, id, null, id, Array.Empty<ImplantConnectionPlatformSizeModel>());
        ImplantConnectionSelectionModel Model() => new(new[] { new ImplantSupplierModel("S", null, new[] { Connection("A"), Connection("B") }) }, null);
        var service = Host.Get<ILibraryFavoritesService<ImplantConnectionModel>>();
        var saved = Model();
        // Only connection A is marked as a favorite.
        saved.FavoritableItems.First().IsFavorite = true;
        saved.ShowOnlyFavorites = true;
        service.SaveFavorites(saved);

        var loaded = Model();
        // Only the items passed here are required; A is a favorite, so show-only-favorites is
        // kept.
        Host.Get<ILibraryFavoritesService<ImplantConnectionModel>>().LoadAndApplyFavorites(loaded, loaded.FavoritableItems.Take(1));

        Assert.Equal(new[] { true, false }, loaded.FavoritableItems.Select(c => c.IsFavorite));
        Assert.True(loaded.ShowOnlyFavorites);
        // The file is named after the library key, so each library keeps its own favorites.
        Assert.True(File.Exists(Path.Combine(StringHashSetLibraryFavorites.Directory, ImplantConnectionModel.LibraryKey + ".xml")));
        var otherRequired = Model();
        // Required item B is no favorite, so show-only-favorites is not applied.
        service.LoadAndApplyFavorites(otherRequired, otherRequired.FavoritableItems.Skip(1));
        Assert.False(otherRequired.ShowOnlyFavorites);
    }
}
