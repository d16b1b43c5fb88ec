/*
 * Estimates a transformation that places a jaw's single-tooth parts into an articulator coordinate
 * system. It matches each tooth's measured center and mesial and occlusal axes against the same
 * tooth in a reference tooth bow. EstimateTransformationToArticulatorCoordinateSystem can first
 * fit a plane between the upper and lower scan data. It then gathers per-tooth pairs through
 * FindCorrespondingVectorsAndPoints and SelectCorrespondingVectorsAndPoints and hands direction
 * pairs and point pairs to the point registration service. It can finally shift the result
 * vertically toward the incisal guide pin. The two reference tooth bows are loaded on first use
 * and kept in fields for the life of the instance.
 */
namespace DentalProcessors.Models.Articulator;

using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.MathUtils;
using DentalProcessors.Models.Articulator;
using DentalProcessors.Models.Interface.Articulator;
using DentalProcessors.Models.Interface.ToothPlacement;
using global::DentalData;

internal class ArticulatorAutoRegistrationService : IArticulatorAutoRegistrationService
{
    private readonly IPointRegistrationService pointRegistrationService;
    private readonly IArticulatorAutoRegistrationConfigService configService;
    private readonly IToothBowVisualizationService toothBowVisualizationService;
    private readonly ILoadToothModelService loadToothModelService;
    private readonly IModelBuilderNativeService modelBuilderNativeService;

    /// <summary>
    /// Filled by LoadBows through ??=, so a load that returns null is tried again on the next call
    /// instead of being cached.
    /// </summary>
    private ToothBow? _lowerToothBowCached;
    private ToothBow? _upperToothBowCached;
    public ArticulatorAutoRegistrationService(IPointRegistrationService _pointRegistrationService, IArticulatorAutoRegistrationConfigService _configService, IToothBowVisualizationService _toothBowVisualizationService, ILoadToothModelService _loadToothModelService, IModelBuilderNativeService _modelBuilderNativeService)
    {
        pointRegistrationService = _pointRegistrationService;
        configService = _configService;
        toothBowVisualizationService = _toothBowVisualizationService;
        loadToothModelService = _loadToothModelService;
        modelBuilderNativeService = _modelBuilderNativeService;
    }

    /// <summary>
    /// True when at least one part of the configured types holds exactly one tooth and knows its
    /// jaw side. SelectCorrespondingVectorsAndPoints also rejects parts without triangles or with
    /// invalid geometry, so true does not guarantee a registration result.
    /// </summary>
    public bool AutoRegistrationPossible(IJaw jaw)
        => jaw.AllPartsOfType(configService.PartTypesToConsiderForAlignment).Any(tp => tp.Teeth.Count == 1 && tp.IsUpper.HasValue);

    public RegistrationResult? EstimateTransformationToArticulatorCoordinateSystem(IJaw jaw, Matrix4 transformationToArticulatorPlane, bool useMetaDataMatrixInsteadOfMatrixToWorld)
    {
        // Null when the plane is disabled or one jaw has no scan data; every later plane-dependent
        // step is then skipped.
        CPlane? regressionPlane = this.EstimatePlaneBetweenJaws(jaw);

        var correspondingVectors = this.FindCorrespondingVectorsAndPoints(jaw, transformationToArticulatorPlane, useMetaDataMatrixInsteadOfMatrixToWorld, regressionPlane);
        // Only the point list is checked for emptiness; whenever it has entries the direction list
        // holds at least one mesial pair per tooth.
        if (correspondingVectors == null || correspondingVectors.Value.sourcePoints == null || correspondingVectors.Value.targetPoints == null || correspondingVectors.Value.targetPoints.Count == 0)
            return null;

        // The first list carries direction pairs (mesial, optionally occlusal, optionally the
        // plane normal) and the second carries the center-point pairs.
        RegistrationResult registrationResult = this.pointRegistrationService.RegisterVectorsAndPoints(correspondingVectors.Value.sourcePoints, correspondingVectors.Value.targetPoints);

        if (configService.AdjustAnteriorPositionCloselyToIncisalGuidePin)
            registrationResult.Matrix = this.TransformationTowardsIncisalNeedle(jaw, correspondingVectors.Value.targetPoints, registrationResult.Matrix);

        return registrationResult;
    }

    /// <summary>
    /// All upper scan parts are merged into one viewer object and all lower parts into another,
    /// inside a temporary scene that is disposed when the method returns. GetValueOrDefault drops
    /// parts whose side is unknown. Returns null unless the config enables the plane and both sides
    /// have at least one part.
    /// </summary>
    private CPlane? EstimatePlaneBetweenJaws(IJaw jaw)
    {
        if (configService.UseRegressionPlane)
        {
            var scanParts = jaw.AllPartsOfType(ToothPartTypeCollection.ScanDataOfJaw);
            if (scanParts != null)
            {
                var upperParts = scanParts.Where(p => p.IsUpper.GetValueOrDefault());
                if (upperParts != null && upperParts.Any())
                {
                    var lowerParts = scanParts.Where(p => p.IsLower.GetValueOrDefault());
                    if (lowerParts != null && lowerParts.Any())
                    {
                        using Scene scene = new Scene();
                        var lowerModel = new ViewerObject(scene);
                        var upperModel = new ViewerObject(scene);

                        foreach (var upperPart in upperParts)
                            upperModel.CopyIntoMesh(upperPart, true, FeatureLabel.None, FeatureLabel.None);
                        foreach (var lowerPart in lowerParts)
                            lowerModel.CopyIntoMesh(lowerPart, true, FeatureLabel.None, FeatureLabel.None);

                        return this.modelBuilderNativeService.FindLogisticRegressionPlane(lowerModel, upperModel, 1d);
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Builds one correspondence for a single tooth part. The "from" values are measured on the
    /// part and the "to" values come from the reference bow tooth with the same number, moved into
    /// articulator space. Any missing bow tooth, zero axis, NaN or infinite value makes the part
    /// contribute nothing.
    /// </summary>
    private ArticulatorRegistrationAlignmentDataModel? SelectCorrespondingVectorsAndPoints(ToothPart tp, Matrix4 transformationToArticulatorPlane, ToothBow lowerTb, ToothBow upperTb, bool useMetaDataMatrixInsteadOfMatrixToWorld, CPlane? jawRegressionPlane = null, bool debugAllowed = true)
    {
        // sanity check
        if (tp.TriangleCount == 0 || tp.Teeth.Count != 1 || !tp.IsUpper.HasValue)
            return null;

        var currentToothBow = tp.IsUpper.Value ? upperTb : lowerTb;
        if (currentToothBow == null)
            return null;

        var currentToothModel = currentToothBow[tp.Tooth.ToothNumber];
        if (currentToothModel == null)
            return null;

        var partLocationP = tp.Location;
        if (partLocationP.isNaN_Or_Infinity)
            return null;
        var partAxisMesialP = tp.AxisMesial;
        if (partAxisMesialP.isNaN_Or_Infinity || partAxisMesialP.isZeroVector)
            return null;
        var partAxisOcclusalP = tp.AxisOcclusal;
        if (partAxisOcclusalP.isZeroVector || partAxisOcclusalP.isNaN_Or_Infinity)
            return null;

        if (currentToothModel.Position.isNaN_Or_Infinity ||
            currentToothModel.AxisMesial.isNaN_Or_Infinity ||
            currentToothModel.AxisMesial.isZeroVector ||
            currentToothModel.AxisOcclusal.isNaN_Or_Infinity ||
            currentToothModel.AxisOcclusal.isZeroVector)
            return null;

        // The stored metadata matrix is used only when requested and present; otherwise
        // MatrixToWorld is used.
        var thisMatrix = useMetaDataMatrixInsteadOfMatrixToWorld
            ? tp.GetMeshData_Matrix4("LoadSingleTooth_MatrixUsedForArticulator") ?? tp.MatrixToWorld
            : tp.MatrixToWorld;

        // Prefers the center of the stored initial oriented box and falls back to the triangle
        // center of gravity, then moves it by the chosen matrix.
        var fluentCenterOfGravityP = (tp.GetMeshData_OBox3("ToothModelInitialOBox3")?.Center ?? tp.GetCenterOfTriangleGravity(findDeep: false));
        fluentCenterOfGravityP = thisMatrix * fluentCenterOfGravityP;

        // Stored mesial and occlusal directions take precedence over the part's axes. Both are
        // transformed as directions and renormalized.
        var tmpAxisMesial = tp.GetMeshData_Direction("MesialDirection", false) ?? tp.AxisMesial;
        var fluentAxisMesialP = (thisMatrix.MultDirMatrix(tmpAxisMesial)).GetNormalized();

        if (jawRegressionPlane.HasValue)
        {
            // The plane normal is negated for upper teeth, so each tooth is projected along its
            // own side's direction.
            var projectionDirectionGlobal = tp.IsUpper.Value ? -jawRegressionPlane.Value.Normal : jawRegressionPlane.Value.Normal;
            var toothBoundingBoxInFluentSpace = tp.GetBoundingBoxO_XY(projectionDirectionGlobal).GetTransformed(tp.MatrixFromWorld * thisMatrix);
            fluentCenterOfGravityP = toothBoundingBoxInFluentSpace.GetPlane(projectionDirectionGlobal).projectPoint(fluentCenterOfGravityP);

            // Removes the normal component so the mesial axis lies in the regression plane.
            if (configService.UseRegressionPlane_OrthogonalizeMesialAxes)
                fluentAxisMesialP = (fluentAxisMesialP.GetOrthogonalized(projectionDirectionGlobal)).GetNormalized();
        }

        var tmpAxisOcclusal = tp.GetMeshData_Direction("OcclusalDirection", false) ?? tp.AxisOcclusal;
        var fluentAxisOcclusalP = (thisMatrix.MultDirMatrix(tmpAxisOcclusal)).GetNormalized();

        var FlatToSimfullTran = this.GetToothBowToArticulatorTransformation(tp.IsUpper.Value, transformationToArticulatorPlane);

        var toothPositionToothBow = FlatToSimfullTran * (jawRegressionPlane != null ? currentToothModel.PositionTop : currentToothModel.Position);
        var toothAxisMesialToothBow = FlatToSimfullTran.MultDirMatrix(currentToothModel.AxisMesial).GetNormalized();
        var toothAxisOcclusalToothBow = FlatToSimfullTran.MultDirMatrix(currentToothModel.AxisOcclusal).GetNormalized();

        var result = new ArticulatorRegistrationAlignmentDataModel(fluentAxisMesialP, toothAxisMesialToothBow, fluentAxisOcclusalP, toothAxisOcclusalToothBow, fluentCenterOfGravityP, toothPositionToothBow);

        if (this.configService.ShowRegistrationDataDebugVisualization && debugAllowed)
            this.DebugVisualizeCorrespondingVectors(tp.Scene, result);

        return result;
    }

    /// <summary>
    /// Returns null when the jaw has no scene, when either tooth bow fails to load, or when no part
    /// yields a correspondence.
    /// </summary>
    private (List<CorrespondingCoordinate> sourcePoints, List<CorrespondingCoordinate> targetPoints)? FindCorrespondingVectorsAndPoints(IJaw jaw, Matrix4 transformationToArticulatorPlane, bool useMetaDataMatrixInsteadOfMatrixToWorld, CPlane? regressionPlane = null, bool debugAllowed = true)
    {
        var thisScene = jaw.SceneOfFirstPart;
        // The positional pattern requires both bows to be non-null and binds them.
        if (thisScene == null || this.LoadBows() is not ({ } lowerTb, { } upperTb))
            return null;

        var collectedPoints = jaw
            .AllPartsOfTypes(this.configService.PartTypesToConsiderForAlignment)
            .Select(tp => this.SelectCorrespondingVectorsAndPoints(tp, transformationToArticulatorPlane, lowerTb, upperTb, useMetaDataMatrixInsteadOfMatrixToWorld, regressionPlane, debugAllowed))
            .OfType<ArticulatorRegistrationAlignmentDataModel>()
            .ToList();

        if (!collectedPoints.Any())
            return null;

        // Draws the library bow models at the articulator plane transformation, once per call
        // rather than per tooth.
        if (this.configService.ShowToothBowDebugVisualization && debugAllowed)
            this.toothBowVisualizationService.VisualizeToothBowWithLibraryModels(thisScene, this.toothBowVisualizationService.DefaultParameters() with { Location = transformationToArticulatorPlane });

        var correspondingPositions = new List<CorrespondingCoordinate>();
        correspondingPositions.AddRange(collectedPoints.Select(a => new CorrespondingCoordinate { FromCoordinate = a.MesialAxisFrom, ToCoordinate = a.MesialAxisTo }));
        // Occlusal pairs are always used without a plane, but with a plane only above the
        // configured count. Example with threshold 3: three teeth give 3 mesial plus 1 normal = 4
        // directions; four teeth give 4 + 4 + 1 = 9.
        if (regressionPlane == null || collectedPoints.Count > this.configService.UseOcclusalAxesAdditionallyFromCount)
            correspondingPositions.AddRange(collectedPoints.Select(a => new CorrespondingCoordinate { FromCoordinate = a.OcclusalAxisFrom, ToCoordinate = a.OcclusalAxisTo }));

        if (regressionPlane != null)
        {
            // The plane normal is paired with the Z axis of the lower-jaw bow transformation.
            var regressionPlaneTransformation = this.GetToothBowToArticulatorTransformation(upperOrLowerJaw: false, transformationToArticulatorPlane);

            var regressionPlaneCorrespondingVector = new CorrespondingCoordinate()
            {
                FromCoordinate = regressionPlane.Value!.Normal,
                ToCoordinate = regressionPlaneTransformation.MultDirMatrix(Vec3.AxisZ),
            };
            correspondingPositions.Add(regressionPlaneCorrespondingVector);
        }

        var correspondingPoints = new List<CorrespondingCoordinate>();
        correspondingPoints.AddRange(collectedPoints.Select(a => new CorrespondingCoordinate { FromCoordinate = a.CenterFrom, ToCoordinate = a.CenterTo }));

        return (sourcePoints: correspondingPositions, targetPoints: correspondingPoints);
    }

    /// <summary>
    /// Starts from the configured per-jaw bow-to-articulator matrix. When the given plane
    /// transformation is not almost equal to the Artex one, it appends the Artex inverse times the
    /// given matrix. When they are equal, the configured matrix is returned unchanged.
    /// </summary>
    private Matrix4 GetToothBowToArticulatorTransformation(bool upperOrLowerJaw, Matrix4 transformationToArticulatorPlane)
    {
        // Artex Articulator has different coordinate system than the articulator plane
        // the matrix should only include coordinate system changes from specific articulator to default/artex plane; this ensures that results from different articulators can be compared/validated
        var translationOfToothBowModelsToArticulatorIntoEstimationResult = upperOrLowerJaw ? configService.UpperToothBowToArticulator : configService.LowerToothBowToArticulator;

        if (configService.TransformationToArticulatorPlaneArtex.isAlmostEqual(transformationToArticulatorPlane) == false)
            translationOfToothBowModelsToArticulatorIntoEstimationResult = translationOfToothBowModelsToArticulatorIntoEstimationResult * (configService.TransformationToArticulatorPlaneArtex.Inverse() * transformationToArticulatorPlane);

        return translationOfToothBowModelsToArticulatorIntoEstimationResult;
    }

    /// <summary>
    /// Maps the needle location into pre-registration space and casts rays along the articulator's
    /// negative and positive Y axes, both limited to the configured maximum distance. If only the
    /// downward ray hits, the lift is the needle's y minus the registered y of the hit nearest the
    /// needle. Otherwise the point pair with the highest target y gives target y minus registered
    /// source y. The lift starts at 0 and is clamped to [0, max], so it never lowers the jaw.
    /// Example: needle y 10, hit at 7, max 2 gives a lift of 2.
    /// </summary>
    private Matrix4 TransformationTowardsIncisalNeedle(IJaw jaw, List<CorrespondingCoordinate> correspondingPoints, Matrix4 matrix)
    {
        var jawScanParts = jaw.AllPartsOfType(ToothPartTypeCollection.ScanDataOfJaw);

        var inverseMatrix = matrix.Inverse();
        var incisalNeedle = inverseMatrix * this.configService.IncisalNeedleLocation;

        var rayIntersection1 = jawScanParts.Select(part => part.findRayIntersection(new Ray(incisalNeedle, inverseMatrix.GetDirMatrix() * -Vec3.AxisY), 0, configService.AdjustAnteriorPositionCloselyToIncisalGuidePin_MaxRayDistance)?.LocationGlobal).OfType<Vec3>();
        var rayIntersection2 = jawScanParts.Select(part => part.findRayIntersection(new Ray(incisalNeedle, inverseMatrix.GetDirMatrix() * Vec3.AxisY), 0, configService.AdjustAnteriorPositionCloselyToIncisalGuidePin_MaxRayDistance)?.LocationGlobal).OfType<Vec3>();

        double maximumTranslation = 0;
        if (rayIntersection1.Any() && rayIntersection2.Any() == false) // only directed down was hit
        {
            // Picks the nearest hit across all scan parts, measured in pre-registration space.
            var nearestPartTopmostVertex = rayIntersection1.MinBy(v => v.distanceTo(incisalNeedle));
            maximumTranslation = Math.Max(maximumTranslation, this.configService.IncisalNeedleLocation.y - (matrix * nearestPartTopmostVertex).y);
        }
        else // fallback on corresponding coordinates
        {
            var targetMaximumVectorY = correspondingPoints.MaxBy(cp => cp.ToCoordinate.y);
            // The null check covers an empty point list.
            if (targetMaximumVectorY != null)
            {
                var fromMaximumVector = matrix * targetMaximumVectorY.FromCoordinate;
                maximumTranslation = Math.Max(maximumTranslation, targetMaximumVectorY.ToCoordinate.y - fromMaximumVector.y);
            }
        }

        return matrix * Matrix4.Translation(new Vec3(0, maximumTranslation.Clamp(0, this.configService.AdjustAnteriorPositionCloselyToIncisalGuidePin_MaxDistance), 0));
    }

    /// <summary>
    /// Draws temporary arrows that are removed after 7000 ms. Green runs from the measured center
    /// to the reference center, red shows the mesial axis and blue the occlusal axis, each twice
    /// its unit length, for both sides. The scene must actually be a Viewer for the casts to
    /// succeed.
    /// </summary>
    private void DebugVisualizeCorrespondingVectors(Scene scene, ArticulatorRegistrationAlignmentDataModel dataToDebug)
    {
        ((Viewer)scene).AddArrowMarker(dataToDebug.CenterFrom, dataToDebug.CenterTo, System.Drawing.Color.Green).NumberOfMillisecondsUntilObjectIsRemovedFromViewer = 7000;
        ((Viewer)scene).AddArrowMarker(dataToDebug.CenterFrom, dataToDebug.CenterFrom + dataToDebug.MesialAxisFrom * 2, System.Drawing.Color.Red).NumberOfMillisecondsUntilObjectIsRemovedFromViewer = 7000;
        ((Viewer)scene).AddArrowMarker(dataToDebug.CenterFrom, dataToDebug.CenterFrom + dataToDebug.OcclusalAxisFrom * 2, System.Drawing.Color.Blue).NumberOfMillisecondsUntilObjectIsRemovedFromViewer = 7000;
        ((Viewer)scene).AddArrowMarker(dataToDebug.CenterTo, dataToDebug.CenterTo + dataToDebug.MesialAxisTo * 2, System.Drawing.Color.Red).NumberOfMillisecondsUntilObjectIsRemovedFromViewer = 7000;
        ((Viewer)scene).AddArrowMarker(dataToDebug.CenterTo, dataToDebug.CenterTo + dataToDebug.OcclusalAxisTo * 2, System.Drawing.Color.Blue).NumberOfMillisecondsUntilObjectIsRemovedFromViewer = 7000;
    }

    private (ToothBow? lowerTb, ToothBow? upperTb) LoadBows()
    {
        return (
             _lowerToothBowCached ??= this.loadToothModelService.LoadToothBow(this.configService.LowerToothBowFilePath),
             _upperToothBowCached ??= this.loadToothModelService.LoadToothBow(this.configService.UpperToothBowFilePath)
            );
    }

    /// <summary>
    /// Holds one tooth's matched pairs: measured ("From") and reference-in-articulator ("To")
    /// mesial axis, occlusal axis and center.
    /// </summary>
    private record ArticulatorRegistrationAlignmentDataModel(Vec3 MesialAxisFrom, Vec3 MesialAxisTo, Vec3 OcclusalAxisFrom, Vec3 OcclusalAxisTo, Vec3 CenterFrom, Vec3 CenterTo);
}
