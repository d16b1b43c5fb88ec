using DentalConfig;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Articulator;
using DentalProcessors.Models.Interface.Services;

namespace DentalProcessors.Models.Tests;

public class ProcessorAndExportTests
{
    [Fact]
    public void MvvmProcessorRotatesTheScanDataOfItsTeeth()
    {
        var scan = new ToothPart(ToothPartType.ScanData);
        var tooth = new Tooth(36);
        tooth.AddPart(scan);
        tooth.AddPart(new ToothPart(ToothPartType.Waxup));
        var processor = Host.Get<IDentalProcessorFactoryService>().CreateProcessor<IMVVMProcessor>();
        processor.Teeth = new List<Tooth> { tooth };

        // A quarter turn that maps X onto Y; only the ScanData part turns, and the waxup stays at
        // identity.
        processor.RotateScandata(Math.PI / 2);

        Assert.True(scan.MatrixToWorld.MultDirMatrix(Vec3.AxisX).isEqual(Vec3.AxisY, 1e-9));
        Assert.True(tooth.Parts[1].MatrixToWorld.isIdentity);
    }

    [Fact]
    public void SavingModifiedPartsExportsTheEligiblePartsAndTheConstructionInfo()
    {
        var project = Host.TempDir();
        var jaw = new Jaw { ProjectDir = project };
        var tooth = new Tooth(11) { Jaw = jaw };
        jaw.Teeth.Add(tooth);
        var crown = new ToothPart(ToothPartType.Waxup) { VertexCount = 3, SaveFileName = Path.Combine(project, "crown.stl") };
        // A part still carrying this placeholder name is not exported.
        var unnamed = new ToothPart(ToothPartType.Waxup) { VertexCount = 3, SaveFileName = "uninitialized_string" };
        tooth.AddPart(crown);
        tooth.AddPart(unnamed);
        var service = Host.Get<ISaveModifiedPartsForConstructionService>();

        // Only crown is listed in the construction info, so the unnamed part was left out.
        Assert.True(service.SaveModifiedParts("Test", ToothPartTypeCollection.Reconstructions, new[] { crown, unnamed }, new AsyncOperationWatchDog()));
        Assert.Equal(new[] { crown.SaveFileName }, File.ReadAllLines(Path.Combine(project, "ConstructionInfo.txt")));
        // A pending cancellation throws UserBreakException instead of returning false.
        Assert.Throws<UserBreakException>(() => service.SaveModifiedParts("Test", ToothPartTypeCollection.Reconstructions, new[] { crown }, new AsyncOperationWatchDog { CancellationPending = true }));
        // With nothing eligible to save, the result is false.
        Assert.False(service.SaveModifiedParts("Test", ToothPartTypeCollection.Reconstructions, new[] { unnamed }, new AsyncOperationWatchDog()));
    }

    // A part saved earlier whose file has gone is saved again with the modified parts and listed in the construction info.
    [Fact]
    public void SavingModifiedPartsResavesAPartWhoseSavedFileIsMissing()
    {
        var project = Host.TempDir();
        var jaw = new Jaw { ProjectDir = project };
        var tooth = new Tooth(11) { Jaw = jaw };
        jaw.Teeth.Add(tooth);
        var crown = new ToothPart(ToothPartType.Waxup) { VertexCount = 3, SaveFileName = Path.Combine(project, "crown.stl") };
        // The support has a save name in the project but no file there.
        var support = new ToothPart(ToothPartType.Support) { VertexCount = 3, SaveFileName = Path.Combine(project, "support.stl") };
        tooth.AddPart(crown);
        tooth.AddPart(support);

        Assert.True(Host.Get<ISaveModifiedPartsForConstructionService>().SaveModifiedParts("Test", ToothPartTypeCollection.Reconstructions, new[] { crown }, new AsyncOperationWatchDog()));
        // The resaved support is listed after the modified crown.
        Assert.Equal(new[] { crown.SaveFileName, support.SaveFileName }, File.ReadAllLines(Path.Combine(project, "ConstructionInfo.txt")));
    }

    // The auto articulator's imprint for a lower tooth comes from the upper jaw's movements, all paths in one result.
    [Fact]
    public void TheCombinedImprintJoinsTheJawsMovementPathsForTheWantedSideAndKeepsItOnTheJaw()
    {
        var jaw = new Jaw();
        jaw.SetArticulatorResult(ArticulatorMovementType.Protrusion, new ArticulatorResult { MovementTransformations = [Matrix4.Identity] });
        // One protrusion and two retrusion steps make 3 movements in the combined result.
        jaw.SetArticulatorResult(ArticulatorMovementType.Retrusion, new ArticulatorResult { MovementTransformations = [Matrix4.Identity, Matrix4.Identity] });
        var imprints = Host.Get<IArticulatorImprintGenerationService>();

        var combined = imprints.GenerateArticulatorCombinedResultsFromExistingArticulatorPathes(jaw, true, true, true, false, null, false);

        Assert.Equal(3, combined.MovementTransformations.Count);
        Assert.True(combined.IsDynamicImprintRangeImageOfUpperJaw);
        // The result is stored on the jaw under AllChewingMovements.
        Assert.Same(combined, jaw.ArticulatorResults[ArticulatorMovementType.AllChewingMovements]);
        // The same arguments return the stored result instead of combining again.
        Assert.Same(combined, imprints.GenerateArticulatorCombinedResultsFromExistingArticulatorPathes(jaw, true, true, true, false, null, false));
        // Other flags produce a new combination.
        Assert.NotSame(combined, imprints.GenerateArticulatorCombinedResultsFromExistingArticulatorPathes(jaw, false, false, true, false, null, false));
    }
}
