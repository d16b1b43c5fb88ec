using SylaNex.DSCore.FormatConversion;
using SylaNex.Import.Common;

namespace SylaNex.DSCore.Tests;

public class MappingAndCleanUpTests
{
    [Fact]
    public void GetMapping_LoadsTheShippedScanImport06Config()
    {
        // Constructing a Lab installs default settings with the config folder, which the mapping
        // provider reads.
        _ = new Lab();

        var result = new ConfigFileMappingProvider().GetMapping();

        Assert.True(result.Success);
        Assert.Equal("AnatomicCrown", result.Result.GetReconstructionType("crown"));
        // Keys are matched regardless of case: "a3.5" gives "A3.5".
        Assert.Equal("A3.5", result.Result.GetToothShade("a3.5"));
        Assert.Equal(["Glass ceramic"], result.Result.GetMaterialMapping("emax").MaterialClass);
        Assert.True(result.Result.GetReconstructionMappingForService("night_guard").ExcludeThirdMolars);
    }

    [Fact]
    public void CleanUpCaseData_DeletesTriggerFileAndDownloadFolderOnlyWhenSettingsAllow()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        string download = Directory.CreateDirectory(Path.Combine(root, "download")).FullName;
        string trigger = Path.Combine(root, "A17.dscoreCaseMessageInfo");
        File.WriteAllText(trigger, "");
        File.WriteAllText(Path.Combine(download, "A17.zip"), "");
        var info = new ImportInfo { Id = "A17", OriginProjectPath = download, ImportProjectOriginalFullTriggerFileName = trigger };

        // With default settings, both the trigger file and the download folder are kept.
        Config.ApplicationSettings = new ApplicationSettingsProviderSylaNex();
        info.CleanUpCaseData();
        Assert.True(File.Exists(trigger) && Directory.Exists(download));

        Config.ApplicationSettings = new ApplicationSettingsProviderSylaNex
        {
            ScanImport06DeleteProjectInfoFileOnSuccessfulImport = true,
            ScanImport06DeleteDownloadedCaseFilesOnSuccessfulImport = true
        };
        info.CleanUpCaseData();
        Assert.False(File.Exists(trigger) || Directory.Exists(download));
        // Reset so that later tests do not inherit the delete switches.
        Config.ApplicationSettings = null;
        Directory.Delete(root, true);
    }
}
