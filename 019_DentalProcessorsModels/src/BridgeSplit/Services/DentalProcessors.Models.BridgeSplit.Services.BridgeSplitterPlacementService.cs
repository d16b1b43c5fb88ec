/*
 * Positions a loaded splitter mesh with a transform that maps its own frame onto a target frame.
 * The source frame is mesial and occlusal at the splitter's center. The target frame is a side
 * axis and an insertion axis at a chosen location. The target comes from the axis service, trying
 * in turn the model's existing splitter, the gap between a two-tooth bridge, the current tooth,
 * any bridge tooth, and finally the bridge part itself. Missing geometry or a missing location
 * aborts with ToothProcessorException. Numerical anomalies are only reported, and placement then
 * continues.
 */
using System;
using DentalBaseDotNet;
using DentalHelperLib;
using DentalConfig;
using DentalData;

using DentalProcessors.Models.Interface.BridgeSplit.Models;
using DentalProcessors.Models.Interface.BridgeSplit.Services;

namespace DentalProcessors.Models.BridgeSplit.Services
{
    public class BridgeSplitterPlacementService : IBridgeSplitterPlacementService
    {
        internal IErrorReportingService ErrorReportingService { get; private set; }
        internal IBridgeSplitAxisService BridgeSplitAxisService { get; private set; }

        public BridgeSplitterPlacementService(IErrorReportingService errorReportingService, IBridgeSplitAxisService axisService)
        {
            ErrorReportingService = errorReportingService;
            this.BridgeSplitAxisService = axisService;
        }

        public void PlaceSplitter(BridgeSplitModel splitModel, ToothPart bridgeSplitter)
        {
            if (bridgeSplitter.TriangleCount == 0)
            {
                throw new ToothProcessorException("BridgeSplitter placement failed because splitter has no geometry");
            }
            var splitterLocationAndAxis = DetermineSplitterLocationAndAxis(splitModel);
            if (splitterLocationAndAxis == null)
            {
                throw new ToothProcessorException("BridgeSplitter placement failed because location in scene could not be determined");
            }
            // The splitter's own axes are reset to Y mesial and Z occlusal, so the mesh's file
            // coordinates serve as the source frame.
            bridgeSplitter.AxisMesial = Vec3.AxisY;
            bridgeSplitter.AxisOcclusal = Vec3.AxisZ;
            // When the service supplies a location but no side axis, the side axis defaults to
            // (0,-1,0).
            this.ApplyTransformationToSplitter(bridgeSplitter, splitModel.BridgeAxisInsertion, splitterLocationAndAxis.Value.sideAxis ?? new Vec3(0, -1, 0), splitterLocationAndAxis.Value.location);
        }

        public void ApplyTransformationToSplitter(ToothPart bridgeSplitter, Vec3 insertionAxis, Vec3 sideAxis, Vec3 location)
        {
            if (insertionAxis.isNaN_Or_Infinity)
            {
                throw new ToothProcessorException("BridgeSplitter placement failed because insertionAxis is NaN");
            }
            // This runs before the axes and center are read, and again at the end after
            // MatrixToWorld is multiplied.
            bridgeSplitter.ApplyTransformationToMeshAndToothPartAxes();
            var axisOccl = bridgeSplitter.AxisOcclusal;
            var axisMesial = bridgeSplitter.AxisMesial.GetNormalized();
            // Removes the occlusal component from the mesial axis so the two are perpendicular.
            // The dot-product check below reports the case where they still are not.
            axisMesial = axisMesial.GetOrthogonalized(axisOccl);
            axisMesial.Normalize();
            if (axisMesial.Dot(axisOccl) > 0.0001)
            {
                this.ErrorReportingService.HandleException(new ToothProcessorException("BridgeSplitter placement failed because of numerical problems"), false);
            }
            insertionAxis = insertionAxis.GetNormalized();
            // For example, side (0,-1,0) with insertion (0,0.6,0.8) has a dot product of -0.6.
            // That leaves (0,-0.64,0.48), which normalizes to (0,-0.8,0.6).
            sideAxis = sideAxis.GetOrthogonalized(insertionAxis);
            sideAxis.Normalize();
            var centerOffset = bridgeSplitter.GetCenter();
            // The combined product takes the splitter's (mesial, occlusal, center) frame onto the
            // target (side, insertion, location) frame.
            var transformation = Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, axisMesial, axisOccl, centerOffset);
            transformation *= Matrix4.TransformationToCoordinateSystem(Vec3.Zero, sideAxis, insertionAxis, location);
            var det = transformation.Det3;
            // A determinant of 1 within 0.0001 means a pure rotation with no scaling or mirroring.
            // Failing this only reports the problem, and the transform is still applied.
            if (double.IsNaN(det) || double.IsInfinity(det) || Math.Abs(det - 1) > 0.0001)
            {
                this.ErrorReportingService.HandleException(new ToothProcessorException("BridgeSplitter placement failed because of numerical problems"), false);
            }
            bridgeSplitter.MatrixToWorld *= transformation;
            bridgeSplitter.ApplyTransformationToMeshAndToothPartAxes();
        }

        /// <summary>
        /// Reusing the existing splitter's center and axis keeps a replacement at the same spot. It
        /// falls back to the bridge-based search when there is no splitter or the service returns
        /// null.
        /// </summary>
        private (Vec3 location, Vec3? sideAxis)? DetermineSplitterLocationAndAxis(BridgeSplitModel splitModel)
        {
            (Vec3 location, Vec3? sideAxis)? locationAndAxis = null;
            if (splitModel.BridgeSplitter != null)
            {
                splitModel.BridgeSplitter.ApplyTransformationToMeshAndToothPartAxes();
                locationAndAxis = this.BridgeSplitAxisService.CenterLocationAndAxisOfPart(splitModel.BridgeSplitter);
            }
            return locationAndAxis ?? this.DetermineSplitterLocationAndAxis(splitModel.CurrentTooth, splitModel.CurrentBridge);
        }

        private (Vec3 location, Vec3? sideAxis)? DetermineSplitterLocationAndAxis(Tooth loadAtThisTooth, ToothPart placeForThisBridge)
        {
            if (placeForThisBridge == null)
            {
                return null;
            }
            // The gap between the two teeth is used only when the bridge has exactly two teeth and
            // the service finds a location there.
            if (placeForThisBridge.Teeth.Count == 2)
            {
                var betweenTeethLoc = BridgeSplitAxisService.CenterLocationAndAxisBetweenTeeth(placeForThisBridge.Teeth[0], placeForThisBridge.Teeth[1]);
                if (betweenTeethLoc != null)
                {
                    return betweenTeethLoc;
                }
            }

            var atTooth = BridgeSplitAxisService.CenterLocationAndAxisAtTooth(loadAtThisTooth);
            if (atTooth != null)
            {
                return atTooth;
            }
            var atStl = BridgeSplitAxisService.CenterLocationAndAxisAtAnyTooth(placeForThisBridge.Teeth);
            if (atStl != null)
            {
                return atStl;
            }
            // This last resort may still return null, in which case PlaceSplitter throws.
            return BridgeSplitAxisService.CenterLocationAndAxisOfPart(placeForThisBridge);
        }
    }
}
