// Stand-in for the CAD host's DentalData.ArticulatorSettings: articulator geometry.
using DentalBaseDotNet;

namespace DentalData
{
    public class ArticulatorSettings
    {
        public Vec3 ArticulatorPosition { get; set; }

        public Vec3 ArticulationPlaneLegLeft { get; set; }

        public Vec3 ArticulationPlaneLegRight { get; set; }

        public Vec3 ArticulationPlaneIncisalNeedle { get; set; }

        public double ArticulationPlaneIncisalNeedleMarkerLengthY { get; set; }

        public double AnteriorPosteriorDistance { get; set; }

        public double HeightIncisalNeedle { get; set; }

        public double IntercondylarDistance { get; set; }
        public double HeightUpperArticulatorPart { get; set; }
        public double HeightFrontPlate { get; set; }
        public Vec3 FrontplateAdjustablePivotPoint { get; set; }
        public double FrontplateAdjustablePivotPointOffsetLeft { get; set; }
        public double FrontplateAdjustablePivotPointOffsetRight { get; set; }
        public bool FrontplateAdjustable { get; set; }
        public double RotationPointShift { get; set; }
        public Vec3 CondylarGuideCenterLeft { get; set; } = Vec3.NaN;
        public Vec3 CondylarGuideCenterRight { get; set; } = Vec3.NaN;

        // The file of the articulation plane's visualization settings, in the articulator's folder.
        public string ArticulationPlaneVisualization { get; set; }

        public ArticulatorMainParts ArticulatorMainParts { get; set; } = new();
        public List<ArticulatorMesh> ArticulatorDecorations { get; set; } = new();

        // The transformation from the jaw motion recorder's to the articulator's coordinate system (null: not known).
        public Matrix4? MovementregisterToArticulatorTransformation { get; set; }

        public bool AllowSwitchBetweenLowerAndUpperJawMovementByDefault { get; set; }
        public bool? MoveLowerJawByDefault { get; set; }
        public bool ShowArticulatorMeshes { get; set; }
        public bool ExecuteRetrusionWithZeroBennettAngle { get; set; }

        public bool ShowProtrusion { get; set; }
        public bool ShowRetrusion { get; set; }
        public bool ShowLaterotrusionLeft { get; set; }
        public bool ShowLaterotrusionRight { get; set; }
        public bool UseProtrusion { get; set; }
        public bool UseRetrusion { get; set; }
        public bool UseLaterotrusionLeft { get; set; }
        public bool UseLaterotrusionRight { get; set; }

        public bool CollapseBennettAngle { get; set; }
        public bool CollapseBennettInsert { get; set; }
        public bool CollapseCondylarInsert { get; set; }
        public bool CollapseHeightIncisalNeedleOffset { get; set; }
        public bool CollapseImmediateSideshift { get; set; }
        public bool CollapseRotationAxis { get; set; }
        public bool CollapseRotationFrontplateY { get; set; }
        public bool CollapseRotationFrontplateZ { get; set; }
        public bool CollapseTiltCondylarGuide { get; set; }
        public bool CollapseTiltFrontplate { get; set; }

        public string CurrentBennettInsertColorLeft { get; set; }
        public string CurrentBennettInsertColorRight { get; set; }
        public string CurrentCondylarInsertColorLeft { get; set; }
        public string CurrentCondylarInsertColorRight { get; set; }

        // The incisal needle: whether it rotates, its scale unit and the unit's angle.
        public bool IncisalNeedleRotation { get; set; }
        public double IncisalNeedleRotationFactorUnitToDegree { get; set; } = double.NaN;
        public string IncisalNeedleScaleUnit { get; set; }
        public double HeightIncisalNeedleOffset { get; set; }

        private readonly Dictionary<ConstructionParam, ProjectFileXML.Parameter> _parameters = new();

        // The parameter entry of the construction parameter; null when the settings have none.
        public ProjectFileXML.Parameter GetParameterForConstructionParam(ConstructionParam param)
            => _parameters.TryGetValue(param, out var parameter) ? parameter : null;

        public void SetParameterForConstructionParam(ConstructionParam param, ProjectFileXML.Parameter parameter) => _parameters[param] = parameter;

        public ProjectFileXML.Parameter BennettAngleLeftParam => GetParameterForConstructionParam(ConstructionParam.BennettAngleLeft);
        public ProjectFileXML.Parameter BennettAngleRightParam => GetParameterForConstructionParam(ConstructionParam.BennettAngleRight);
        public ProjectFileXML.Parameter HeightIncisalNeedleOffsetParam => GetParameterForConstructionParam(ConstructionParam.HeightIncisalNeedleOffset);
        public ProjectFileXML.Parameter TiltCondylarGuideLeftParam => GetParameterForConstructionParam(ConstructionParam.TiltCondylarGuideLeft);
        public ProjectFileXML.Parameter TiltCondylarGuideRightParam => GetParameterForConstructionParam(ConstructionParam.TiltCondylarGuideRight);
        public ProjectFileXML.Parameter RotationAxisLeftParam => GetParameterForConstructionParam(ConstructionParam.RotationAxisLeft);
        public ProjectFileXML.Parameter RotationAxisRightParam => GetParameterForConstructionParam(ConstructionParam.RotationAxisRight);
        public ProjectFileXML.Parameter RotationFrontplateYLeftParam => GetParameterForConstructionParam(ConstructionParam.RotationFrontplateYLeft);
        public ProjectFileXML.Parameter RotationFrontplateYRightParam => GetParameterForConstructionParam(ConstructionParam.RotationFrontplateYRight);
        public ProjectFileXML.Parameter RotationFrontplateZParam => GetParameterForConstructionParam(ConstructionParam.RotationFrontplateZ);
        public ProjectFileXML.Parameter TiltFrontplateParam => GetParameterForConstructionParam(ConstructionParam.TiltFrontplate);
        public ProjectFileXML.Parameter ImmediateSideshiftLeftParam => GetParameterForConstructionParam(ConstructionParam.ImmediateSideshiftLeft);
        public ProjectFileXML.Parameter ImmediateSideshiftRightParam => GetParameterForConstructionParam(ConstructionParam.ImmediateSideshiftRight);
        public ProjectFileXML.Parameter ProtrusionParam => GetParameterForConstructionParam(ConstructionParam.ProtrusionRunLength);
        public ProjectFileXML.Parameter RetrusionParam => GetParameterForConstructionParam(ConstructionParam.RetrusionRunLength);
        public ProjectFileXML.Parameter LaterotrusionRightParam => GetParameterForConstructionParam(ConstructionParam.LaterotrusionRightRunLength);
        public ProjectFileXML.Parameter LaterotrusionLeftParam => GetParameterForConstructionParam(ConstructionParam.LaterotrusionLeftRunLength);

        // Whether the parameter's group is collapsed (not offered) for this articulator.
        public bool IsCollapsedParameter(ConstructionParam param) => param switch
        {
            ConstructionParam.BennettLeftAngle or ConstructionParam.BennettRightAngle or ConstructionParam.BennettAngleLeft or ConstructionParam.BennettAngleRight => CollapseBennettAngle,
            ConstructionParam.HeightIncisalNeedleOffset => CollapseHeightIncisalNeedleOffset,
            ConstructionParam.CondylarTiltLeft or ConstructionParam.CondylarTiltRight or ConstructionParam.TiltCondylarGuideLeft or ConstructionParam.TiltCondylarGuideRight => CollapseTiltCondylarGuide,
            ConstructionParam.RotationAxisRotationLeft or ConstructionParam.RotationAxisRotationRight or ConstructionParam.RotationAxisLeft or ConstructionParam.RotationAxisRight => CollapseRotationAxis,
            ConstructionParam.FrontplateRotationHorizontalLeft or ConstructionParam.FrontplateRotationHorizontalRight or ConstructionParam.RotationFrontplateYLeft or ConstructionParam.RotationFrontplateYRight => CollapseRotationFrontplateY,
            ConstructionParam.FrontplateRotationVertical or ConstructionParam.RotationFrontplateZ => CollapseRotationFrontplateZ,
            ConstructionParam.FrontplateTilt or ConstructionParam.TiltFrontplate => CollapseTiltFrontplate,
            ConstructionParam.ImmediateSideshiftLeft or ConstructionParam.ImmediateSideshiftRight => CollapseImmediateSideshift,
            _ => false,
        };

        // The last set values of the articulator override the file's: its incisal height.
        public void ApplyOverrideParam(ArticulatorSettingsXML.articulator lastSet)
        {
            if (lastSet == null)
                return;
            var parameter = GetParameterForConstructionParam(ConstructionParam.HeightIncisalNeedleOffset);
            if (parameter != null)
                parameter.Value = lastSet.incisalHeight;
        }

        // The value fields follow the parameter entries.
        public void UpdateValueFieldsFromParams()
        {
            var parameter = GetParameterForConstructionParam(ConstructionParam.HeightIncisalNeedleOffset);
            if (parameter != null)
                HeightIncisalNeedleOffset = parameter.Value;
        }
    }
}
