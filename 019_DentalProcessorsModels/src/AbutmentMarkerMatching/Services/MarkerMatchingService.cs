/*
 * Computes transforms that place an abutment marker mesh onto a scan, using one of three routes.
 * Best-fit registration of the scan against a copy of the marker, optionally cut by height, is
 * one. An implant reference stored as mesh data on the tooth's implant matrix part is another, and
 * a user click given as location and normal is the third. Click models and implant-reference flags
 * are written into tooth part mesh data under keys suffixed with the tooth number, so later calls
 * can read back what earlier ones stored. Config flags decide whether an existing support
 * transformation is reused instead of rematching.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.LibraryServices;
using DentalHelperLib;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Registration3DSettings = DentalBaseDotNet.Registration3DSettings;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services;

public class MarkerMatchingService(IAbutmentMarkerMatchingConfigService ConfigService, ILibraryMeshService LibraryMeshService) : IMarkerMatchingService
{
    /// <summary>
    /// Used as key prefixes: the stored key is the prefix, an underscore and the tooth number, so
    /// each tooth keeps its own click.
    /// </summary>
    internal const string ClickLocationMeshDataKey = "MarkerMatchingClickLocation";
    internal const string ClickNormalMeshDataKey = "MarkerMatchingClickNormal";

    /// <summary>
    /// Order matters: RetrieveClickModelFrom checks these types in this order and returns the first
    /// part holding a complete click, so the marker scan is preferred over scan data.
    /// </summary>
    internal static readonly ToothPartTypeCollection ToothPartTypesStoringClickModel = [
        ToothPartType.AbutmentMarkerScan,
        .. ToothPartTypeCollection.ScanData
    ];

    private readonly IAbutmentMarkerMatchingConfigService configService = ConfigService;
    private readonly ILibraryMeshService libraryMeshService = LibraryMeshService;

    public Matrix4? PerformFullMatching(ToothPart markerPart, ToothPart scanPart, float cutRatio)
    {
        // An empty marker or scan gives nothing to register, so no matrix is returned.
        if (markerPart.VertexCount == 0 || scanPart.VertexCount == 0)
            return null;

        ViewerObject? mesh2Cut = null;
        try
        {
            // A ratio strictly between 0.01 and 1 cuts the marker by height; any other value,
            // including 0 or 1, registers a full copy instead.
            if (cutRatio > 0.01 && cutRatio < 1)
            {
                mesh2Cut = CutAlongHeight(markerPart, cutRatio, false);
            }
            else
            {
                // A copy is made in both branches so the finally block can dispose it without
                // touching the caller's marker part.
                mesh2Cut = new ViewerObject(markerPart.Viewer!);
                mesh2Cut.CopyMeshFrom(markerPart);
                mesh2Cut.MatrixFromWorld = markerPart.MatrixFromWorld;
            }

            var direction = Vec3.AxisZ;
            var bbox = new OBox3(new Vec3(0, 0, 0), new Vec3(0.1, 0, 0), new Vec3(0, 0.1, 0), new Vec3(0, 0, 0.1));
            var maximalSearchRange = Config.ApplicationSettings.AbutmentMatchingRegisterParameterMaxDistance;
            var maximalOverlap = Config.ApplicationSettings.AbutmentMatchingRegisterParameterOverlapFactor;
            var dummyWatchdog = new AsyncOperationWatchDog();

            var settings = new Registration3DSettings(
                null,
                400,
                0.00001,
                bbox, 0, direction, false,
                0, 0, 0,
                default,
                default,
                default,
                default,
                maximalSearchRange, maximalOverlap);

            // Registration starts from identity and refines this matrix in place through the ref
            // argument.
            var registerMatrix = Matrix4.Identity;
            double dist = Registration3D.BestFitRegistration(scanPart, mesh2Cut, ref registerMatrix, settings, dummyWatchdog);

            // A NaN distance or a distance of 10000 or more is treated as a failed fit and yields
            // null.
            return double.IsNaN(dist) || dist >= 10000 ? null : registerMatrix;
        }
        finally
        {
            mesh2Cut?.Dispose();
        }
    }

    public bool CanPerformImplantReferenceMatchingForTooth(Tooth tooth)
    {
        if (configService.SupportImplantReferenceFiles &&
            tooth[ToothPartType.ImplantMatrix] is ToothPart implantMatrixPart)
        {
            // A missing value reads as 0, so the tooth counts as unsupported unless the flag for
            // this tooth number is stored and nonzero.
            return implantMatrixPart.GetMeshData_Int($"ImplantReference_Available_{tooth.ToothNumber}").GetValueOrDefault() != 0;
        }
        return false;
    }

    public bool WasImplantReferenceMatchingDoneForTooth(Tooth tooth, ToothPart scanPart)
    {
        // The scan stores the tooth number it was last matched for, so a match done for another
        // tooth returns false.
        if (CanPerformImplantReferenceMatchingForTooth(tooth) &&
            scanPart.GetMeshData_Int("AbutmentMarker_ImplantReferenceWasImportedForTooth") is { } toothNumber)
            return toothNumber == tooth.ToothNumber;
        else
            return false;
    }

    public Matrix4? PerformImplantReferenceMatching(Tooth tooth, ToothPart markerPart, ToothPart scanPart)
    {
        if (!CanPerformImplantReferenceMatchingForTooth(tooth))
            return null;
        var implantMatrixPart = tooth[ToothPartType.ImplantMatrix]!;

        // A missing orientation becomes Matrix4.Zero, and the product is then zero too, which
        // sends control to the point-based path below.
        var implantOrientation = implantMatrixPart.MatrixToWorld * (implantMatrixPart.GetMeshData_Matrix4($"ImplantReference_OrientationMatrix_{tooth.ToothNumber}") ?? Matrix4.Zero);
        Trace.WriteLine($"matImplantRef={(implantOrientation * Vec3.Zero)}");

        if (!implantOrientation.isNaN_Or_Infinity && !implantOrientation.isZero)
        {
            // Flag value 1 marks a match from the stored orientation; the point path below writes
            // 2. Both are set before the library transformation is looked up.
            scanPart.SetMeshData_Int("AbutmentMarker_ImplantReferenceWasImported", 1);
            scanPart.SetMeshData_Int("AbutmentMarker_ImplantReferenceWasImportedForTooth", tooth.ToothNumber);

            // Without a recorded library-load transformation for the marker, the orientation
            // cannot be related to the loaded mesh and null is returned.
            return libraryMeshService.GetTransformationAppliedToLibraryPartSinceLoaded(markerPart) is { } markerPartTransformation
                ? markerPartTransformation.Inverse() * implantOrientation * implantMatrixPart.MatrixToWorld
                : null;
        }

        // Fallback chain for the reference point: single top-center point, then cylinder top
        // center, then the part's location when it serves exactly one tooth.
        var implantRefPoint = Vec3.NaN;
        if (implantRefPoint.isNaN_Or_Infinity)
        {
            implantRefPoint = implantMatrixPart.GetMeshData_Point($"ImplantReference_SinglePointTopCenter_{tooth.ToothNumber}", true) ?? Vec3.NaN;
        }

        if (implantRefPoint.isNaN_Or_Infinity)
        {
            implantRefPoint = implantMatrixPart.GetMeshData_Point($"ImplantReference_CylinderTopCenter_{tooth.ToothNumber}", true) ?? Vec3.NaN;
        }

        if (implantRefPoint.isNaN_Or_Infinity && implantMatrixPart.Teeth.Count == 1)
        {
            // the use of the location might be needed due to bad values in the old implant library
            implantRefPoint = implantMatrixPart.Location;
        }

        // No usable point from any source means no matching is possible.
        if (implantRefPoint.isNaN_Or_Infinity)
            return null;

        var info = implantMatrixPart.findNearestPoint(implantRefPoint);
        // Points along +Z or -Z, matching the sign of the tooth's occlusal axis z.
        var projectionDirection = new Vec3(0, 0, tooth.AxisOcclusal.z < 0 ? -1 : 1);
        var vtr = scanPart.GetVertexAt(info.VertexID);
        Vec3 normal = scanPart.CalculateSmoothedNormal(vtr);
        if (normal.isZeroVector)
        {
            // path should never be used
            normal = projectionDirection;
        }
        else
        {
            var upDot = projectionDirection.Dot(normal);
            if (upDot < 0)
            {
                normal = -normal;
            }
        }
        var plane = new CPlane(projectionDirection, 0);
        var bv0 = plane.BasisVector0;

        // Builds a frame whose third axis is the projection direction, using a basis vector of the
        // plane perpendicular to it.
        var matRotTest = Matrix4.TransformationToCoordinateSystem(bv0.Cross(projectionDirection), bv0, projectionDirection);
        var zeroPoint = Vec3.Zero;
        // With a non-empty marker, the zero point is its bounding box center projected onto the
        // box's Z plane; otherwise the origin is used.
        if (markerPart is not null && markerPart.VertexCount > 0)
        {
            plane = markerPart.BoundingBox.GetPlane(Vec3.AxisZ);
            zeroPoint = plane.projectPoint(markerPart.BoundingBox.Center);
        }

        scanPart.SetMeshData_Int("AbutmentMarker_ImplantReferenceWasImported", 2);
        scanPart.SetMeshData_Int("AbutmentMarker_ImplantReferenceWasImportedForTooth", tooth.ToothNumber);
        // The translation is the found location minus the rotated zero point, combined with the
        // rotation.
        return matRotTest * Matrix4.Translation(info.LocationGlobal - matRotTest * zeroPoint);
    }

    public Matrix4? PerformRoughMatching(MarkerClickModel clickModel, Vec3 axisOcclusal)
    {
        // Up is reduced to +Z or -Z from the sign of the occlusal axis z.
        var up = new Vec3(0, 0, axisOcclusal.z < 0 ? -1 : 1);

        //rough matching by click
        var zero = Vec3.Zero;

        var normal = clickModel.ClickNormal.GetNormalized();
        // Clamping z to [-0.5, 0.5] and renormalizing limits the tilt: a normal (0, 0.6, 0.8)
        // becomes (0, 0.6, 0.5) and then about (0, 0.768, 0.640).
        if (normal.z < -0.5) normal.z = -0.5;
        if (normal.z > 0.5) normal.z = 0.5;
        normal.Normalize();
        // Projecting up into the plane perpendicular to the normal makes the two axes orthogonal
        // before the frame is built.
        up = new CPlane(normal, 0).projectVector(up).GetNormalized();
        var matrix = Matrix4.TransformationToCoordinateSystem(normal.Cross(up), normal, up);
        // The rotation maps the origin to itself, so this translation is the click location and
        // moves the frame there.
        var firstTranslation = clickModel.ClickLocation - matrix * zero;
        matrix *= Matrix4.Translation(firstTranslation);

        return matrix;
    }

    public void PersistClickModelTo(Tooth tooth, MarkerClickModel clickModel)
    {
        // Without a part of one of the storing types, nothing is persisted.
        var toothPart = tooth.GetPartByType(ToothPartTypesStoringClickModel);
        if (toothPart is null)
            return;

        toothPart.SetMeshData_Point($"{ClickLocationMeshDataKey}_{tooth.ToothNumber}", clickModel.ClickLocation, true);
        toothPart.SetMeshData_Direction($"{ClickNormalMeshDataKey}_{tooth.ToothNumber}", clickModel.ClickNormal, true, true);
        // Refresh and the backup store follow the writes so the new mesh data is applied and kept
        // with the part.
        toothPart.Refresh(true, true, true, true);
        toothPart.Backup_StoreData(true);
    }

    public MarkerClickModel? RetrieveClickModelFrom(Tooth tooth)
    {
        // Parts missing from the tooth, or lacking either stored value, are skipped; null results
        // when no part holds a complete click.
        return ToothPartTypesStoringClickModel
            .Select(toothPartType => tooth[toothPartType])
            .OfType<ToothPart>()
            .Select(RetrieveClickModelFromToothPartFor(tooth))
            .OfType<MarkerClickModel>()
            .FirstOrDefault();
    }

    public Matrix4? GetSupportMeshFileToCurrentPositionTransformationIfAbutmentBottomExists(Tooth tooth)
    {
        // All four conditions are required: the config flag, an abutment bottom, a support part
        // and its recorded library-load transformation.
        if (configService.ReuseSupportTransformationInsteadOfAutomaticallyRematchingIfAbutmentBottomExists &&
            tooth[ToothPartType.AbutmentBottom] is not null &&
            tooth[ToothPartType.Support] is { } supportPart &&
            libraryMeshService.GetTransformationAppliedToLibraryPartSinceLoaded(supportPart) is { } transformationFromSupportMeshFileToCurrentPosition)
        {
            return transformationFromSupportMeshFileToCurrentPosition * supportPart.MatrixToWorld;
        }
        else
            return null;
    }

    public bool CanExistingAbutmentBottomSupportTransformationBeReused(MarkerMatchingForToothModel model)
    {
        // Reuse needs the config flag, a stored support transformation and implant configs on both
        // the tooth and the selection; then only axis compatibility decides.
        if (configService.ReuseSupportTransformationInsteadOfAutomaticallyRematchingIfAbutmentBottomExists &&
            model.SupportMeshFileToMatchedPositionTransformationIfAbutmentBottomExists.HasValue &&
            model.Tooth.ImplantConfig is { } toothImplantConfig &&
            model.SelectedImplantConfig is { } selectedImplantConfig)
        {
            return AreToothAndSelectedImplantConfigAxesCompatible(toothImplantConfig, selectedImplantConfig);
        }
        return false;
    }

    public bool CouldExistingAbutmentBottomSupportTransformationBeReusedIfSelectedImplantConfigOrientationWereNotCompatible(MarkerMatchingForToothModel model)
    {
        // Same preconditions as the method above but the opposite axis result, so both are false
        // when a precondition is missing.
        if (configService.ReuseSupportTransformationInsteadOfAutomaticallyRematchingIfAbutmentBottomExists &&
            model.SupportMeshFileToMatchedPositionTransformationIfAbutmentBottomExists.HasValue &&
            model.Tooth.ImplantConfig is { } toothImplantConfig &&
            model.SelectedImplantConfig is { } selectedImplantConfig)
        {
            return !AreToothAndSelectedImplantConfigAxesCompatible(toothImplantConfig, selectedImplantConfig);
        }
        return false;
    }

    public Matrix4? GetMatrixToApplyToNewlyLoadedParts(MarkerMatchingForToothModel model)
    {
        if (CanExistingAbutmentBottomSupportTransformationBeReused(model) &&
            model.SupportPart is { } supportPart &&
            model.SupportMeshFileToMatchedPositionTransformationIfAbutmentBottomExists is { } reusedSupportMeshFileToMatchedPositionTransformationIfAbutmentBottomExists &&
            libraryMeshService.GetTransformationAppliedToLibraryPartSinceLoaded(supportPart) is { } transformationToUndoLibraryMeshLoadingAdjustments)
        {
            // The inverse of the support's load adjustment is combined with the stored
            // transformation to give a matrix for parts just loaded from file.
            return transformationToUndoLibraryMeshLoadingAdjustments.Inverse() * reusedSupportMeshFileToMatchedPositionTransformationIfAbutmentBottomExists;
        }
        else
        {
            // just return the matrix that was initially calculated for loading the parts
            // (this is also always the case when the position has been updated manually using the keyboard)
            return model.Matrix;
        }
    }

    private ViewerObject? CutAlongHeight(ViewerObject geometry, float heightDiscardFactor, bool invertDirection)
    {
        // The occlusal axis comes from the stored import matrix; without one, identity keeps the
        // mesh's own Z axis.
        var implantImportMatrix = geometry.GetMeshData_Matrix4("ImplantMatrixLibrary") ?? Matrix4.Identity;

        //axis in occlusal direction, height relevant for measurement
        var axis = implantImportMatrix.MultDirMatrix(Vec3.AxisZ);

        // Cut scan
        var clipMesh = new ViewerObject(geometry.Viewer!);
        // Cutting works on a copy so the source geometry stays unchanged.
        clipMesh.CopyMeshFrom(geometry);

        // target part
        var bbox = clipMesh.GetBoundingBoxO_XY(axis);

        //auskappen
        var height = bbox.AxisLengths[2];
        // The plane sits at clipHeight minus height along the axis from the box center: height 4
        // with factor 0.25 gives clipHeight 2 and an offset of -2.
        var clipHeight = height * 2 * heightDiscardFactor;
        var plane = new CPlane(axis * (invertDirection ? 1 : -1), bbox.Center + axis * (clipHeight - height));

        MeshFactoryDotNet.CutMeshByPlane(clipMesh, plane, true);
        // A cut that leaves no triangles returns null.
        if (clipMesh.TriangleCount == 0)
            return null;
        // The copy keeps the source's world placement so the cut mesh sits where the original
        // does.
        clipMesh.MatrixToWorld = geometry.MatrixToWorld;

        return clipMesh;
    }

    private Func<ToothPart, MarkerClickModel?> RetrieveClickModelFromToothPartFor(Tooth tooth)
    {
        return toothPart =>
        {
            // Keys carry the tooth number, matching those written by PersistClickModelTo.
            var clickLocation = toothPart.GetMeshData_Point($"{ClickLocationMeshDataKey}_{tooth.ToothNumber}", true);
            var clickNormal = toothPart.GetMeshData_Direction($"{ClickNormalMeshDataKey}_{tooth.ToothNumber}", true);
            if (!clickLocation.HasValue || !clickNormal.HasValue)
                return null;
            return new MarkerClickModel(clickLocation.Value, clickNormal.Value, toothPart);
        };
    }

    private bool AreToothAndSelectedImplantConfigAxesCompatible(ImplantConfig toothImplantConfig, ImplantConfig selectedImplantConfig)
    {
        // Occlusal axes must be equal; the asymmetric axis is compared only when the config asks
        // for it.
        if (toothImplantConfig.SelectedAxisOcclusal.isEqual(selectedImplantConfig.SelectedAxisOcclusal))
        {
            if (configService.AlsoVerifyAsymmetricAxisWhenReusingSupportTransformation)
                return toothImplantConfig.SelectedAxisAsymmetric.isEqual(selectedImplantConfig.SelectedAxisAsymmetric);
            return true;
        }
        return false;
    }
}
