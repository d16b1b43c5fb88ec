/*
 * Collects the landmarks, curves and planes gathered during a model analysis and writes them as
 * named metadata onto the tooth part used for storage, then marks the analysis as successful.
 * SetDataAndClose first finalizes the processor's current action and runs the left/right check.
 * For the Bogengang and Artikulationsschienen modes it then reruns automatic detection and copies
 * the detected basic static planes into the final setup planes, so those are the planes that get
 * stored. Every key shares the "ModelAnalysis." prefix. Optional landmarks are written only when
 * present, and planes only when valid; scene auto-save runs last, after the success flag is set.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessorControls;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for ProstheticModelAnalysisProcessorControl.xaml
	/// </summary>
	public partial class ProstheticModelAnalysisProcessorControl : IProcessorControl, IHotkeyHandler
	{
		/// <summary>
		/// The explicit values tie each occlusal concept to a fixed integer, so reordering the
		/// members does not change their numbers.
		/// </summary>
		private enum OcclusalConcepts
		{
			CanineGuidance = 0,
			BalancedOcclusion = 1
		}

		/// <summary>
		/// Returns true whenever it runs to the end. Exceptions from the storage calls or from the
		/// awaited auto-save propagate to the caller.
		/// </summary>
		private async Task<bool> SetDataAndClose(ToothPart toothPart)
		{
			m_processor.FinalizeAction();

			// This check runs before the side-specific auto-detection and before any _Left or
			// _Right key is written, so both see the sides as the check leaves them.
			CheckIfLeftRightMarkingsNeedToBeSwapped();

			// Bogengang detects only the lower jaw. The stop-line handler is invoked directly with
			// null event args, then the lower basic static planes are detected and copied into the
			// lower final setup planes. The upper final setup planes keep whatever they already
			// held.
			if (Mode == ProstheticModelAnalysisData.ModelAnalyseType.Bogengang)
			{
				buttonAutoDetectStopLine_Click(this, null);

				AutoDetectBasicStatic_LowerLeft();
				AutoDetectBasicStatic_LowerRight();

				m_FinalSetupLineLower_Left_Plane = m_BasicStaticLower_Left_Plane;
				m_FinalSetupLineLower_Right_Plane = m_BasicStaticLower_Right_Plane;
			}
			else if (Mode == ProstheticModelAnalysisData.ModelAnalyseType.Artikulationsschienen)
			{
				AutoDetectBasicStatic_LowerLeft();
				AutoDetectBasicStatic_LowerRight();
				AutoDetectBasicStatic_UpperLeft();
				AutoDetectBasicStatic_UpperRight();

				m_FinalSetupLineLower_Left_Plane = m_BasicStaticLower_Left_Plane;
				m_FinalSetupLineLower_Right_Plane = m_BasicStaticLower_Right_Plane;
				m_FinalSetupLineUpper_Left_Plane = m_BasicStaticUpper_Left_Plane;
				m_FinalSetupLineUpper_Right_Plane = m_BasicStaticUpper_Right_Plane;
			}

			// The parameter is overwritten here, so all metadata lands on ToothPartForStorage
			// whatever part the caller passed in.
			toothPart = ToothPartForStorage;

			// The occlusal plane is stored only as the center of a CylinderObject; any other
			// object type writes nothing for it.
			if (m_OcclusalPlane != null)
			{
				var occlusalPlaneCylinder = m_OcclusalPlane as CylinderObject;
				if (occlusalPlaneCylinder != null)
					toothPart.SetMeshData_Point("ModelAnalysis.OcclusalPlane.PointOnPlane", occlusalPlaneCylinder.Center, true);
			}
			// The nose width is written unconditionally. The landmarks below are each written only
			// when set, so a missing landmark writes no key.
			toothPart.SetMeshData_Double("ModelAnalysis.NoseWidth", noseWidth.Value);
			if (m_PapillaIncisiva != null)
				m_PapillaIncisiva.StoreSplineCurveToMeshMetaData(toothPart, "ModelAnalysis.PapillaIncisiva");
			if (m_PapillaIncisivaSphere != null)
				toothPart.SetMeshData_Point("ModelAnalysis.PapillaIncisiva.Center", m_PapillaIncisivaSphere.Location, true);
			// A tuber's outline is stored only if the object implements
			// SplineCurveDrawingInterface. Its center is stored whenever TuberLeftCenterOrNull has
			// a value, independently of the outline.
			if (m_Tuber_Left != null)
			{
				if (m_Tuber_Left is SplineCurveDrawingInterface)
					(m_Tuber_Left as SplineCurveDrawingInterface).StoreSplineCurveToMeshMetaData(toothPart, "ModelAnalysis.Tuber_Left");
				if (TuberLeftCenterOrNull.HasValue)
					toothPart.SetMeshData_Point("ModelAnalysis.Tuber_Left_Center", TuberLeftCenterOrNull.Value, true);
			}
			if (m_Tuber_Right != null)
			{
				if (m_Tuber_Right is SplineCurveDrawingInterface)
					(m_Tuber_Right as SplineCurveDrawingInterface).StoreSplineCurveToMeshMetaData(toothPart, "ModelAnalysis.Tuber_Right");
				if (TuberRightCenterOrNull.HasValue)
					toothPart.SetMeshData_Point("ModelAnalysis.Tuber_Right_Center", TuberRightCenterOrNull.Value, true);
			}
			if (m_FirstRugaLateral_Left != null)
				toothPart.SetMeshData_Point("ModelAnalysis.FirstRugaLateral_Left", m_FirstRugaLateral_Left.Location, true);
			if (m_FirstRugaLateral_Right != null)
				toothPart.SetMeshData_Point("ModelAnalysis.FirstRugaLateral_Right", m_FirstRugaLateral_Right.Location, true);
			if (m_RaphePterygomandibularis_Left != null)
				toothPart.SetMeshData_Point("ModelAnalysis.RaphePterygomandibularis_Left", m_RaphePterygomandibularis_Left.Location, true);
			if (m_RaphePterygomandibularis_Right != null)
				toothPart.SetMeshData_Point("ModelAnalysis.RaphePterygomandibularis_Right", m_RaphePterygomandibularis_Right.Location, true);
			if (m_FirstPremolarPosition_LeftUpper != null)
				toothPart.SetMeshData_Point("ModelAnalysis.FirstPremolarPosition_LeftUpper", m_FirstPremolarPosition_LeftUpper.Location, true);
			if (m_FirstPremolarPosition_RightUpper != null)
				toothPart.SetMeshData_Point("ModelAnalysis.FirstPremolarPosition_RightUpper", m_FirstPremolarPosition_RightUpper.Location, true);
			if (m_FirstPremolarPosition_LeftLower != null)
				toothPart.SetMeshData_Point("ModelAnalysis.FirstPremolarPosition_LeftLower", m_FirstPremolarPosition_LeftLower.Location, true);
			if (m_FirstPremolarPosition_RightLower != null)
				toothPart.SetMeshData_Point("ModelAnalysis.FirstPremolarPosition_RightLower", m_FirstPremolarPosition_RightLower.Location, true);
			// The median and labial-limit planes are each stored as a center point plus the
			// cylinder's axis as the normal. These fields must hold CylinderObject instances,
			// because the axis is read through an as-cast without a type check.
			if (m_RapheMedianPlaneUpperJaw != null)
			{
				toothPart.SetMeshData_Point("ModelAnalysis.RapheMedianPlaneUpperJaw.Center", m_RapheMedianPlaneUpperJaw.Location, true);
				toothPart.SetMeshData_Direction("ModelAnalysis.RapheMedianPlaneUpperJaw.Normal", (m_RapheMedianPlaneUpperJaw as CylinderObject).AxisDirection, true, true);
			}
			if (m_RapheMedianPlaneLowerJaw != null)
			{
				toothPart.SetMeshData_Point("ModelAnalysis.RapheMedianPlaneLowerJaw.Center", m_RapheMedianPlaneLowerJaw.Location, true);
				toothPart.SetMeshData_Direction("ModelAnalysis.RapheMedianPlaneLowerJaw.Normal", (m_RapheMedianPlaneLowerJaw as CylinderObject).AxisDirection, true, true);
			}

			if (m_RelievedPapillaeArea != null)
				m_RelievedPapillaeArea.StoreSplineCurveToMeshMetaData(toothPart, "ModelAnalysis.RelievedPapillaeArea");
			if (m_LabialSurfacesLimitUpperJaw != null)
			{
				toothPart.SetMeshData_Point("ModelAnalysis.LabialSurfacesLimitUpperJaw.Center", m_LabialSurfacesLimitUpperJaw.Location, true);
				toothPart.SetMeshData_Direction("ModelAnalysis.LabialSurfacesLimitUpperJaw.Normal", (m_LabialSurfacesLimitUpperJaw as CylinderObject).AxisDirection, true, true);
			}
			if (m_LabialSurfacesLimitLowerJaw != null)
			{
				toothPart.SetMeshData_Point("ModelAnalysis.LabialSurfacesLimitLowerJaw.Center", m_LabialSurfacesLimitLowerJaw.Location, true);
				toothPart.SetMeshData_Direction("ModelAnalysis.LabialSurfacesLimitLowerJaw.Normal", (m_LabialSurfacesLimitLowerJaw as CylinderObject).AxisDirection, true, true);
			}

			if (m_CheekFraenum_Left != null)
				toothPart.SetMeshData_Point("ModelAnalysis.CheekFraenum_Left", m_CheekFraenum_Left.Location, true);
			if (m_CheekFraenum_Right != null)
				toothPart.SetMeshData_Point("ModelAnalysis.CheekFraenum_Right", m_CheekFraenum_Right.Location, true);
			if (m_LingualFrenulum != null)
				toothPart.SetMeshData_Point("ModelAnalysis.LingualFrenulum", m_LingualFrenulum.Location, true);
			// This follows the same split as for the tubers: the spline is stored only for
			// SplineCurveDrawingInterface objects, and the center comes from the nullable
			// property.
			if (m_TuberculumAlveolareMandibulae_Left != null)
			{
				if (m_TuberculumAlveolareMandibulae_Left is SplineCurveDrawingInterface)
					(m_TuberculumAlveolareMandibulae_Left as SplineCurveDrawingInterface).StoreSplineCurveToMeshMetaData(toothPart, "ModelAnalysis.TuberculumAlveolareMandibulae_Left");
				if (TuberculumAlveolareMandibulaeLeftCenterOrNull.HasValue)
					toothPart.SetMeshData_Point("ModelAnalysis.TuberculumAlveolareMandibulae_Left_Center", TuberculumAlveolareMandibulaeLeftCenterOrNull.Value, true);
			}
			if (m_TuberculumAlveolareMandibulae_Right != null)
			{
				if (m_TuberculumAlveolareMandibulae_Right is SplineCurveDrawingInterface)
					(m_TuberculumAlveolareMandibulae_Right as SplineCurveDrawingInterface).StoreSplineCurveToMeshMetaData(toothPart, "ModelAnalysis.TuberculumAlveolareMandibulae_Right");
				if (TuberculumAlveolareMandibulaeRightCenterOrNull.HasValue)
					toothPart.SetMeshData_Point("ModelAnalysis.TuberculumAlveolareMandibulae_Right_Center", TuberculumAlveolareMandibulaeRightCenterOrNull.Value, true);
			}
			if (m_FrontalRidgeLineCenter != null)
				toothPart.SetMeshData_Point("ModelAnalysis.FrontalRidgeLineCenter", m_FrontalRidgeLineCenter.Location, true);
			if (m_AlveolarRidgeLine_Lower != null)
				m_AlveolarRidgeLine_Lower.StoreSplineCurveToMeshMetaData(toothPart, "ModelAnalysis.AlveolarRidgeLine_Lower");
			if (m_AlveolarRidgeLine_Upper != null)
				m_AlveolarRidgeLine_Upper.StoreSplineCurveToMeshMetaData(toothPart, "ModelAnalysis.AlveolarRidgeLine_Upper");
			if (m_MolarPoint_UpperLeft != null)
				toothPart.SetMeshData_Point("ModelAnalysis.MolarPoint_UpperLeft", m_MolarPoint_UpperLeft.Location, true);
			if (m_MolarPoint_UpperRight != null)
				toothPart.SetMeshData_Point("ModelAnalysis.MolarPoint_UpperRight", m_MolarPoint_UpperRight.Location, true);
			if (m_MolarPoint_LowerLeft != null)
				toothPart.SetMeshData_Point("ModelAnalysis.MolarPoint_LowerLeft", m_MolarPoint_LowerLeft.Location, true);
			if (m_MolarPoint_LowerRight != null)
				toothPart.SetMeshData_Point("ModelAnalysis.MolarPoint_LowerRight", m_MolarPoint_LowerRight.Location, true);
			if (m_StopLine_Left != null)
				toothPart.SetMeshData_Point("ModelAnalysis.StopLine_Left", m_StopLine_Left.Location, true);
			if (m_StopLine_Right != null)
				toothPart.SetMeshData_Point("ModelAnalysis.StopLine_Right", m_StopLine_Right.Location, true);
			// Each final setup plane is stored as two keys per side, its normal and its distance
			// to the origin. A plane that is not valid writes neither key.
			if (m_FinalSetupLineLower_Left_Plane.IsValid)
			{
				toothPart.SetMeshData_Direction("ModelAnalysis.FinalSetupLineLower_Left_Normal", m_FinalSetupLineLower_Left_Plane.Normal, false, true);
				toothPart.SetMeshData_Double("ModelAnalysis.FinalSetupLineLower_Left_DistanceToOrigin", m_FinalSetupLineLower_Left_Plane.DistanceToOrigin);
			}
			if (m_FinalSetupLineLower_Right_Plane.IsValid)
			{
				toothPart.SetMeshData_Direction("ModelAnalysis.FinalSetupLineLower_Right_Normal", m_FinalSetupLineLower_Right_Plane.Normal, false, true);
				toothPart.SetMeshData_Double("ModelAnalysis.FinalSetupLineLower_Right_DistanceToOrigin", m_FinalSetupLineLower_Right_Plane.DistanceToOrigin);
			}
			if (m_FinalSetupLineUpper_Left_Plane.IsValid)
			{
				toothPart.SetMeshData_Direction("ModelAnalysis.FinalSetupLineUpper_Left_Normal", m_FinalSetupLineUpper_Left_Plane.Normal, false, true);
				toothPart.SetMeshData_Double("ModelAnalysis.FinalSetupLineUpper_Left_DistanceToOrigin", m_FinalSetupLineUpper_Left_Plane.DistanceToOrigin);
			}
			if (m_FinalSetupLineUpper_Right_Plane.IsValid)
			{
				toothPart.SetMeshData_Direction("ModelAnalysis.FinalSetupLineUpper_Right_Normal", m_FinalSetupLineUpper_Right_Plane.Normal, false, true);
				toothPart.SetMeshData_Double("ModelAnalysis.FinalSetupLineUpper_Right_DistanceToOrigin", m_FinalSetupLineUpper_Right_Plane.DistanceToOrigin);
			}
			// The mode is stored as its integer enum value, so any reader must map it back using
			// the same numbering of ModelAnalyseType.
			toothPart.SetMeshData_Int("ModelAnalysis.Mode", (int)Mode);

			// Success is flagged before the optional auto-save, so it stays set even if the save
			// throws.
			IsSuccess = true;

			// Auto-save runs only when the application setting is on and the control is inside a
			// wizard. Because the save is awaited, the method completes only after the save.
			if (Config.ApplicationSettings.AutoSaveSceneOnImportantSteps && IsInsideWizard)
			{
				await AutoSaveSceneToProjectDirForProcessorAsync(true, true, null);
			}

			return true;
		}
	}
}
