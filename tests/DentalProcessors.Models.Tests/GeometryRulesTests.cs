using DentalProcessors.Models.Interface.BridgeSplit.Models;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.Models.Interface.TiltProject.Services;

namespace DentalProcessors.Models.Tests;

public class GeometryRulesTests
{
    /// <summary>
    /// A given prepAxis becomes the occlusal axis of a Support part; without it the tooth has no
    /// preparation.
    /// </summary>
    private static Tooth Tooth(int number, Vec3 center, Vec3 mesial, Vec3? prepAxis = null)
    {
        var tooth = new Tooth(number) { Center = center, AxisMesial = mesial };
        if (prepAxis is Vec3 axis) tooth.AddPart(new ToothPart(ToothPartType.Support) { AxisOcclusal = axis });
        return tooth;
    }

    [Fact]
    public void BridgeAxisComesFromStoredMetaDataOrTeethAndCentersFlipInQuadrants1And4()
    {
        var axes = Host.Get<IBridgeSplitAxisService>();
        var t14 = Tooth(14, new Vec3(0, 0, 0), Vec3.AxisX, Vec3.AxisZ);
        var t24 = Tooth(24, new Vec3(2, 0, 0), Vec3.AxisY, Vec3.AxisZ);
        // Adding the one part to both teeth makes it a bridge over 14 and 24.
        var bridge = new ToothPart(ToothPartType.Waxup);
        t14.AddPart(bridge);
        t24.AddPart(bridge);

        // With nothing stored, the axis comes from the teeth's preparations, both along Z.
        Assert.Equal(Vec3.AxisZ, axes.GetCurrentBridgeAxis(bridge));
        // A stored BridgeSplitterLastAxis direction then takes precedence over the teeth.
        bridge.SetMeshData_Direction("BridgeSplitterLastAxis", Vec3.AxisY, true);
        Assert.Equal(Vec3.AxisY, axes.GetCurrentBridgeAxis(bridge));

        var (center, axis) = axes.CenterLocationAndAxisBetweenTeeth(t14, t24).Value;
        // The midpoint of the centers at 0 and 2.
        Assert.Equal(new Vec3(1, 0, 0), center);
        // Tooth 14 is in quadrant 1, so its mesial X enters negated; with Y from tooth 24 this
        // gives (-1, 1, 0)/√2.
        Assert.True(axis.Value.isEqual((Vec3.AxisY - Vec3.AxisX).GetNormalized(), 1e-9));
        // Tooth 24 is in quadrant 2, so its mesial axis is kept as is.
        Assert.Equal(Vec3.AxisY, axes.CenterLocationAndAxisAtTooth(t24).Value.axis);
        // A zero mesial axis gives a location but no axis.
        Assert.Null(axes.CenterLocationAndAxisAtTooth(Tooth(11, Vec3.Zero, Vec3.Zero)).Value.axis);
        // A tooth with nothing set gives no result at all.
        Assert.Null(axes.CenterLocationAndAxisAtAnyTooth(new[] { new Tooth(12) }));
    }

    // After a first split a bridge part carries tooth A only; the splitter on that tooth is found and cleared.
    [Fact]
    public void TheSplitterOnTheBridgesStoredToothAIsCleared()
    {
        var jaw = new Jaw();
        var t14 = new Tooth(14) { Jaw = jaw };
        var t15 = new Tooth(15) { Jaw = jaw };
        jaw.Teeth.AddRange(new[] { t14, t15 });
        var bridge = new ToothPart(ToothPartType.Waxup);
        t14.AddPart(bridge);
        t15.AddPart(bridge);
        bridge.SetMeshData_Int("BridgeSplitAppliedForToothA", 15);
        t15.AddPart(new ToothPart(ToothPartType.BridgeSplitter));

        Host.Get<IBridgeSplitterInBridgeService>().ClearExistingSplittersForBridge(bridge);

        Assert.Empty(jaw.AllPartsOfType(ToothPartType.BridgeSplitter));
    }

    [Fact]
    public void NearestStumpGivesTheAxisAndBridgeSharedPreparationsDoNotCount()
    {
        var axes = Host.Get<IBridgeSplitAxisService>();
        var near = Tooth(15, new Vec3(1, 0, 0), Vec3.AxisX, Vec3.AxisY);
        var far = Tooth(17, new Vec3(9, 0, 0), Vec3.AxisX, Vec3.AxisZ);
        var shared = Tooth(16, new Vec3(0, 0, 0), Vec3.AxisX);
        var sharedPrep = new ToothPart(ToothPartType.Support) { AxisOcclusal = Vec3.AxisX };
        shared.AddPart(sharedPrep);
        near.AddPart(sharedPrep);
        var splitter = new ToothPart(ToothPartType.BridgeSplitter) { BoundingBox = new OBox3(Vec3.Zero, Vec3.AxisX, Vec3.AxisY, Vec3.AxisZ) };
        var model = new BridgeSplitModel { BridgeSplitter = splitter, ApplicableTeeth = new[] { shared, near, far } };

        // Tooth 16 is nearest, but its only preparation is shared with tooth 15, so it is skipped
        // and tooth 15's own Y axis is used.
        Assert.Equal(Vec3.AxisY, axes.GetInsertionAxisOfNearestStumpToSplitter(model));
        // With no teeth the result is a NaN vector rather than an exception.
        Assert.True(axes.GetInsertionAxisOfNearestStumpToSplitter(new BridgeSplitModel { BridgeSplitter = splitter, ApplicableTeeth = new Tooth[0] }).isNaN);
    }

    [Fact]
    public void TiltProjectReorientsScansWhoseOcclusalAxisIsNotTowardsTheOtherJaw()
    {
        var checker = Host.Get<ITiltProjectOrientationCheckerService>();
        var lower = new List<ToothPart> { new(ToothPartType.JawScan) { IsUpper = false } };
        var upper = new List<ToothPart> { new(ToothPartType.JawScan) { IsUpper = true } };

        // A lower scan facing about +Z and an upper scan facing -Z already face the other jaw.
        Assert.False(checker.VerifyScanOrientation(lower, new Vec3(0.1, 0, 1)).Item1);
        Assert.False(checker.VerifyScanOrientation(upper, -Vec3.AxisZ).Item1);
        // Otherwise the matrix turns the occlusal axis onto +Z for a lower scan and onto -Z for an
        // upper one.
        var (reorient, matrix) = checker.VerifyScanOrientation(lower, Vec3.AxisX);
        Assert.True(reorient);
        Assert.True(matrix.MultDirMatrix(Vec3.AxisX).isEqual(Vec3.AxisZ, 1e-9));
        (reorient, matrix) = checker.VerifyScanOrientation(upper, Vec3.AxisZ);
        Assert.True(reorient);
        Assert.True(matrix.MultDirMatrix(Vec3.AxisZ).isEqual(-Vec3.AxisZ, 1e-9));

        var tooth = new Tooth(36) { AxisInsertionDefined = true, AxisInsertion = -Vec3.AxisY };
        // Given teeth, their insertion axis is checked instead; -Y on a lower jaw needs
        // reorienting.
        Assert.True(checker.VerifyScanOrientation(lower, new List<Tooth> { tooth }).Item1);
        // A tooth without a defined insertion axis gives no reorientation and a default matrix.
        Assert.Equal((false, default(Matrix4)), checker.VerifyScanOrientation(lower, new List<Tooth> { new Tooth(36) }).ToValueTuple());
    }

    [Fact]
    public void UndoingAPreviewTiltPutsThePartBackWhereItWas()
    {
        var tilt = Host.Get<ITiltProjectService>();
        var placement = Matrix4.Translation(new Vec3(1, 2, 3));
        var scan = new ToothPart(ToothPartType.JawScan) { Scene = new Scene(), MatrixToWorld = placement };
        var tooth = new Tooth(36);
        tooth.AddPart(scan);
        var jaw = new Jaw();
        jaw.AddTooth(tooth);

        // The undo must restore the placement the scan had before the preview.
        tilt.PreviewTiltProject(jaw, false, Matrix4.Rotation(Vec3.AxisX, 0.3), false);
        tilt.UndoPreviewTiltProject(jaw);

        Assert.True(scan.MatrixToWorld.isAlmostEqual(placement));
    }
}
