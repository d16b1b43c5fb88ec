/*
 * Holds the landmarks of a prosthetic model analysis (points, planes, curves and viewer markers)
 * for a jaw, and derives the setup geometry from them. RestoreFromMeshMetaData reads the landmarks
 * from the mesh metadata of the storage part chosen by the constructor's flag and rebuilds their
 * markers in that part's scene. StoreToMeshMetaData writes them back under the same keys. The
 * computed properties build planes between the first premolar positions and tuber, tuberculum,
 * molar or raphe points, using the lower jaw's occlusal axis. The update methods pass those planes
 * to ProstheticModelAnalysisProcessor.FindFinalSetupLines to get the final setup lines and the
 * common correction areas, and the distance properties measure the arch from these results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
	/// <summary>
	/// Verwalten der rechnerischen Daten einer ModellAnalyse
	/// </summary>
	public class ProstheticModelAnalysisData : IDisposable
	{
		// The style values under the name their callers use (ProstheticModelAnalysisData.Style.X).
		public class Style : ProstheticModelAnalysisStyle { }

		/// <summary>
		/// The kind of analysis (stored as its integer under "ModelAnalysis.Mode"); the members are the names the analysis,
		/// the tooth placement and the model analysis control compare with. Undefined (0) is what a part without a stored
		/// mode reads as.
		/// </summary>
		public enum ModelAnalyseType
		{
			Undefined,
			HardPalate,
			OrthognathicModels,
			SagittalMidlinesFromTheMiddle,
			SingleArch,
			RestorationUpperJaw,
			RestorationLowerJaw,
			BothJaws,
			CoulterDental,
			ZirkonZahn,
			Max,
			Mand,
			BiteTemplate,
		}

		/// <summary>
		/// Viewer used only by the CreateOr… visualization methods; RestoreFromMeshMetaData ignores
		/// it and adds its markers to the storage part's scene instead, so restoring works even
		/// when this is null.
		/// </summary>
		DentalBaseDotNet.Viewer m_viewer;
		/// <summary>
		/// Jaw whose parts UpperJaw and LowerJaw search. The constructor does not check it, and it
		/// is read again on every access while a jaw cache is still empty.
		/// </summary>
		Jaw m_jaw;
		/// <summary>
		/// Caches filled by the first lookup that finds a part. While a cache is null, each access
		/// searches the jaw again.
		/// </summary>
		ToothPart m_lowerJaw, m_upperJaw;
		/// <summary>
		/// Selects the storage part: false selects UpperJaw, while true and null both select
		/// LowerJaw (see ToothPartForStorage).
		/// </summary>
		bool? m_applicapleTeethAreLowerOrUpper;

		/// <summary>
		/// Landmarks of the analysis, where null means not placed. RestoreFromMeshMetaData fills
		/// them from metadata and StoreToMeshMetaData writes back those with a finite value. The
		/// derived planes below read them afresh on every access, so a changed landmark is seen at
		/// once.
		/// </summary>
		public CPlane? OcclusalPlane;
		public CPlane? RapheMedianPlaneLowerJaw;
		public CPlane? RapheMedianPlaneUpperJaw;
		public Vec3? FirstPremolarPositionLowerLeft;
		public Vec3? FirstPremolarPositionLowerRight;
		public Vec3? FirstPremolarPositionUpperLeft;
		public Vec3? FirstPremolarPositionUpperRight;
		public Vec3? FirstRugaLateralLeft;
		public Vec3? FirstRugaLateralRight;
		public Vec3? RaphePterygomandibularisLeft;
		public Vec3? RaphePterygomandibularisRight;
		public Vec3? CheekFraenumLeft;
		public Vec3? CheekFraenumRight;
		public Vec3? LingualFrenulum;
		public Vec3? FrontalRidgeLineCenter;
		public Vec3? MolarPointUpperLeft;
		public Vec3? MolarPointUpperRight;
		public Vec3? MolarPointLowerLeft;
		public Vec3? MolarPointLowerRight;
		public Vec3? StopLineLeft;
		public Vec3? StopLineRight;
		public CPlane? LabialSurfacesLimitUpperJaw;
		public CPlane? LabialSurfacesLimitLowerJaw;
		/// <summary>
		/// Restored as a spline in every analysis mode and drawn on the upper jaw.
		/// </summary>
		public SplineCurveDrawingInterface RelievedPapillaeArea;
		/// <summary>
		/// In HardPalate and OrthognathicModels mode RestoreFromMeshMetaData makes these sphere
		/// markers. In other modes they are spline curves, which the …CenterOrNull properties treat
		/// as absent while they have no control points.
		/// </summary>
		public ViewerObject PapillaIncisiva;
		public ViewerObject TuberculumAlveolareMandibulaeLeft, TuberculumAlveolareMandibulaeRight;
		public ViewerObject TuberLeft, TuberRight;
		/// <summary>
		/// Spline curves on the lower and upper jaw. When the occlusal projection setting is on,
		/// their render points are projected along the occlusal axis instead of onto the nearest
		/// mesh point.
		/// </summary>
		public SplineCurveDrawingInterface AlveolarRidgeLineLower;
		public SplineCurveDrawingInterface AlveolarRidgeLineUpper;

		/// <summary>
		/// Restored from a stored normal and distance to the origin, and replaced by
		/// UpdateFinalSetupLineAndCommonCorrectionAreasInternal. Distance3436 and Distance4446
		/// project points onto them.
		/// </summary>
		public CPlane? FinalSetupLineLowerLeft, FinalSetupLineLowerRight;
		public CPlane? FinalSetupLineUpperLeft, FinalSetupLineUpperRight;

		/// <summary>
		/// Never written to metadata. They are recomputed by UpdateCommonCorrectionAreas at the end
		/// of RestoreFromMeshMetaData and by UpdateFinalSetupLineAndCommonCorrectionAreasInternal.
		/// </summary>
		public CPlane? CommonOuterCorrectionLowerLeft, CommonOuterCorrectionLowerRight;
		public CPlane? CommonOuterCorrectionUpperLeft, CommonOuterCorrectionUpperRight;

		public CPlane? CommonInnerCorrectionLowerLeft, CommonInnerCorrectionLowerRight;
		public CPlane? CommonInnerCorrectionUpperLeft, CommonInnerCorrectionUpperRight;

		/// <summary>
		/// A positive value takes the place of the measured width in Distance1323; zero or a
		/// negative value is ignored there.
		/// </summary>
		public double? NoseWidth;

		/// <summary>The papilla incisiva as a sphere marker (the model analysis moves it inside the papilla curve).</summary>
		public ViewerObject PapillaIncisivaSphere;

		/// <summary>The folder name of the articulator the analysis was made for (null: none chosen).</summary>
		public string SelectedArticulator;

		/// <summary>The viewer the markers are added to (null: none, e.g. when only the stored data is read).</summary>
		public Viewer Viewer => m_viewer;

		/// <summary>
		/// Centre of the left tuber marker. It is null when there is no marker or when the marker
		/// is a spline with no control points, so an empty curve never gives a point. The other
		/// three …CenterOrNull properties apply the same rule.
		/// </summary>
		public Vec3? TuberLeftCenterOrNull
		{
			get
			{
				if (TuberLeft == null) return null;
				if (TuberLeft is SplineCurveDrawingInterface && (TuberLeft as SplineCurveDrawingInterface).ControlPointCount == 0) return null;
				return TuberLeft.Location;
			}
		}
		public Vec3? TuberRightCenterOrNull
		{
			get
			{
				if (TuberRight == null) return null;
				if (TuberRight is SplineCurveDrawingInterface && (TuberRight as SplineCurveDrawingInterface).ControlPointCount == 0) return null;
				return TuberRight.Location;
			}
		}
		/// <summary>
		/// Lower-jaw counterpart used by the lower BasicStatic planes (outside OrthognathicModels)
		/// and by the lower outer and inner correction planes.
		/// </summary>
		public Vec3? TuberculumAlveolareMandibulaeLeftCenterOrNull
		{
			get
			{
				if (TuberculumAlveolareMandibulaeLeft == null) return null;
				if (TuberculumAlveolareMandibulaeLeft is SplineCurveDrawingInterface && (TuberculumAlveolareMandibulaeLeft as SplineCurveDrawingInterface).ControlPointCount == 0) return null;
				return TuberculumAlveolareMandibulaeLeft.Location;
			}
		}
		public Vec3? TuberculumAlveolareMandibulaeRightCenterOrNull
		{
			get
			{
				if (TuberculumAlveolareMandibulaeRight == null) return null;
				if (TuberculumAlveolareMandibulaeRight is SplineCurveDrawingInterface && (TuberculumAlveolareMandibulaeRight as SplineCurveDrawingInterface).ControlPointCount == 0) return null;
				return TuberculumAlveolareMandibulaeRight.Location;
			}
		}

		/// <summary>
		/// Plane through the midpoint between the first premolar and the back point, with normal
		/// (back − premolar) × AxisOcclusal. It therefore contains the segment and the occlusal
		/// axis. Example: premolar (0,0,0), back point (20,0,0), axis (0,0,1) gives a = (10,0,0)
		/// and normal (0,−20,0) normalized to (0,−1,0). The back point is the molar point in
		/// OrthognathicModels mode and the tuberculum centre otherwise. OcclusalPlane must have a
		/// value even though only the axis enters the result; otherwise the result is null.
		/// </summary>
		public CPlane? BasicStaticLowerLeft
		{
			get
			{
				var tuber = Mode == ModelAnalyseType.OrthognathicModels ? MolarPointLowerLeft : TuberculumAlveolareMandibulaeLeftCenterOrNull;
				if (FirstPremolarPositionLowerLeft.HasValue && tuber.HasValue && OcclusalPlane.HasValue && AxisOcclusal != Vec3.NaN)
				{
					var a = FirstPremolarPositionLowerLeft.Value + (tuber.Value - FirstPremolarPositionLowerLeft.Value) * 0.5;
					var axis = (tuber.Value - FirstPremolarPositionLowerLeft.Value).Cross(AxisOcclusal).GetNormalized();
					return new CPlane(axis, a);
				}
				return null;
			}
		}
		/// <summary>
		/// Same construction for the right side, with the normal not negated, so left and right
		/// normals follow the direction of their own segment.
		/// </summary>
		public CPlane? BasicStaticLowerRight
		{
			get
			{
				var tuber = Mode == ModelAnalyseType.OrthognathicModels ? MolarPointLowerRight : TuberculumAlveolareMandibulaeRightCenterOrNull;
                if (FirstPremolarPositionLowerRight.HasValue && tuber.HasValue && OcclusalPlane.HasValue && AxisOcclusal != Vec3.NaN)
				{
					var a = FirstPremolarPositionLowerRight.Value + (tuber.Value - FirstPremolarPositionLowerRight.Value) * 0.5;
					var axis = (tuber.Value - FirstPremolarPositionLowerRight.Value).Cross(AxisOcclusal).GetNormalized();
					return new CPlane(axis, a);
				}
				return null;
			}
		}
		/// <summary>
		/// Upper-jaw version: the back point is the upper molar point in OrthognathicModels mode
		/// and the tuber centre otherwise.
		/// </summary>
		public CPlane? BasicStaticUpperLeft
		{
			get
			{
				var tuber = Mode == ModelAnalyseType.OrthognathicModels ? MolarPointUpperLeft : TuberLeftCenterOrNull;
				if (FirstPremolarPositionUpperLeft.HasValue && tuber.HasValue && OcclusalPlane.HasValue && AxisOcclusal != Vec3.NaN)
				{
					var a = FirstPremolarPositionUpperLeft.Value + (tuber.Value - FirstPremolarPositionUpperLeft.Value) * 0.5;
					var axis = (tuber.Value - FirstPremolarPositionUpperLeft.Value).Cross(AxisOcclusal).GetNormalized();
					return new CPlane(axis, a);
				}
				return null;
			}
		}
		public CPlane? BasicStaticUpperRight
		{
			get
			{
				var tuber = Mode == ModelAnalyseType.OrthognathicModels ? MolarPointUpperRight : TuberRightCenterOrNull;
				if (FirstPremolarPositionUpperRight.HasValue && tuber.HasValue && OcclusalPlane.HasValue && AxisOcclusal != Vec3.NaN)
				{
					var a = FirstPremolarPositionUpperRight.Value + (tuber.Value - FirstPremolarPositionUpperRight.Value) * 0.5;
					var axis = (tuber.Value - FirstPremolarPositionUpperRight.Value).Cross(AxisOcclusal).GetNormalized();
					return new CPlane(axis, a);
				}
				return null;
			}
		}
		/// <summary>
		/// Plane from the lower-left premolar to a target point, built like BasicStaticLowerLeft.
		/// MolarPointLowerLeft is required in both branches. With PlaceSecondMolar the target comes
		/// from the tuberculum; without it, the target is the molar point.
		/// </summary>
		public CPlane? OuterCorrectionLowerLeft
		{
			get
			{
				var tuber = TuberculumAlveolareMandibulaeLeftCenterOrNull;
				if (MolarPointLowerLeft.HasValue && FirstPremolarPositionLowerLeft.HasValue && OcclusalPlane.HasValue && AxisOcclusal != Vec3.NaN)
				{
					Vec3 targetPoint;
					// A missing tuberculum centre gives null here, even though the molar point is
					// present.
					if (PlaceSecondMolar)
					{
						if (!tuber.HasValue)
						{
							return null;
						}

						// A provisional plane from premolar to tuberculum, with a normal that is
						// not negated on this side, serves only as the reference for finding the
						// outmost point of the tuberculum curve.
						var a = FirstPremolarPositionLowerLeft.Value + (TuberculumAlveolareMandibulaeLeft.Location - FirstPremolarPositionLowerLeft.Value)* 0.5;
						var axis = (TuberculumAlveolareMandibulaeLeft.Location - FirstPremolarPositionLowerLeft.Value).Cross(AxisOcclusal).GetNormalized();
						// A tuberculum held as a sphere marker has no curve to search, so its
						// centre is used as the target directly.
						if (TuberculumAlveolareMandibulaeLeftCenterOrNull.HasValue && TuberculumAlveolareMandibulaeLeft is SplineCurveDrawingInterface)
						{
							targetPoint = ProstheticModelAnalysisProcessor.FindTuberculumAlveolareMandibulaeOutmostPoint(TuberculumAlveolareMandibulaeLeft as SplineCurveDrawingInterface, new CPlane(axis, a));
						}
						else
						{
							targetPoint = TuberculumAlveolareMandibulaeLeftCenterOrNull.Value;
						}
					}
					else
					{
						targetPoint = MolarPointLowerLeft.Value;
					}

					// The returned plane is rebuilt from premolar to the chosen target, so it
					// generally turns away from the provisional one when the outmost point differs
					// from the centre.
					var a2 = FirstPremolarPositionLowerLeft.Value + (targetPoint - FirstPremolarPositionLowerLeft.Value) * 0.5;
					var axis2 = (targetPoint - FirstPremolarPositionLowerLeft.Value).Cross(AxisOcclusal).GetNormalized();
					return new CPlane(axis2, a2);
				}
				return null;
			}
		}

		/// <summary>
		/// Right-side counterpart of OuterCorrectionLowerLeft, with the same preconditions and
		/// branches.
		/// </summary>
		public CPlane? OuterCorrectionLowerRight
		{
			get
			{
				var tuber = TuberculumAlveolareMandibulaeRightCenterOrNull;
                if (MolarPointLowerRight.HasValue && FirstPremolarPositionLowerRight.HasValue && OcclusalPlane.HasValue && AxisOcclusal != Vec3.NaN)
				{
					Vec3 targetPoint;
					if (PlaceSecondMolar)
					{
						if (!tuber.HasValue)
						{
							return null;
						}

						var a = FirstPremolarPositionLowerRight.Value + (TuberculumAlveolareMandibulaeRightCenterOrNull.Value - FirstPremolarPositionLowerRight.Value) * 0.5;
						// The provisional normal is negated here but not on the left. On each
						// lower side the outer and inner planes ask for the outmost point with
						// opposite normals: left outer +, left inner −, right outer −, right inner
						// +.
						var axis = -(TuberculumAlveolareMandibulaeRightCenterOrNull.Value - FirstPremolarPositionLowerRight.Value).Cross(AxisOcclusal).GetNormalized();
						if (TuberculumAlveolareMandibulaeRight is SplineCurveDrawingInterface)
						{
							targetPoint = ProstheticModelAnalysisProcessor.FindTuberculumAlveolareMandibulaeOutmostPoint(TuberculumAlveolareMandibulaeRight as SplineCurveDrawingInterface, new CPlane(axis, a));
						}
						else
						{
							targetPoint = TuberculumAlveolareMandibulaeRightCenterOrNull.Value;
						}
					}
					else
					{
						targetPoint = MolarPointLowerRight.Value;
					}

					var a2 = FirstPremolarPositionLowerRight.Value + (targetPoint - FirstPremolarPositionLowerRight.Value) * 0.5;
					var axis2 = (targetPoint - FirstPremolarPositionLowerRight.Value).Cross(AxisOcclusal).GetNormalized();
					return new CPlane(axis2, a2);
				}
				return null;
			}
		}
		/// <summary>
		/// Upper outer planes always use the molar point. PlaceSecondMolar and the tuber play no
		/// part here.
		/// </summary>
		public CPlane? OuterCorrectionUpperLeft
		{
			get
			{
                if (MolarPointUpperLeft.HasValue && FirstPremolarPositionUpperLeft.HasValue && OcclusalPlane.HasValue && AxisOcclusal != Vec3.NaN)
				{
					var a = FirstPremolarPositionUpperLeft.Value + (MolarPointUpperLeft.Value - FirstPremolarPositionUpperLeft.Value) * 0.5;
					var axis = (MolarPointUpperLeft.Value - FirstPremolarPositionUpperLeft.Value).Cross(AxisOcclusal).GetNormalized();
					return new CPlane(axis, a);
				}
				return null;
			}
		}
		public CPlane? OuterCorrectionUpperRight
		{
			get
			{
				if (MolarPointUpperRight.HasValue && FirstPremolarPositionUpperRight.HasValue && OcclusalPlane.HasValue && AxisOcclusal != Vec3.NaN)
				{
					var a = FirstPremolarPositionUpperRight.Value + (MolarPointUpperRight.Value - FirstPremolarPositionUpperRight.Value) * 0.5;
					var axis = (MolarPointUpperRight.Value - FirstPremolarPositionUpperRight.Value).Cross(AxisOcclusal).GetNormalized();
					return new CPlane(axis, a);
				}
				return null;
			}
		}
		/// <summary>
		/// Plane from the lower-left premolar to the outmost point of the tuberculum curve. Unlike
		/// the outer plane it needs neither MolarPointLowerLeft nor PlaceSecondMolar, only the
		/// tuberculum centre.
		/// </summary>
		public CPlane? InnerCorrectionLowerLeft
		{
			get
			{
				var tuber = TuberculumAlveolareMandibulaeLeftCenterOrNull;
				if (tuber.HasValue && FirstPremolarPositionLowerLeft.HasValue && OcclusalPlane.HasValue && AxisOcclusal != Vec3.NaN)
				{
					var a = FirstPremolarPositionLowerLeft.Value + (TuberculumAlveolareMandibulaeLeftCenterOrNull.Value - FirstPremolarPositionLowerLeft.Value) * 0.5;
					// Negated provisional normal; the matching outer plane on this side uses the
					// opposite sign.
					var axis = -(TuberculumAlveolareMandibulaeLeftCenterOrNull.Value - FirstPremolarPositionLowerLeft.Value).Cross(AxisOcclusal).GetNormalized();
					Vec3 targetPoint;
					if (TuberculumAlveolareMandibulaeLeft is SplineCurveDrawingInterface)
					{
						targetPoint = ProstheticModelAnalysisProcessor.FindTuberculumAlveolareMandibulaeOutmostPoint(TuberculumAlveolareMandibulaeLeft as SplineCurveDrawingInterface, new CPlane(axis, a));
					}
					else
					{
						targetPoint = TuberculumAlveolareMandibulaeLeftCenterOrNull.Value;
					}

					var a2 = FirstPremolarPositionLowerLeft.Value + (targetPoint - FirstPremolarPositionLowerLeft.Value) * 0.5;
					var axis2 = (targetPoint - FirstPremolarPositionLowerLeft.Value).Cross(AxisOcclusal).GetNormalized();
					return new CPlane(axis2, a2);
				}
				return null;
			}
		}

		public CPlane? InnerCorrectionLowerRight
		{
			get
			{
				var tuber = TuberculumAlveolareMandibulaeRightCenterOrNull;
				if (tuber.HasValue && FirstPremolarPositionLowerRight.HasValue && OcclusalPlane.HasValue && AxisOcclusal != Vec3.NaN)
				{
					var a = FirstPremolarPositionLowerRight.Value + (TuberculumAlveolareMandibulaeRightCenterOrNull.Value - FirstPremolarPositionLowerRight.Value) * 0.5;
					// Not negated on the right, the opposite of OuterCorrectionLowerRight.
					var axis = (TuberculumAlveolareMandibulaeRightCenterOrNull.Value - FirstPremolarPositionLowerRight.Value).Cross(AxisOcclusal).GetNormalized();
					Vec3 targetPoint;
					if (TuberculumAlveolareMandibulaeRight is SplineCurveDrawingInterface)
					{
						targetPoint = ProstheticModelAnalysisProcessor.FindTuberculumAlveolareMandibulaeOutmostPoint(TuberculumAlveolareMandibulaeRight as SplineCurveDrawingInterface, new CPlane(axis, a));
					}
					else
					{
						targetPoint = TuberculumAlveolareMandibulaeRightCenterOrNull.Value;
					}
					
					var a2 = FirstPremolarPositionLowerRight.Value + (targetPoint - FirstPremolarPositionLowerRight.Value) * 0.5;
					var axis2 = (targetPoint - FirstPremolarPositionLowerRight.Value).Cross(AxisOcclusal).GetNormalized();
					return new CPlane(axis2, a2);
				}
				return null;
			}
		}
		/// <summary>
		/// Upper inner planes run from the first premolar to the raphe pterygomandibularis point of
		/// the same side.
		/// </summary>
		public CPlane? InnerCorrectionUpperLeft
		{
			get
			{
				if (RaphePterygomandibularisLeft.HasValue && FirstPremolarPositionUpperLeft.HasValue && OcclusalPlane.HasValue && AxisOcclusal != Vec3.NaN)
				{
					var a = FirstPremolarPositionUpperLeft.Value + (RaphePterygomandibularisLeft.Value - FirstPremolarPositionUpperLeft.Value) * 0.5;
					var axis = (RaphePterygomandibularisLeft.Value - FirstPremolarPositionUpperLeft.Value).Cross(AxisOcclusal).GetNormalized();
					return new CPlane(axis, a);
				}
				return null;
			}
		}
		public CPlane? InnerCorrectionUpperRight
		{
			get
			{
				if (RaphePterygomandibularisRight.HasValue && FirstPremolarPositionUpperRight.HasValue && OcclusalPlane.HasValue && AxisOcclusal != Vec3.NaN)
				{
					var a = FirstPremolarPositionUpperRight.Value + (RaphePterygomandibularisRight.Value - FirstPremolarPositionUpperRight.Value) * 0.5;
					var axis = (RaphePterygomandibularisRight.Value - FirstPremolarPositionUpperRight.Value).Cross(AxisOcclusal).GetNormalized();
					return new CPlane(axis, a);
				}
				return null;
			}
		}

		/// <summary>
		/// Length along the left setup line between the molar point and the first premolar. Both
		/// points are projected first onto FinalSetupLineLowerLeft and then onto the occlusal
		/// plane, so only their spacing along the line within the occlusal plane is measured. Every
		/// input must be present and finite or valid.
		/// </summary>
		public double Distance3436
		{
			get
			{
				if (MolarPointLowerLeft.HasValue && !MolarPointLowerLeft.Value.isNaN_Or_Infinity && FirstPremolarPositionLowerLeft.HasValue && !FirstPremolarPositionLowerLeft.Value.isNaN_Or_Infinity && OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid && FinalSetupLineLowerLeft.HasValue && FinalSetupLineLowerLeft.Value.IsValid)
				{
					return OcclusalPlane.Value.projectPoint(FinalSetupLineLowerLeft.Value.projectPoint(MolarPointLowerLeft.Value)).distanceTo(OcclusalPlane.Value.projectPoint(FinalSetupLineLowerLeft.Value.projectPoint(FirstPremolarPositionLowerLeft.Value)));
				}

				// Only in OrthognathicModels mode, the upper-left points and setup line are used
				// when the lower set is incomplete.
				if (Mode == ModelAnalyseType.OrthognathicModels && MolarPointUpperLeft.HasValue && !MolarPointUpperLeft.Value.isNaN_Or_Infinity && FirstPremolarPositionUpperLeft.HasValue && !FirstPremolarPositionUpperLeft.Value.isNaN_Or_Infinity && OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid && FinalSetupLineUpperLeft.HasValue && FinalSetupLineUpperLeft.Value.IsValid)
				{
					return OcclusalPlane.Value.projectPoint(FinalSetupLineUpperLeft.Value.projectPoint(MolarPointUpperLeft.Value)).distanceTo(OcclusalPlane.Value.projectPoint(FinalSetupLineUpperLeft.Value.projectPoint(FirstPremolarPositionUpperLeft.Value)));
				}

				// NaN, not zero, signals that neither set was complete, so callers can tell a
				// missing measurement from a real one.
				return double.NaN;
			}
		}
		/// <summary>
		/// Right-side counterpart of Distance3436, with the same lower-first and orthognathic upper
		/// fallback order.
		/// </summary>
		public double Distance4446
		{
			get
			{
				if (MolarPointLowerRight.HasValue && !MolarPointLowerRight.Value.isNaN_Or_Infinity && FirstPremolarPositionLowerRight.HasValue && !FirstPremolarPositionLowerRight.Value.isNaN_Or_Infinity && OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid && FinalSetupLineLowerRight.HasValue && FinalSetupLineLowerRight.Value.IsValid)
				{
					return OcclusalPlane.Value.projectPoint(FinalSetupLineLowerRight.Value.projectPoint(MolarPointLowerRight.Value)).distanceTo(OcclusalPlane.Value.projectPoint(FinalSetupLineLowerRight.Value.projectPoint(FirstPremolarPositionLowerRight.Value)));
				}

				if (Mode == ModelAnalyseType.OrthognathicModels && MolarPointUpperRight.HasValue && !MolarPointUpperRight.Value.isNaN_Or_Infinity && FirstPremolarPositionUpperRight.HasValue && !FirstPremolarPositionUpperRight.Value.isNaN_Or_Infinity && OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid && FinalSetupLineUpperRight.HasValue && FinalSetupLineUpperRight.Value.IsValid)
				{
					return OcclusalPlane.Value.projectPoint(FinalSetupLineUpperRight.Value.projectPoint(MolarPointUpperRight.Value)).distanceTo(OcclusalPlane.Value.projectPoint(FinalSetupLineUpperRight.Value.projectPoint(FirstPremolarPositionUpperRight.Value)));
				}

				return double.NaN;
			}
		}
		/// <summary>
		/// Width taken from the first source available, in order: a positive NoseWidth, the
		/// occlusal-plane distance between the two first rugae, and then, in OrthognathicModels
		/// mode only, the distance between the upper and then the lower first premolars. Otherwise
		/// the result is NaN.
		/// </summary>
		public double Distance1323
		{
			get
			{
				if (NoseWidth.HasValue && NoseWidth.Value > 0)
				{
					return NoseWidth.Value;
				}
				// Both rugae are projected onto the occlusal plane, so any height difference
				// between them does not add to the width.
				if (FirstRugaLateralLeft.HasValue && !FirstRugaLateralLeft.Value.isNaN_Or_Infinity && FirstRugaLateralRight.HasValue && !FirstRugaLateralRight.Value.isNaN_Or_Infinity && OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid)
				{
					return OcclusalPlane.Value.projectPoint(FirstRugaLateralLeft.Value).distanceTo(OcclusalPlane.Value.projectPoint(FirstRugaLateralRight.Value));
				}

                if (Mode == ModelAnalyseType.OrthognathicModels && OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid)
				{
					if (FirstPremolarPositionUpperLeft.HasValue && !FirstPremolarPositionUpperLeft.Value.isNaN_Or_Infinity && FirstPremolarPositionUpperRight.HasValue && !FirstPremolarPositionUpperRight.Value.isNaN_Or_Infinity)
					{
						return OcclusalPlane.Value.projectPoint(FirstPremolarPositionUpperLeft.Value).distanceTo(OcclusalPlane.Value.projectPoint(FirstPremolarPositionUpperRight.Value));
					}
					if (FirstPremolarPositionLowerLeft.HasValue && !FirstPremolarPositionLowerLeft.Value.isNaN_Or_Infinity && FirstPremolarPositionLowerRight.HasValue && !FirstPremolarPositionLowerRight.Value.isNaN_Or_Infinity)
					{
						return OcclusalPlane.Value.projectPoint(FirstPremolarPositionLowerLeft.Value).distanceTo(OcclusalPlane.Value.projectPoint(FirstPremolarPositionLowerRight.Value));
					}
				}

				return double.NaN;
			}
		}

		/// <summary>
		/// Searches parts of type UpperJaw and then PlannedTeethOrDenture. Each loop runs to its
		/// end, so the last matching part of a type wins, and the second type is searched only when
		/// the first gave none.
		/// </summary>
		public ToothPart UpperJaw
		{
			get
			{
				if (m_upperJaw == null)
				{
					foreach (var tp in m_jaw.AllPartsOfType(ToothPartType.UpperJaw))
					{
						if (tp.IsUpper == true) m_upperJaw = tp;
					}
				}
				if (m_upperJaw == null)
				{
					foreach (var tp in m_jaw.AllPartsOfType(ToothPartType.PlannedTeethOrDenture))
					{
						if (tp.IsUpper == true) m_upperJaw = tp;
					}
				}
				return m_upperJaw;
			}
		}
		/// <summary>
		/// Searches the same part types in the same order as UpperJaw, keeping the last part whose
		/// IsLower is true.
		/// </summary>
		public ToothPart LowerJaw
		{
			get
			{
				if (m_lowerJaw == null)
				{
					foreach (var tp in m_jaw.AllPartsOfType(ToothPartType.UpperJaw))
					{
						if (tp.IsLower == true) m_lowerJaw = tp;
					}
				}
				if (m_lowerJaw == null)
				{
					foreach (var tp in m_jaw.AllPartsOfType(ToothPartType.PlannedTeethOrDenture))
					{
						if (tp.IsLower == true) m_lowerJaw = tp;
					}
				}
				return m_lowerJaw;
			}
		}

		/// <summary>
		/// Part that holds the metadata. Mode, RestoreFromMeshMetaData and GetToothPartForStorage
		/// all go through it, so the flag decides which jaw's stored analysis is read.
		/// </summary>
		public ToothPart ToothPartForStorage
		{
			get
			{
				if (m_applicapleTeethAreLowerOrUpper == false)
				{
					return UpperJaw;
				}
				return LowerJaw;
			}
		}

		/// <summary>
		/// The storage part of the jaw when no jaw is selected (the lower jaw, as ToothPartForStorage).
		/// </summary>
		public static ToothPart GetToothPartForStorage(Jaw jaw)
		{
			// The temporary instance is built with a null flag and creates no markers, so leaving
			// it undisposed releases nothing.
			return new ProstheticModelAnalysisData(null, jaw, null).ToothPartForStorage;
		}

		/// <summary>
		/// Always taken from the lower jaw, even when the storage part is the upper one. It is
		/// Vec3.NaN without a lower jaw, which makes every derived plane and both update methods
		/// return early.
		/// </summary>
		public Vec3 AxisOcclusal
		{
			get
			{
				var tp = LowerJaw;
				if (tp == null) return Vec3.NaN;
				return tp.AxisOcclusal;
			}
		}

		/// <summary>
		/// Moves a point onto the mesh along the axis (whichever way hits nearer) when it lies
		/// farther than maxDistance from the mesh. Null when it is near enough or nothing is hit.
		/// </summary>
		public static Vec3? ProjectPointOnMeshIfTooFar(Vec3 point, Vec3 axis, ToothPart mesh, double maxDistance)
		{
			// Returns null without a mesh, or when the nearest mesh point lies within maxDistance.
			// Otherwise it casts rays along both axis and −axis and returns the nearer hit.
			// Example with maxDistance 0.01: a point 0.5 away, with hits 0.5 along −axis and 3.0
			// along axis, returns the 0.5 hit; with no hit in either direction the result is null.
			if (mesh == null) return null;
			var nearest = mesh.findNearestPoint(point);
			if (nearest != null && nearest.LocationGlobal.distanceTo(point) <= maxDistance) return null;
			var hits = new[] { mesh.findRayIntersection(new Ray(point, axis), 0, double.MaxValue), mesh.findRayIntersection(new Ray(point, -axis), 0, double.MaxValue) };
			// Missing hits are dropped before ordering, so one hit in either direction is enough.
			var hit = hits.Where(h => h != null).OrderBy(h => h.LocationGlobal.distanceTo(point)).FirstOrDefault();
			return hit?.LocationGlobal;
		}

		/// <summary>
		/// Read from metadata on every access, so changing the stored value or the storage flag
		/// changes every mode-dependent property at once. A missing value gives Undefined, and any
		/// stored integer is cast as it is, even one outside the enum.
		/// </summary>
		public ModelAnalyseType Mode
		{
			get
			{
				var tp = ToothPartForStorage;
				if (tp != null)
				{
					var storedMode = tp.GetMeshData_Int("ModelAnalysis.Mode");
					return (ModelAnalyseType)(storedMode ?? (int)ModelAnalyseType.Undefined);
				}

				return ModelAnalyseType.Undefined;
			}
		}

		/// <summary>
		/// Read only by the lower outer correction planes: true makes them aim at the tuberculum,
		/// false at the molar point.
		/// </summary>
		public bool PlaceSecondMolar = true;

		/// <summary>
		/// Stores the references only. Nothing is read from metadata until RestoreFromMeshMetaData
		/// is called.
		/// </summary>
		public ProstheticModelAnalysisData(Viewer viewer, Jaw jaw, bool? ApplicapleTeethAreLowerOrUpper)
		{
			m_jaw = jaw;
			m_viewer = viewer;
			m_applicapleTeethAreLowerOrUpper = ApplicapleTeethAreLowerOrUpper;
		}

		/// <summary>
		/// Passes false, so the finalizer disposes no viewer objects and only sets the flag.
		/// </summary>
		~ProstheticModelAnalysisData()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool disposed = false;
		/// <summary>
		/// With disposing true it disposes each of the nine marker and curve fields that is not
		/// null and sets it to null. The flag makes later calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					if (RelievedPapillaeArea != null) { RelievedPapillaeArea.Dispose(); RelievedPapillaeArea = null; }
					if (PapillaIncisiva != null) { PapillaIncisiva.Dispose(); PapillaIncisiva = null; }
					if (PapillaIncisivaSphere != null) { PapillaIncisivaSphere.Dispose(); PapillaIncisivaSphere = null; }
					if (TuberculumAlveolareMandibulaeLeft != null) { TuberculumAlveolareMandibulaeLeft.Dispose(); TuberculumAlveolareMandibulaeLeft = null; }
					if (TuberculumAlveolareMandibulaeRight != null) { TuberculumAlveolareMandibulaeRight.Dispose(); TuberculumAlveolareMandibulaeRight = null; }
					if (TuberLeft != null) { TuberLeft.Dispose(); TuberLeft = null; }
					if (TuberRight != null) { TuberRight.Dispose(); TuberRight = null; }
					if (AlveolarRidgeLineLower != null) { AlveolarRidgeLineLower.Dispose(); AlveolarRidgeLineLower = null; }
					if (AlveolarRidgeLineUpper != null) { AlveolarRidgeLineUpper.Dispose(); AlveolarRidgeLineUpper = null; }
				}
			}
			disposed = true;
		}

		/// <summary>
		/// Rebuilds the analysis from the storage part's metadata. It returns at once without that
		/// part. Fields restored as splines are overwritten even with null. In HardPalate and
		/// OrthognathicModels mode a marker field is assigned only when a centre is found, so an
		/// older marker in it stays. The method ends with UpdateCommonCorrectionAreas, which needs
		/// the tuberculum curves, the planes and the points read above.
		/// </summary>
		public void RestoreFromMeshMetaData()
		{
			var jawPart = ToothPartForStorage;
            if (jawPart == null)
            {
                return;
            }

            // In these modes the papilla is a single point. A stored centre is preferred, and a
            // stored spline is used only to derive one.
            if (Mode == ModelAnalyseType.HardPalate || Mode == ModelAnalyseType.OrthognathicModels)
			{
				var cIcenter = jawPart.GetMeshData_Point("ModelAnalysis.PapillaIncisiva.Center", true);
				if (cIcenter == null)
				{
					// The spline is restored only to read its Location and is disposed right
					// after, so it never stays in the scene.
					var o = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.PapillaIncisiva", false);
					if (o != null)
					{
						o.CurrentClickTargetObjectSingle = UpperJaw;
						o.RecomputeRenderPoints();
						if (o.ControlPointCount > 0)
						{
							cIcenter = o.Location;

							// The point taken from the spline is moved to the nearest point on the
							// upper jaw. The stored centre is used as read.
							if (cIcenter != null && UpperJaw != null)
							{
								cIcenter = UpperJaw.findNearestPoint(cIcenter.Value).LocationGlobal;
							}
						}

						o.Dispose();
					}
				}
				if (cIcenter != null)
				{
					// The cast requires the part's scene to be a Viewer, or the cast throws. The
					// marker goes into that scene rather than m_viewer.
					var o = ((Viewer)jawPart.Scene).AddSphereMarker(cIcenter.Value, ProstheticModelAnalysisStyle.SphereMarkerRadius, ProstheticModelAnalysisStyle.SphereMarkerColorRed, true);
					o.Lighting = ProstheticModelAnalysisStyle.SphereLighting;
					o.Opacity = ProstheticModelAnalysisStyle.SphereMarkerPointOpacity;
					// OrthognathicModels puts the marker in the central incisors group, the same
					// choice CreateOrUpdatePapillaIncisivaSphereVisualization makes.
					if (Mode == ModelAnalyseType.OrthognathicModels)
					{
						o.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\CentralIncisors$";
					} else
					{
						o.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\PapillaIncisiva$";
					}
					PapillaIncisiva = o;
				}
			} else {
				// In other modes the papilla stays an editable curve on the upper jaw, with its
				// control points hidden.
				PapillaIncisiva = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.PapillaIncisiva", false);
				if (PapillaIncisiva != null)
				{
					var o = PapillaIncisiva as SplineCurveDrawingInterface;
					o.ControlPointRadius = ProstheticModelAnalysisStyle.SplineControlPointRadius;
					o.ControlPointRadiusNearMouse = ProstheticModelAnalysisStyle.SplineControlPointRadiusNearMouse;
					o.ColorOfLine = o.ColorOfErrors = ProstheticModelAnalysisStyle.SplineColor;
					o.ColorOfControlPoints = ProstheticModelAnalysisStyle.SplineControlPointColor;
					o.LineThickness = ProstheticModelAnalysisStyle.SplineThickness;
					o.CurrentClickTargetObjectSingle = UpperJaw;
					o.RecomputeRenderPoints();
					o.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\PapillaIncisiva$";
					o.HideControlPoints = true;
				}
			}
			RelievedPapillaeArea = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.RelievedPapillaeArea", false);
			if (RelievedPapillaeArea != null)
			{
				RelievedPapillaeArea.ControlPointRadius = ProstheticModelAnalysisStyle.SplineControlPointRadius;
				RelievedPapillaeArea.ControlPointRadiusNearMouse = ProstheticModelAnalysisStyle.SplineControlPointRadiusNearMouse;
				RelievedPapillaeArea.ColorOfLine = RelievedPapillaeArea.ColorOfErrors = ProstheticModelAnalysisStyle.SplineColor;
				RelievedPapillaeArea.ColorOfControlPoints = ProstheticModelAnalysisStyle.SplineControlPointColor;
				RelievedPapillaeArea.LineThickness = ProstheticModelAnalysisStyle.SplineThickness;
				RelievedPapillaeArea.CurrentClickTargetObjectSingle = UpperJaw;
				RelievedPapillaeArea.RecomputeRenderPoints();
				RelievedPapillaeArea.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\ReleavedPapillaArea$";
				RelievedPapillaeArea.HideControlPoints = true;
			}

			// The tuber centre comes from a stored centre or, failing that, from the spline's
			// Location. Then it is pulled onto the upper jaw when it lies more than 0.01 from it.
			if (Mode == ModelAnalyseType.HardPalate || Mode == ModelAnalyseType.OrthognathicModels)
			{
				var cIcenter = jawPart.GetMeshData_Point("ModelAnalysis.Tuber_Left_Center", true);
				if (cIcenter == null)
				{
					var o = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.Tuber_Left", false);
					if (o != null)
					{
						o.CurrentClickTargetObjectSingle = UpperJaw;
						o.RecomputeRenderPoints();
						if (o.ControlPointCount > 0)
						{
							cIcenter = o.Location;
						}
						o.Dispose();
					}
				}
				if (cIcenter != null)
				{
					// The projection runs along the lower jaw's occlusal axis. When no hit is
					// found the centre is kept unchanged.
					var p = ProjectPointOnMeshIfTooFar(cIcenter.Value, AxisOcclusal, UpperJaw, 0.01);
					if (p.HasValue)
					{
						cIcenter = p.Value;
					}
					var o = ((Viewer)jawPart.Scene).AddSphereMarker(cIcenter.Value, ProstheticModelAnalysisStyle.SphereMarkerRadius, ProstheticModelAnalysisStyle.SphereMarkerColorRed, true);
					o.Lighting = ProstheticModelAnalysisStyle.SphereLighting;
					o.Opacity = ProstheticModelAnalysisStyle.SphereMarkerPointOpacity;
					o.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\Tubers$";
					TuberLeft = o;
				}
			}
			else {
				TuberLeft = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.Tuber_Left", false);
				if (TuberLeft != null)
				{
					var o = TuberLeft as SplineCurveDrawingInterface;
					o.ControlPointRadius = ProstheticModelAnalysisStyle.SplineControlPointRadius;
					o.ControlPointRadiusNearMouse = ProstheticModelAnalysisStyle.SplineControlPointRadiusNearMouse;
					o.ColorOfLine = o.ColorOfErrors = ProstheticModelAnalysisStyle.SplineColor;
					o.ColorOfControlPoints = ProstheticModelAnalysisStyle.SplineControlPointColor;
					o.LineThickness = ProstheticModelAnalysisStyle.SplineThickness;
					o.CurrentClickTargetObjectSingle = UpperJaw;
					o.RecomputeRenderPoints();
					o.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\Tubers$";
					o.HideControlPoints = true;

				}
			}

			if (Mode == ModelAnalyseType.HardPalate || Mode == ModelAnalyseType.OrthognathicModels)
			{
				var cIcenter = jawPart.GetMeshData_Point("ModelAnalysis.Tuber_Right_Center", true);
				if (cIcenter == null)
				{
					var o = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.Tuber_Right", false);
					if (o != null)
					{
						o.CurrentClickTargetObjectSingle = UpperJaw;
						o.RecomputeRenderPoints();
						if (o.ControlPointCount > 0)
						{
							cIcenter = o.Location;
						}
						o.Dispose();
					}
				}
				if (cIcenter != null)
				{
					var p = ProjectPointOnMeshIfTooFar(cIcenter.Value, AxisOcclusal, UpperJaw, 0.01);
					if (p.HasValue)
					{
						cIcenter = p.Value;
					}

					var o = ((Viewer)jawPart.Scene).AddSphereMarker(cIcenter.Value, ProstheticModelAnalysisStyle.SphereMarkerRadius, ProstheticModelAnalysisStyle.SphereMarkerColorRed, true);
					o.Lighting = ProstheticModelAnalysisStyle.SphereLighting;
					o.Opacity = ProstheticModelAnalysisStyle.SphereMarkerPointOpacity;
					o.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\Tubers$";
					TuberRight = o;
				}
			}
			else {
				TuberRight = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.Tuber_Right", false);
				if (TuberRight != null)
				{
					var o = TuberRight as SplineCurveDrawingInterface;
					o.ControlPointRadius = ProstheticModelAnalysisStyle.SplineControlPointRadius;
					o.ControlPointRadiusNearMouse = ProstheticModelAnalysisStyle.SplineControlPointRadiusNearMouse;
					o.ColorOfLine = o.ColorOfErrors = ProstheticModelAnalysisStyle.SplineColor;
					o.ColorOfControlPoints = ProstheticModelAnalysisStyle.SplineControlPointColor;
					o.LineThickness = ProstheticModelAnalysisStyle.SplineThickness;
					o.CurrentClickTargetObjectSingle = UpperJaw;
					o.RecomputeRenderPoints();
					o.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\Tubers$";
					o.HideControlPoints = true;
				}
			}

			// Tuberculum markers belong to the lower jaw, so both the click target and the
			// projection mesh are LowerJaw.
			if (Mode == ModelAnalyseType.HardPalate || Mode == ModelAnalyseType.OrthognathicModels) {
				var cIcenter = jawPart.GetMeshData_Point("ModelAnalysis.TuberculumAlveolareMandibulae_Left_Center", true);
				if (cIcenter == null) {
					var o = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.TuberculumAlveolareMandibulae_Left", false);
					if (o != null)
					{
						o.CurrentClickTargetObjectSingle = LowerJaw;
                        o.RecomputeRenderPoints();
						if (o.ControlPointCount > 0)
						{
							cIcenter = o.Location;
						}
                        o.Dispose();
					}
				}
				if (cIcenter != null) {
					var p = ProjectPointOnMeshIfTooFar(cIcenter.Value, AxisOcclusal, LowerJaw, 0.01);
					if (p.HasValue)
					{
						cIcenter = p.Value;
					}
					var o = ((Viewer)jawPart.Scene).AddSphereMarker(cIcenter.Value, ProstheticModelAnalysisStyle.SphereMarkerRadius, ProstheticModelAnalysisStyle.SphereMarkerColorRed, true);
					o.Lighting = ProstheticModelAnalysisStyle.SphereLighting;
					o.Opacity = ProstheticModelAnalysisStyle.SphereMarkerPointOpacity;
					o.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\TuberculumAlveolareMandibulae$";
					TuberculumAlveolareMandibulaeLeft = o;
				}
			} else {
				TuberculumAlveolareMandibulaeLeft = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.TuberculumAlveolareMandibulae_Left", false);
				if (TuberculumAlveolareMandibulaeLeft != null)
				{
					var o = TuberculumAlveolareMandibulaeLeft as SplineCurveDrawingInterface;
					o.ControlPointRadius = ProstheticModelAnalysisStyle.SplineControlPointRadius;
					o.ControlPointRadiusNearMouse = ProstheticModelAnalysisStyle.SplineControlPointRadiusNearMouse;
					o.ColorOfLine = o.ColorOfErrors = ProstheticModelAnalysisStyle.SplineColor;
					o.ColorOfControlPoints = ProstheticModelAnalysisStyle.SplineControlPointColor;
					o.LineThickness = ProstheticModelAnalysisStyle.SplineThickness;
					o.CurrentClickTargetObjectSingle = LowerJaw;
					o.RecomputeRenderPoints();
					o.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\TuberculumAlveolareMandibulae$";
					o.HideControlPoints = true;
				}
			}

            if (Mode == ModelAnalyseType.HardPalate || Mode == ModelAnalyseType.OrthognathicModels) {
				var cIcenter = jawPart.GetMeshData_Point("ModelAnalysis.TuberculumAlveolareMandibulae_Right_Center", true);
				if (cIcenter == null) {
					var o = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.TuberculumAlveolareMandibulae_Right", false);
					if (o != null)
					{
						o.CurrentClickTargetObjectSingle = LowerJaw;
                        o.RecomputeRenderPoints();
						if (o.ControlPointCount > 0)
						{
							cIcenter = o.Location;
						}
                        o.Dispose();
					}
				}
				if (cIcenter != null) {
					// GetValueOrDefault keeps the unprojected centre when there is no hit, the
					// same outcome as the if-blocks used for the other markers.
					cIcenter = ProjectPointOnMeshIfTooFar(cIcenter.Value, AxisOcclusal, LowerJaw, 0.01).GetValueOrDefault(cIcenter.Value);


					var o = ((Viewer)jawPart.Scene).AddSphereMarker(cIcenter.Value, ProstheticModelAnalysisStyle.SphereMarkerRadius, ProstheticModelAnalysisStyle.SphereMarkerColorRed, true);
					o.Lighting = ProstheticModelAnalysisStyle.SphereLighting;
					o.Opacity = ProstheticModelAnalysisStyle.SphereMarkerPointOpacity;
					o.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\TuberculumAlveolareMandibulae$";
					TuberculumAlveolareMandibulaeRight = o;
				}
			} else {
				TuberculumAlveolareMandibulaeRight = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.TuberculumAlveolareMandibulae_Right", false);
				if (TuberculumAlveolareMandibulaeRight != null)
				{
					var o = TuberculumAlveolareMandibulaeRight as SplineCurveDrawingInterface;
					o.ControlPointRadius = ProstheticModelAnalysisStyle.SplineControlPointRadius;
					o.ControlPointRadiusNearMouse = ProstheticModelAnalysisStyle.SplineControlPointRadiusNearMouse;
					o.ColorOfLine = o.ColorOfErrors = ProstheticModelAnalysisStyle.SplineColor;
					o.ColorOfControlPoints = ProstheticModelAnalysisStyle.SplineControlPointColor;
					o.LineThickness = ProstheticModelAnalysisStyle.SplineThickness;
					o.CurrentClickTargetObjectSingle = LowerJaw;
					o.RecomputeRenderPoints();
					o.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\TuberculumAlveolareMandibulae$";
					o.HideControlPoints = true;
				}
			}

			// Lower ridge line, drawn onto the lower jaw.
			AlveolarRidgeLineLower = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.AlveolarRidgeLine_Lower", false);
			if (AlveolarRidgeLineLower != null)
			{
				AlveolarRidgeLineLower.ControlPointRadius = ProstheticModelAnalysisStyle.SplineControlPointRadius;
				AlveolarRidgeLineLower.ControlPointRadiusNearMouse = ProstheticModelAnalysisStyle.SplineControlPointRadiusNearMouse;
				AlveolarRidgeLineLower.ColorOfLine = AlveolarRidgeLineLower.ColorOfErrors = ProstheticModelAnalysisStyle.SplineColor;
				AlveolarRidgeLineLower.ColorOfControlPoints = ProstheticModelAnalysisStyle.SplineControlPointColor;
				AlveolarRidgeLineLower.LineThickness = ProstheticModelAnalysisStyle.SplineThickness;
				AlveolarRidgeLineLower.CurrentClickTargetObjectSingle = LowerJaw;
				// With the setting on, a lower jaw and a finite axis, render points are projected
				// along −AxisOcclusal. The upper line uses +AxisOcclusal, so each line is
				// projected away from the occlusal side of its own jaw. Otherwise the default
				// projection onto the click target is switched back on.
				if (DentalData.Config.ApplicationSettings.TotalProsthesisEnableOcclusalProjectionOfAlveolarRidgeLine && LowerJaw != null && !AxisOcclusal.isNaN_Or_Infinity)
				{
					AlveolarRidgeLineLower.CurrentClickTargetObjectDoNotProjectRenderPoints = true;
					ProstheticModelAnalysisProcessor.SetDirectionalProjectionToMeshSplineEvaluator(AlveolarRidgeLineLower, LowerJaw, -AxisOcclusal);
				}
				else {
					AlveolarRidgeLineLower.CurrentClickTargetObjectDoNotProjectRenderPoints = false;
				}
				AlveolarRidgeLineLower.RecomputeRenderPoints();
				AlveolarRidgeLineLower.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\AlveolarRidgeLines\\AlveolarRidgeLinesLower$";
				AlveolarRidgeLineLower.HideControlPoints = true;
			}
			AlveolarRidgeLineUpper = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(jawPart, "ModelAnalysis.AlveolarRidgeLine_Upper", false);
			if (AlveolarRidgeLineUpper != null)
			{
				AlveolarRidgeLineUpper.ControlPointRadius = ProstheticModelAnalysisStyle.SplineControlPointRadius;
				AlveolarRidgeLineUpper.ControlPointRadiusNearMouse = ProstheticModelAnalysisStyle.SplineControlPointRadiusNearMouse;
				AlveolarRidgeLineUpper.ColorOfLine = AlveolarRidgeLineUpper.ColorOfErrors = ProstheticModelAnalysisStyle.SplineColor;
				AlveolarRidgeLineUpper.ColorOfControlPoints = ProstheticModelAnalysisStyle.SplineControlPointColor;
				AlveolarRidgeLineUpper.LineThickness = ProstheticModelAnalysisStyle.SplineThickness;
				AlveolarRidgeLineUpper.CurrentClickTargetObjectSingle = UpperJaw;
				if (DentalData.Config.ApplicationSettings.TotalProsthesisEnableOcclusalProjectionOfAlveolarRidgeLine && UpperJaw != null && !AxisOcclusal.isNaN_Or_Infinity)
				{
					AlveolarRidgeLineUpper.CurrentClickTargetObjectDoNotProjectRenderPoints = true;
					ProstheticModelAnalysisProcessor.SetDirectionalProjectionToMeshSplineEvaluator(AlveolarRidgeLineUpper, UpperJaw, AxisOcclusal);
				}
				else {
					AlveolarRidgeLineUpper.CurrentClickTargetObjectDoNotProjectRenderPoints = false;
				}
				AlveolarRidgeLineUpper.RecomputeRenderPoints();
				AlveolarRidgeLineUpper.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\AlveolarRidgeLines\\AlveolarRidgeLinesUpper$";
				AlveolarRidgeLineUpper.HideControlPoints = true;
			}

			// A missing key yields null, so a value from an earlier restore is cleared rather than
			// kept.
			FirstRugaLateralLeft = jawPart.GetMeshData_Point("ModelAnalysis.FirstRugaLateral_Left", true);
			FirstRugaLateralRight = jawPart.GetMeshData_Point("ModelAnalysis.FirstRugaLateral_Right", true);
			RaphePterygomandibularisLeft = jawPart.GetMeshData_Point("ModelAnalysis.RaphePterygomandibularis_Left", true);
			RaphePterygomandibularisRight = jawPart.GetMeshData_Point("ModelAnalysis.RaphePterygomandibularis_Right", true);
			FirstPremolarPositionUpperLeft = jawPart.GetMeshData_Point("ModelAnalysis.FirstPremolarPosition_LeftUpper", true);
			FirstPremolarPositionUpperRight = jawPart.GetMeshData_Point("ModelAnalysis.FirstPremolarPosition_RightUpper", true);
			FirstPremolarPositionLowerLeft = jawPart.GetMeshData_Point("ModelAnalysis.FirstPremolarPosition_LeftLower", true);
			FirstPremolarPositionLowerRight = jawPart.GetMeshData_Point("ModelAnalysis.FirstPremolarPosition_RightLower", true);
			CheekFraenumLeft = jawPart.GetMeshData_Point("ModelAnalysis.CheekFraenum_Left", true);
			CheekFraenumRight = jawPart.GetMeshData_Point("ModelAnalysis.CheekFraenum_Right", true);
			LingualFrenulum = jawPart.GetMeshData_Point("ModelAnalysis.LingualFrenulum", true);
			FrontalRidgeLineCenter = jawPart.GetMeshData_Point("ModelAnalysis.FrontalRidgeLineCenter", true);
			MolarPointUpperLeft = jawPart.GetMeshData_Point("ModelAnalysis.MolarPoint_UpperLeft", true);
			MolarPointUpperRight = jawPart.GetMeshData_Point("ModelAnalysis.MolarPoint_UpperRight", true);
			MolarPointLowerLeft = jawPart.GetMeshData_Point("ModelAnalysis.MolarPoint_LowerLeft", true);
			MolarPointLowerRight = jawPart.GetMeshData_Point("ModelAnalysis.MolarPoint_LowerRight", true);
			StopLineLeft = jawPart.GetMeshData_Point("ModelAnalysis.StopLine_Left", true);
			StopLineRight = jawPart.GetMeshData_Point("ModelAnalysis.StopLine_Right", true);
			{
				// Only a point on the occlusal plane is stored. The normal is always the current
				// AxisOcclusal.
				var pp = jawPart.GetMeshData_Point("ModelAnalysis.OcclusalPlane.PointOnPlane", true);
				// Converting a Vec3 gives a value in every case, so the plane is built whenever
				// the point exists. With no lower jaw its normal is Vec3.NaN.
				Vec3? nn = AxisOcclusal;
				if (pp != null && nn != null)
				{
					OcclusalPlane = new CPlane(nn.Value, pp.Value);
				}
			}
			{
				// Median and labial planes need both a centre and a normal; with either missing
				// the field keeps its earlier value.
				var pp = jawPart.GetMeshData_Point("ModelAnalysis.RapheMedianPlaneUpperJaw.Center", true);
				var nn = jawPart.GetMeshData_Direction("ModelAnalysis.RapheMedianPlaneUpperJaw.Normal", true);
				if (pp != null && nn != null)
				{
					RapheMedianPlaneUpperJaw = new CPlane(nn.Value, pp.Value);
				}
			}
			{
				var pp = jawPart.GetMeshData_Point("ModelAnalysis.RapheMedianPlaneLowerJaw.Center", true);
				var nn = jawPart.GetMeshData_Direction("ModelAnalysis.RapheMedianPlaneLowerJaw.Normal", true);
				if (pp != null && nn != null)
				{
					RapheMedianPlaneLowerJaw = new CPlane(nn.Value, pp.Value);
				}
			}
			{
				var pp = jawPart.GetMeshData_Point("ModelAnalysis.LabialSurfacesLimitUpperJaw.Center", true);
				var nn = jawPart.GetMeshData_Direction("ModelAnalysis.LabialSurfacesLimitUpperJaw.Normal", true);
				if (pp != null && nn != null)
				{
					LabialSurfacesLimitUpperJaw = new CPlane(nn.Value, pp.Value);
				}
			}
			{
				var pp = jawPart.GetMeshData_Point("ModelAnalysis.LabialSurfacesLimitLowerJaw.Center", true);
				var nn = jawPart.GetMeshData_Direction("ModelAnalysis.LabialSurfacesLimitLowerJaw.Normal", true);
				if (pp != null && nn != null)
				{
					LabialSurfacesLimitLowerJaw = new CPlane(nn.Value, pp.Value);
				}
			}
			{
				// Final setup lines are rebuilt from a normal and the distance to the origin, the
				// form in which StoreToMeshMetaData's Line writes them.
				var nn = jawPart.GetMeshData_Direction("ModelAnalysis.FinalSetupLineLower_Left_Normal", true);
				var dd = jawPart.GetMeshData_Double("ModelAnalysis.FinalSetupLineLower_Left_DistanceToOrigin");
				if (nn != null && dd != null)
				{
					FinalSetupLineLowerLeft = new CPlane(nn.Value, dd.Value);
				}
			}
			{
				var nn = jawPart.GetMeshData_Direction("ModelAnalysis.FinalSetupLineLower_Right_Normal", true);
				var dd = jawPart.GetMeshData_Double("ModelAnalysis.FinalSetupLineLower_Right_DistanceToOrigin");
				if (nn != null && dd != null)
				{
					FinalSetupLineLowerRight = new CPlane(nn.Value, dd.Value);
				}
			}
			{
				var nn = jawPart.GetMeshData_Direction("ModelAnalysis.FinalSetupLineUpper_Left_Normal", true);
				var dd = jawPart.GetMeshData_Double("ModelAnalysis.FinalSetupLineUpper_Left_DistanceToOrigin");
				if (nn != null && dd != null)
				{
					FinalSetupLineUpperLeft = new CPlane(nn.Value, dd.Value);
				}
			}
			{
				var nn = jawPart.GetMeshData_Direction("ModelAnalysis.FinalSetupLineUpper_Right_Normal", true);
				var dd = jawPart.GetMeshData_Double("ModelAnalysis.FinalSetupLineUpper_Right_DistanceToOrigin");
				if (nn != null && dd != null)
				{
					FinalSetupLineUpperRight = new CPlane(nn.Value, dd.Value);
				}
			}

			NoseWidth = jawPart.GetMeshData_Double("ModelAnalysis.NoseWidth");

			// Common correction areas are not stored, so they are recomputed here from the data
			// just restored.
			UpdateCommonCorrectionAreas();
		}

		/// <summary>
		/// Sets all eight common correction fields to null.
		/// </summary>
		void InvalidateCommonCorrectionAreas()
		{
			CommonOuterCorrectionLowerLeft = CommonOuterCorrectionLowerRight = CommonOuterCorrectionUpperLeft = CommonOuterCorrectionUpperRight = CommonInnerCorrectionLowerLeft = CommonInnerCorrectionLowerRight = CommonInnerCorrectionUpperLeft = CommonInnerCorrectionUpperRight = null;
		}
		/// <summary>
		/// Recomputes only the common correction areas. The final setup line fields are not
		/// touched.
		/// </summary>
		public void UpdateCommonCorrectionAreas()
		{
			// Clearing first means an early return or an exception leaves the fields null rather
			// than stale.
			InvalidateCommonCorrectionAreas();

			// Apart from the planes, jaws and both tuberculum splines, only the lower-left first
			// premolar is checked. Any other missing landmark reaches FindFinalSetupLines through
			// its derived planes as default(CPlane).
			if (!OcclusalPlane.HasValue) return;
			if (AxisOcclusal.isNaN) return;
			if (!RapheMedianPlaneLowerJaw.HasValue) return;
			if (!RapheMedianPlaneUpperJaw.HasValue) return;
			if (UpperJaw == null) return;
			if (LowerJaw == null) return;
			if (!FirstPremolarPositionLowerLeft.HasValue) return;
			if (TuberculumAlveolareMandibulaeLeft == null || !(TuberculumAlveolareMandibulaeLeft is SplineCurveDrawingInterface)) return;
			if (TuberculumAlveolareMandibulaeRight == null || !(TuberculumAlveolareMandibulaeRight is SplineCurveDrawingInterface)) return;
			try
			{
				// The same variable is passed for all four final setup line outputs, so those
				// results are thrown away.
				var null_plane = new CPlane();
				// Outputs start as CPlane.NaN, so any that FindFinalSetupLines leaves unset end up
				// stored as NaN planes rather than null.
				CPlane cpOutCommonOuterCorrectionLowerLeft = CPlane.NaN, cpOutCommonOuterCorrectionLowerRight = CPlane.NaN, cpOutCommonOuterCorrectionUpperLeft = CPlane.NaN, cpOutCommonOuterCorrectionUpperRight = CPlane.NaN;
				CPlane cpOutCommonInnerCorrectionLowerLeft = CPlane.NaN, cpOutCommonInnerCorrectionLowerRight = CPlane.NaN, cpOutCommonInnerCorrectionUpperLeft = CPlane.NaN, cpOutCommonInnerCorrectionUpperRight = CPlane.NaN;

				// Each derived plane property is evaluated here. A null one goes in as
				// default(CPlane).
				ProstheticModelAnalysisProcessor.FindFinalSetupLines(OcclusalPlane.GetValueOrDefault(), RapheMedianPlaneLowerJaw.GetValueOrDefault(), RapheMedianPlaneUpperJaw.GetValueOrDefault(),
					BasicStaticLowerLeft.GetValueOrDefault(), BasicStaticLowerRight.GetValueOrDefault(), BasicStaticUpperLeft.GetValueOrDefault(), BasicStaticUpperRight.GetValueOrDefault(),
					OuterCorrectionLowerLeft.GetValueOrDefault(), OuterCorrectionLowerRight.GetValueOrDefault(), OuterCorrectionUpperLeft.GetValueOrDefault(), OuterCorrectionUpperRight.GetValueOrDefault(),
					InnerCorrectionLowerLeft.GetValueOrDefault(), InnerCorrectionLowerRight.GetValueOrDefault(), InnerCorrectionUpperLeft.GetValueOrDefault(), InnerCorrectionUpperRight.GetValueOrDefault(),
					 LowerJaw, UpperJaw,
					ref null_plane, ref null_plane, ref null_plane, ref null_plane,
					ref cpOutCommonOuterCorrectionLowerLeft, ref cpOutCommonOuterCorrectionLowerRight, ref cpOutCommonOuterCorrectionUpperLeft, ref cpOutCommonOuterCorrectionUpperRight,
					ref cpOutCommonInnerCorrectionLowerLeft, ref cpOutCommonInnerCorrectionLowerRight, ref cpOutCommonInnerCorrectionUpperLeft, ref cpOutCommonInnerCorrectionUpperRight);


				CommonOuterCorrectionLowerLeft = cpOutCommonOuterCorrectionLowerLeft;
				CommonOuterCorrectionLowerRight = cpOutCommonOuterCorrectionLowerRight;
				CommonOuterCorrectionUpperLeft = cpOutCommonOuterCorrectionUpperLeft;
				CommonOuterCorrectionUpperRight = cpOutCommonOuterCorrectionUpperRight;
				CommonInnerCorrectionLowerLeft = cpOutCommonInnerCorrectionLowerLeft;
				CommonInnerCorrectionLowerRight = cpOutCommonInnerCorrectionLowerRight;
				CommonInnerCorrectionUpperLeft = cpOutCommonInnerCorrectionUpperLeft;
				CommonInnerCorrectionUpperRight = cpOutCommonInnerCorrectionUpperRight;
			}
			catch (Exception ex)
			{
				// The exception message is shown to the user, and the fields remain null from the
				// clearing above.
				DentalConfig.SolverenMessageBox.Show(ex.Message);
			}
		}


		/// <summary>
		/// Writes the landmarks into the part's mesh metadata under the keys RestoreFromMeshMetaData reads: points and
		/// plane centres globally, the median and labial planes as centre and normal, the final setup lines as normal and
		/// distance to the origin, the curves as splines and the tuber and tuberculum markers also by their centres. A
		/// landmark without a value writes nothing.
		/// </summary>
		public void StoreToMeshMetaData(ToothPart toothPart)
		{
			// Local writers for one landmark each. Every one skips a missing value or an invalid
			// plane, so stored keys for absent landmarks are left as they were.
			void Point(string key, Vec3? p) { if (p.HasValue && !p.Value.isNaN_Or_Infinity) toothPart.SetMeshData_Point(key, p.Value, true); }
			void Plane(string key, CPlane? plane)
			{
				if (!plane.HasValue || !plane.Value.IsValid) return;
				// Median and labial planes are written as centre and normal under ".Center" and
				// ".Normal", the keys RestoreFromMeshMetaData reads.
				toothPart.SetMeshData_Point(key + ".Center", plane.Value.Point, true);
				toothPart.SetMeshData_Direction(key + ".Normal", plane.Value.Normal, true, true);
			}
			void Line(string key, CPlane? plane)
			{
				if (!plane.HasValue || !plane.Value.IsValid) return;
				// Final setup lines go in as "_Normal" and "_DistanceToOrigin", the form read back
				// by the CPlane(normal, distance) constructor.
				toothPart.SetMeshData_Direction(key + "_Normal", plane.Value.Normal, false, true);
				toothPart.SetMeshData_Double(key + "_DistanceToOrigin", plane.Value.DistanceToOrigin);
			}
			// A marker stored as a spline writes its curve; its centre is written in either form,
			// so sphere-mode restoring can use the "_Center" key.
			void Marker(string key, ViewerObject o, Vec3? center)
			{
				(o as SplineCurveDrawingInterface)?.StoreSplineCurveToMeshMetaData(toothPart, key);
				Point(key + "_Center", center);
			}

			// Only the point is written; on restore the normal comes from AxisOcclusal again.
			if (OcclusalPlane.HasValue && OcclusalPlane.Value.IsValid)
				toothPart.SetMeshData_Point("ModelAnalysis.OcclusalPlane.PointOnPlane", OcclusalPlane.Value.Point, true);
			(PapillaIncisiva as SplineCurveDrawingInterface)?.StoreSplineCurveToMeshMetaData(toothPart, "ModelAnalysis.PapillaIncisiva");
			// The centre comes from PapillaIncisivaSphere first, then from PapillaIncisiva when it
			// is a sphere marker rather than a spline.
			Point("ModelAnalysis.PapillaIncisiva.Center", PapillaIncisivaSphere?.Location ?? (PapillaIncisiva is SplineCurveDrawingInterface ? null : PapillaIncisiva?.Location));
			RelievedPapillaeArea?.StoreSplineCurveToMeshMetaData(toothPart, "ModelAnalysis.RelievedPapillaeArea");
			Marker("ModelAnalysis.Tuber_Left", TuberLeft, TuberLeftCenterOrNull);
			Marker("ModelAnalysis.Tuber_Right", TuberRight, TuberRightCenterOrNull);
			Marker("ModelAnalysis.TuberculumAlveolareMandibulae_Left", TuberculumAlveolareMandibulaeLeft, TuberculumAlveolareMandibulaeLeftCenterOrNull);
			Marker("ModelAnalysis.TuberculumAlveolareMandibulae_Right", TuberculumAlveolareMandibulaeRight, TuberculumAlveolareMandibulaeRightCenterOrNull);
			AlveolarRidgeLineLower?.StoreSplineCurveToMeshMetaData(toothPart, "ModelAnalysis.AlveolarRidgeLine_Lower");
			AlveolarRidgeLineUpper?.StoreSplineCurveToMeshMetaData(toothPart, "ModelAnalysis.AlveolarRidgeLine_Upper");
			Point("ModelAnalysis.FirstRugaLateral_Left", FirstRugaLateralLeft);
			Point("ModelAnalysis.FirstRugaLateral_Right", FirstRugaLateralRight);
			Point("ModelAnalysis.RaphePterygomandibularis_Left", RaphePterygomandibularisLeft);
			Point("ModelAnalysis.RaphePterygomandibularis_Right", RaphePterygomandibularisRight);
			Point("ModelAnalysis.FirstPremolarPosition_LeftUpper", FirstPremolarPositionUpperLeft);
			Point("ModelAnalysis.FirstPremolarPosition_RightUpper", FirstPremolarPositionUpperRight);
			Point("ModelAnalysis.FirstPremolarPosition_LeftLower", FirstPremolarPositionLowerLeft);
			Point("ModelAnalysis.FirstPremolarPosition_RightLower", FirstPremolarPositionLowerRight);
			Point("ModelAnalysis.CheekFraenum_Left", CheekFraenumLeft);
			Point("ModelAnalysis.CheekFraenum_Right", CheekFraenumRight);
			Point("ModelAnalysis.LingualFrenulum", LingualFrenulum);
			Point("ModelAnalysis.FrontalRidgeLineCenter", FrontalRidgeLineCenter);
			Point("ModelAnalysis.MolarPoint_UpperLeft", MolarPointUpperLeft);
			Point("ModelAnalysis.MolarPoint_UpperRight", MolarPointUpperRight);
			Point("ModelAnalysis.MolarPoint_LowerLeft", MolarPointLowerLeft);
			Point("ModelAnalysis.MolarPoint_LowerRight", MolarPointLowerRight);
			Point("ModelAnalysis.StopLine_Left", StopLineLeft);
			Point("ModelAnalysis.StopLine_Right", StopLineRight);
			Plane("ModelAnalysis.RapheMedianPlaneUpperJaw", RapheMedianPlaneUpperJaw);
			Plane("ModelAnalysis.RapheMedianPlaneLowerJaw", RapheMedianPlaneLowerJaw);
			Plane("ModelAnalysis.LabialSurfacesLimitUpperJaw", LabialSurfacesLimitUpperJaw);
			Plane("ModelAnalysis.LabialSurfacesLimitLowerJaw", LabialSurfacesLimitLowerJaw);
			Line("ModelAnalysis.FinalSetupLineLower_Left", FinalSetupLineLowerLeft);
			Line("ModelAnalysis.FinalSetupLineLower_Right", FinalSetupLineLowerRight);
			Line("ModelAnalysis.FinalSetupLineUpper_Left", FinalSetupLineUpperLeft);
			Line("ModelAnalysis.FinalSetupLineUpper_Right", FinalSetupLineUpperRight);
			// Unlike the other values, NoseWidth has no finiteness check.
			if (NoseWidth.HasValue)
				toothPart.SetMeshData_Double("ModelAnalysis.NoseWidth", NoseWidth);
		}

		/// <summary>
		/// Whether a left/right pair lies the other way round: the left point on the other side of the median plane than
		/// the reference point on the patient's left, and the right one on its side. Without any of them: no.
		/// </summary>
		public static bool LeftAndRightAreSwapped(CPlane? medianPlane, Vec3? left, Vec3? right, Vec3? leftReference)
		{
			// Example: leftReference at signed distance +2 gives side 1. A left point at −3 (sign
			// −1) and a right point at +4 (sign 1) make the result true. A reference lying on the
			// plane gives side 0 and false.
			if (medianPlane == null || !medianPlane.Value.IsValid || left == null || right == null || leftReference == null)
				return false;
			var side = Math.Sign(medianPlane.Value.SignedDistance(leftReference.Value));
			return side != 0
				&& Math.Sign(medianPlane.Value.SignedDistance(left.Value)) == -side
				&& Math.Sign(medianPlane.Value.SignedDistance(right.Value)) == side;
		}
		/// <summary>
		/// Removes every stored model analysis value ("ModelAnalysis.*") from the parts, so a new analysis starts empty.
		/// </summary>
		public static void DiscardPreviousAnalysis(IEnumerable<ToothPart> parts)
		{
			// A null list is treated as empty.
			foreach (var part in parts ?? Enumerable.Empty<ToothPart>())
			{
				// Only keys beginning with "ModelAnalysis." are cleared; other metadata on the
				// part stays.
				foreach (var key in part.GetMeshDataKeys().Where(k => k.StartsWith("ModelAnalysis.")))
				{
					part.ClearMeshData(key);
				}
			}
		}

		/// <summary>
		/// Computes the final setup lines together with the common correction areas from the planes of the analysis.
		/// Without the planes and landmarks they need (those UpdateCommonCorrectionAreas needs), nothing changes.
		/// </summary>
		public void UpdateFinalSetupLineAndCommonCorrectionAreasInternal()
		{
			// Same preconditions as UpdateCommonCorrectionAreas. Here nothing is cleared
			// beforehand, so on an early return or an exception all twelve fields keep their
			// previous values.
			if (!OcclusalPlane.HasValue || AxisOcclusal.isNaN || !RapheMedianPlaneLowerJaw.HasValue || !RapheMedianPlaneUpperJaw.HasValue) return;
			if (UpperJaw == null || LowerJaw == null || !FirstPremolarPositionLowerLeft.HasValue) return;
			if (!(TuberculumAlveolareMandibulaeLeft is SplineCurveDrawingInterface) || !(TuberculumAlveolareMandibulaeRight is SplineCurveDrawingInterface)) return;
			try
			{
				CPlane lowerLeft = CPlane.NaN, lowerRight = CPlane.NaN, upperLeft = CPlane.NaN, upperRight = CPlane.NaN;
				CPlane outerLowerLeft = CPlane.NaN, outerLowerRight = CPlane.NaN, outerUpperLeft = CPlane.NaN, outerUpperRight = CPlane.NaN;
				CPlane innerLowerLeft = CPlane.NaN, innerLowerRight = CPlane.NaN, innerUpperLeft = CPlane.NaN, innerUpperRight = CPlane.NaN;
				ProstheticModelAnalysisProcessor.FindFinalSetupLines(OcclusalPlane.GetValueOrDefault(), RapheMedianPlaneLowerJaw.GetValueOrDefault(), RapheMedianPlaneUpperJaw.GetValueOrDefault(),
					BasicStaticLowerLeft.GetValueOrDefault(), BasicStaticLowerRight.GetValueOrDefault(), BasicStaticUpperLeft.GetValueOrDefault(), BasicStaticUpperRight.GetValueOrDefault(),
					OuterCorrectionLowerLeft.GetValueOrDefault(), OuterCorrectionLowerRight.GetValueOrDefault(), OuterCorrectionUpperLeft.GetValueOrDefault(), OuterCorrectionUpperRight.GetValueOrDefault(),
					InnerCorrectionLowerLeft.GetValueOrDefault(), InnerCorrectionLowerRight.GetValueOrDefault(), InnerCorrectionUpperLeft.GetValueOrDefault(), InnerCorrectionUpperRight.GetValueOrDefault(),
					LowerJaw, UpperJaw,
					ref lowerLeft, ref lowerRight, ref upperLeft, ref upperRight,
					ref outerLowerLeft, ref outerLowerRight, ref outerUpperLeft, ref outerUpperRight,
					ref innerLowerLeft, ref innerLowerRight, ref innerUpperLeft, ref innerUpperRight);
				// Unlike UpdateCommonCorrectionAreas, the four final setup lines are kept here.
				// Any output left as CPlane.NaN is stored as such.
				FinalSetupLineLowerLeft = lowerLeft;
				FinalSetupLineLowerRight = lowerRight;
				FinalSetupLineUpperLeft = upperLeft;
				FinalSetupLineUpperRight = upperRight;
				CommonOuterCorrectionLowerLeft = outerLowerLeft;
				CommonOuterCorrectionLowerRight = outerLowerRight;
				CommonOuterCorrectionUpperLeft = outerUpperLeft;
				CommonOuterCorrectionUpperRight = outerUpperRight;
				CommonInnerCorrectionLowerLeft = innerLowerLeft;
				CommonInnerCorrectionLowerRight = innerLowerRight;
				CommonInnerCorrectionUpperLeft = innerUpperLeft;
				CommonInnerCorrectionUpperRight = innerUpperRight;
			}
			catch (Exception ex)
			{
				// The exception message is shown to the user and no field changes.
				DentalConfig.SolverenMessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Adds a sphere marker at the location into target (a left or right one, labelled so), or moves the one there.
		/// Without a viewer none is added.
		/// </summary>
		public void CreateOrUpdateSphereVisualization(Vec3 location, ref ViewerObject target, System.Drawing.Color color, double radius, bool lighting, string visibilityGroupName, bool highlightable, bool isLeft)
		{
			// An existing target is only moved. Colour, radius, lighting, group and label of the
			// call are ignored.
			if (target != null)
			{
				target.Location = location;
				return;
			}
			// Without a viewer, target stays null.
			if (m_viewer == null) return;
			var sphere = m_viewer.AddSphereMarker(location, radius, color, highlightable);
			sphere.Lighting = lighting;
			sphere.Opacity = ProstheticModelAnalysisStyle.SphereMarkerPointOpacity;
			sphere.VisibilityGroupName = visibilityGroupName;
			// Only a SphereObject can carry the translated "Left" or "Right" label.
			if (sphere is SphereObject labelled)
			{
				labelled.FontSize = 0.05;
				labelled.Text = DentalConfig.ConfigBase.Translation[isLeft ? "Left" : "Right"];
			}
			target = sphere;
		}

		/// <summary>The left or right tuber as a sphere marker at the location.</summary>
		public void CreateTuberVisualization(bool isLeft, Vec3 location)
		{
			// When the field holds a restored spline rather than a sphere, only that spline's
			// Location is set and no sphere is added.
			if (isLeft)
				CreateOrUpdateSphereVisualization(location, ref TuberLeft, ProstheticModelAnalysisStyle.SphereMarkerColorRed, ProstheticModelAnalysisStyle.SphereMarkerRadius, ProstheticModelAnalysisStyle.SphereLighting, "TotalProsthesis.ModelAnalysis\\Tubers$", true, true);
			else
				CreateOrUpdateSphereVisualization(location, ref TuberRight, ProstheticModelAnalysisStyle.SphereMarkerColorRed, ProstheticModelAnalysisStyle.SphereMarkerRadius, ProstheticModelAnalysisStyle.SphereLighting, "TotalProsthesis.ModelAnalysis\\Tubers$", true, false);
		}

		/// <summary>
		/// The papilla incisiva sphere at the location (moved there when it exists), in the visibility group of the
		/// analysis type as RestoreFromMeshMetaData puts it.
		/// </summary>
		public void CreateOrUpdatePapillaIncisivaSphereVisualization(Vec3 location, ModelAnalyseType mode)
		{
			// An existing sphere is only moved, and mode is not applied to it again.
			if (PapillaIncisivaSphere != null)
			{
				PapillaIncisivaSphere.Location = location;
				return;
			}
			if (m_viewer == null) return;
			var o = m_viewer.AddSphereMarker(location, ProstheticModelAnalysisStyle.SphereMarkerRadius, ProstheticModelAnalysisStyle.SphereMarkerColorRed, true);
			o.Lighting = ProstheticModelAnalysisStyle.SphereLighting;
			o.Opacity = ProstheticModelAnalysisStyle.SphereMarkerPointOpacity;
			// Uses the mode argument rather than the stored Mode, choosing between the same two
			// groups as RestoreFromMeshMetaData.
			o.VisibilityGroupName = mode == ModelAnalyseType.OrthognathicModels ? "TotalProsthesis.ModelAnalysis\\CentralIncisors$" : "TotalProsthesis.ModelAnalysis\\PapillaIncisiva$";
			PapillaIncisivaSphere = o;
		}
	}
}
