using DentalData;
using SolviZa;

namespace SolviZa.Tests
{
    public class ApplicationSettingsSolviZaTests
    {
        [Fact]
        public void AppDirOverridesPointTheLibrariesIntoTheAppDir()
        {
            var settings = new ApplicationSettingsSolviZa { UserSettingsStorageDir = "/user" };

            // The overrides are set after construction, and the derived library paths follow them.
            settings.AppDirStaticOverride = "/app";
            settings.AppDirStaticOverride2 = "/app2";

            Assert.Equal(Path.Combine("/app", "library", "implant"), settings.ImplantLibDir);
            // DentalData's shared config must report the same implant directory.
            Assert.Equal(settings.ImplantLibDir, DentalData.Config.ApplicationSettings.ImplantLibDir);
            Assert.False(settings.LibraryFolderThrowOnDirectoryError);
            Assert.Equal(Path.Combine("/app2", "library", "surgicalguide"), settings.SurgicalGuideLibDirStaticOverride);
            Assert.Equal(Path.Combine("/user", "ImplantConnectionIDs.xml"), settings.PathToImplantConnectionIDs);
            Assert.Equal(new[] { "SleeveGlueChannelOffset", "MinThicknessMeshFilename" }, settings.HiddenSleevePropertiesList);
        }

        [Fact]
        public void CompatibilityIsDisabledOnlyWithNoLibraryTypeButOther()
        {
            // Setting it to true is not enough; it reads true only once the enabled library types
            // are just "other".
            var settings = new ApplicationSettingsSolviZa { DisableCompatibilityInProsthetic = true };
            Assert.False(settings.DisableCompatibilityInProsthetic);

            settings.EnabledImplantLibraryTypes = new ImplantLibraryTypeList { ImplantLibraryType.other };
            Assert.True(settings.DisableCompatibilityInProsthetic);
        }

        [Fact]
        public void TheProductNameIsTheOneSetWhenNoneIsEnforced()
        {
            // With no product name enforced, the getter returns the name that was set.
            Assert.Equal("SolviZa Lab", new ApplicationSettingsSolviZa { VendorProductName = "SolviZa Lab" }.VendorProductName);
        }
    }
}
