using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalData;
using DentalProcessors;

namespace DentalProcessorControls
{
	/// <summary>
	/// What the scene shows of a model analysis: each CreateOrUpdate call takes the current value of its
	/// lines, planes or points from the analysis data (an item without a value is not shown). The points are
	/// sphere markers and the planes disks (a filled one and its border) in the data's viewer; the lines where a
	/// plane cuts a jaw are the processor's. Without a viewer only the shown values are kept.
	/// </summary>
	public class ProstheticModelAnalysisDataVisualization : IDisposable
	{
		private readonly ProstheticModelAnalysisData m_Data;

		public ProstheticModelAnalysisDataVisualization(ProstheticModelAnalysisData data, bool editable = false)
		{
			m_Data = data;
			Editable = editable;
		}

		public bool Editable { get; }

		/// <summary>The items shown, by name, with the value each shows.</summary>
		public Dictionary<string, object> Items { get; } = new Dictionary<string, object>();

		/// <summary>Whether the occlusal plane is shown (its button toggles it).</summary>
		public bool OcclusalPlaneVisible
		{
			get => m_OcclusalPlaneVisible;
			set
			{
				m_OcclusalPlaneVisible = value;
				// Disk and border follow the flag together. When they do not exist yet, the flag
				// is kept for CreateOrUpdateOcclusalPlaneVisualization to apply.
				if (OcclusalPlane != null) OcclusalPlane.Visible = value;
				if (OcclusalPlaneBorder != null) OcclusalPlaneBorder.Visible = value;
			}
		}
		private bool m_OcclusalPlaneVisible = true;

		/// <summary>Whether the items of each jaw are shown; they follow the visibility of the jaw.</summary>
		public bool UpperJawItemsVisible { get; private set; } = true;
		public bool LowerJawItemsVisible { get; private set; } = true;

		#region Scene objects

		public ViewerObject OcclusalPlane, OcclusalPlaneBorder;
		public ViewerObject RapheMedianPlaneUpperJaw, RapheMedianPlaneUpperJawBorder;
		public ViewerObject RapheMedianPlaneLowerJaw, RapheMedianPlaneLowerJawBorder;
		public ViewerObject LabialSurfaceLimitUpper, LabialSurfacesLimitUpperJawBorder;
		public ViewerObject LabialSurfaceLimitLower, LabialSurfacesLimitLowerJawBorder;
		public ViewerObject FirstRugaLateralLeft, FirstRugaLateralRight;
		public ViewerObject FirstPremolarPositionUpperLeft, FirstPremolarPositionUpperRight;
		public ViewerObject FirstPremolarPositionLowerLeft, FirstPremolarPositionLowerRight;
		public ViewerObject RaphePterygomandibularisLeft, RaphePterygomandibularisRight;
		public ViewerObject CheekFraenumLeft, CheekFraenumRight;
		public ViewerObject LingualFrenulum;
		public ViewerObject FrontalRidgeLineCenter;
		public ViewerObject MolarPointUpperLeft, MolarPointUpperRight, MolarPointLowerLeft, MolarPointLowerRight;
		public ViewerObject StopLineLeft, StopLineRight;

		// The helper lines the processor draws while the molar points and stop lines are moved.
		public List<ViewerObject> MolarPointHelperlines = new List<ViewerObject>();
		public List<ViewerObject> StopLineHelperlines = new List<ViewerObject>();

		// The lines where the static, correction and final setup planes cut the jaws.
		public List<ViewerObject> BasicStaticLowerLeft, BasicStaticLowerRight, BasicStaticUpperLeft, BasicStaticUpperRight;
		public List<ViewerObject> InnerCorrectionLowerLeft, InnerCorrectionLowerRight, InnerCorrectionUpperLeft, InnerCorrectionUpperRight;
		public List<ViewerObject> OuterCorrectionLowerLeft, OuterCorrectionLowerRight, OuterCorrectionUpperLeft, OuterCorrectionUpperRight;
		public List<ViewerObject> FinalSetupLineLowerLeft, FinalSetupLineLowerRight, FinalSetupLineUpperLeft, FinalSetupLineUpperRight;

		#endregion

		/// <summary>
		/// The viewer is read from the data on every use and never kept here.
		/// </summary>
		private Viewer Viewer => m_Data.Viewer;

		/// <summary>
		/// A null value removes the entry, so Items lists only the items that have a value.
		/// </summary>
		private void Set(string name, object value)
		{
			if (value == null)
				Items.Remove(name);
			else
				Items[name] = value;
		}

		private void Remove(ref ViewerObject obj)
		{
			// The object is taken out of the viewer, when there is one, before it is disposed. The
			// reference is nulled so the next call creates a new one.
			if (obj == null) return;
			Viewer?.RemoveObject(obj);
			obj.Dispose();
			obj = null;
		}

		/// <summary>A sphere marker at the point (moved there when it exists); none without a point.</summary>
		private void Sphere(string name, ref ViewerObject obj, Vec3? point, System.Drawing.Color color, string visibilityGroupName, string text = null)
		{
			Set(name, point);
			// The value stays in Items even when it is NaN or infinite; only the marker is
			// dropped.
			if (point == null || point.Value.isNaN_Or_Infinity)
			{
				Remove(ref obj);
				return;
			}
			if (obj != null)
			{
				obj.Location = point.Value;
				return;
			}
			// Without a viewer only the Items entry is kept. A later call with a viewer creates
			// the marker.
			if (Viewer == null) return;
			// Every marker is created with this visualization's Editable flag.
			obj = Viewer.AddSphereMarker(point.Value, ProstheticModelAnalysisStyle.SphereMarkerRadius, color, Editable);
			obj.Lighting = ProstheticModelAnalysisStyle.SphereLighting;
			obj.Opacity = ProstheticModelAnalysisStyle.SphereMarkerPointOpacity;
			obj.VisibilityGroupName = visibilityGroupName;
			// The label is set only on a SphereObject. The text is a translation key, not shown
			// text.
			if (text != null && obj is SphereObject sphere)
			{
				sphere.FontSize = 0.05;
				sphere.Text = DentalConfig.ConfigBase.Translation[text];
			}
		}

		/// <summary>A plane as a disk (filled, and its border) around the jaw's centre; none without a valid plane.</summary>
		private void Plane(string name, ref ViewerObject plane, ref ViewerObject border, CPlane? value, ToothPart jaw, System.Drawing.Color color, string visibilityGroupName)
		{
			Set(name, value);
			if (value == null || !value.Value.IsValid)
			{
				Remove(ref plane);
				Remove(ref border);
				return;
			}
			var normal = value.Value.Normal;
			// The disk is centred where the jaw's centre projects onto the plane. Without a jaw,
			// or with a NaN or infinite centre, the plane's own point is used.
			var center = value.Value.projectPoint(jaw != null && !jaw.GetCenter().isNaN_Or_Infinity ? jaw.GetCenter() : value.Value.Point);
			// They are moved and turned in place only when both are cylinders; otherwise a new
			// pair is created.
			if (plane is CylinderObject p && border is CylinderObject b)
			{
				p.Location = b.Location = center;
				p.AxisDirection = b.AxisDirection = normal;
				return;
			}
			if (Viewer == null) return;
			// The radius scales with the jaw: a diagonal of 80 with a factor of 0.5 gives 40.
			// Without a jaw or with an empty box the radius is 1.
			double radius = jaw != null && jaw.BoundingBox.DiagonalLength > 0 ? jaw.BoundingBox.DiagonalLength * ProstheticModelAnalysisStyle.PlaneRadiusFactor : 1;
			plane = Viewer.AddCylinderMarker(center, radius, normal, 0, color, false);
			plane.Opacity = ProstheticModelAnalysisStyle.PlaneOpacity;
			plane.VisibilityGroupName = visibilityGroupName;
			// The border is a second cylinder with the same centre, radius and axis, drawn as
			// wireframe.
			border = Viewer.AddCylinderMarker(center, radius, normal, 0, color, false);
			border.DrawStyle3D = DrawStyle3D.Wireframe;
			border.LineThickness = ProstheticModelAnalysisStyle.PlaneBorderThickness;
			border.VisibilityGroupName = visibilityGroupName;
		}

		/// <summary>The lines where the plane cuts the jaw (the processor's); none without a valid plane.</summary>
		private void Lines(string name, ref List<ViewerObject> lines, CPlane? value, ToothPart jaw, System.Drawing.Color color, double opacity)
		{
			Set(name, value);
			// Without a jaw the lines are dropped just as for a missing or invalid plane. The list
			// becomes null and is recreated on the next call.
			if (value == null || !value.Value.IsValid || jaw == null)
			{
				lines?.ForEach(o => o.Dispose());
				lines = null;
				return;
			}
			lines ??= new List<ViewerObject>();
			// The processor creates or updates the lines in the list given by ref.
			ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref lines, value.Value, jaw, color, ProstheticModelAnalysisStyle.IntersectionLinesThickness, opacity);
		}

		public void CreateOrUpdateOcclusalPlaneVisualization()
		{
			// The occlusal disk is sized and centred on the lower jaw, or on the upper jaw when
			// there is no lower jaw.
			Plane("OcclusalPlane", ref OcclusalPlane, ref OcclusalPlaneBorder, m_Data.OcclusalPlane, m_Data.LowerJaw ?? m_Data.UpperJaw, ProstheticModelAnalysisStyle.OcclusalPlaneColor, "TotalProsthesis.ModelAnalysis\\OcclusalPlane$");
			// This re-applies the stored toggle, so a disk and border created just now take its
			// current state.
			OcclusalPlaneVisible = m_OcclusalPlaneVisible;
		}

		public void CreateOrUpdateBasicStaticLineVisualization(double opacity)
		{
			Lines("BasicStaticLowerLeft", ref BasicStaticLowerLeft, m_Data.BasicStaticLowerLeft, m_Data.LowerJaw, ProstheticModelAnalysisStyle.BasicStaticLinesColor, opacity);
			Lines("BasicStaticLowerRight", ref BasicStaticLowerRight, m_Data.BasicStaticLowerRight, m_Data.LowerJaw, ProstheticModelAnalysisStyle.BasicStaticLinesColor, opacity);
			Lines("BasicStaticUpperLeft", ref BasicStaticUpperLeft, m_Data.BasicStaticUpperLeft, m_Data.UpperJaw, ProstheticModelAnalysisStyle.BasicStaticLinesColor, opacity);
			Lines("BasicStaticUpperRight", ref BasicStaticUpperRight, m_Data.BasicStaticUpperRight, m_Data.UpperJaw, ProstheticModelAnalysisStyle.BasicStaticLinesColor, opacity);
		}

		/// <summary>The inner (and, with them, outer) correction lines of one side of a jaw.</summary>
		public void CreateOrUpdateInnerCorrectionVisualization(bool upper, bool left)
		{
			// Correction lines always use the style's opacity. The static lines take theirs from
			// the caller.
			var opacity = ProstheticModelAnalysisStyle.IntersectionLinesOpacity;
			// upper false and left false selects the lower right side.
			if (upper && left)
			{
				Lines("InnerCorrectionUpperLeft", ref InnerCorrectionUpperLeft, m_Data.InnerCorrectionUpperLeft, m_Data.UpperJaw, ProstheticModelAnalysisStyle.InnerCorrectionAreaLinesColor, opacity);
				Lines("OuterCorrectionUpperLeft", ref OuterCorrectionUpperLeft, m_Data.OuterCorrectionUpperLeft, m_Data.UpperJaw, ProstheticModelAnalysisStyle.OuterCorrectionAreaLinesColor, opacity);
			}
			else if (upper)
			{
				Lines("InnerCorrectionUpperRight", ref InnerCorrectionUpperRight, m_Data.InnerCorrectionUpperRight, m_Data.UpperJaw, ProstheticModelAnalysisStyle.InnerCorrectionAreaLinesColor, opacity);
				Lines("OuterCorrectionUpperRight", ref OuterCorrectionUpperRight, m_Data.OuterCorrectionUpperRight, m_Data.UpperJaw, ProstheticModelAnalysisStyle.OuterCorrectionAreaLinesColor, opacity);
			}
			else if (left)
			{
				Lines("InnerCorrectionLowerLeft", ref InnerCorrectionLowerLeft, m_Data.InnerCorrectionLowerLeft, m_Data.LowerJaw, ProstheticModelAnalysisStyle.InnerCorrectionAreaLinesColor, opacity);
				Lines("OuterCorrectionLowerLeft", ref OuterCorrectionLowerLeft, m_Data.OuterCorrectionLowerLeft, m_Data.LowerJaw, ProstheticModelAnalysisStyle.OuterCorrectionAreaLinesColor, opacity);
			}
			else
			{
				Lines("InnerCorrectionLowerRight", ref InnerCorrectionLowerRight, m_Data.InnerCorrectionLowerRight, m_Data.LowerJaw, ProstheticModelAnalysisStyle.InnerCorrectionAreaLinesColor, opacity);
				Lines("OuterCorrectionLowerRight", ref OuterCorrectionLowerRight, m_Data.OuterCorrectionLowerRight, m_Data.LowerJaw, ProstheticModelAnalysisStyle.OuterCorrectionAreaLinesColor, opacity);
			}
		}

		public void CreateOrUpdateMolarPointsVisualization(bool? upper = null, bool? left = null)
		{
			var red = ProstheticModelAnalysisStyle.SphereMarkerColorRed;
			const string group = "TotalProsthesis.ModelAnalysis\\MolarPoints$";
			// A null filter selects both values. For example, (true, null) updates the upper left
			// and upper right points only.
			if (upper != false && left != false) Sphere("MolarPointUpperLeft", ref MolarPointUpperLeft, m_Data.MolarPointUpperLeft, red, group, "Left");
			if (upper != false && left != true) Sphere("MolarPointUpperRight", ref MolarPointUpperRight, m_Data.MolarPointUpperRight, red, group, "Right");
			if (upper != true && left != false) Sphere("MolarPointLowerLeft", ref MolarPointLowerLeft, m_Data.MolarPointLowerLeft, red, group, "Left");
			if (upper != true && left != true) Sphere("MolarPointLowerRight", ref MolarPointLowerRight, m_Data.MolarPointLowerRight, red, group, "Right");
		}

		public void CreateOrUpdateStopLineVisualization()
		{
			var blue = ProstheticModelAnalysisStyle.SphereMarkerColorBlue;
			Sphere("StopLineLeft", ref StopLineLeft, m_Data.StopLineLeft, blue, "TotalProsthesis.ModelAnalysis\\StopLines$", "Left");
			Sphere("StopLineRight", ref StopLineRight, m_Data.StopLineRight, blue, "TotalProsthesis.ModelAnalysis\\StopLines$", "Right");
		}

		public void CreateOrUpdateFirstPremolarPositionVisualization(bool? upper = null, bool? left = null)
		{
			var green = ProstheticModelAnalysisStyle.SphereMarkerColorGreen;
			const string group = "TotalProsthesis.ModelAnalysis\\FirstPremolarPositions$";
			// The filters work as for the molar points: null selects both, and (false, true)
			// updates the lower left only.
			if (upper != true && left != false) Sphere("FirstPremolarPositionLowerLeft", ref FirstPremolarPositionLowerLeft, m_Data.FirstPremolarPositionLowerLeft, green, group, "Left");
			if (upper != true && left != true) Sphere("FirstPremolarPositionLowerRight", ref FirstPremolarPositionLowerRight, m_Data.FirstPremolarPositionLowerRight, green, group, "Right");
			if (upper != false && left != false) Sphere("FirstPremolarPositionUpperLeft", ref FirstPremolarPositionUpperLeft, m_Data.FirstPremolarPositionUpperLeft, green, group, "Left");
			if (upper != false && left != true) Sphere("FirstPremolarPositionUpperRight", ref FirstPremolarPositionUpperRight, m_Data.FirstPremolarPositionUpperRight, green, group, "Right");
		}

		/// <summary>
		/// NaN stands for no pressed point.
		/// </summary>
		public void UpdateFinalSetupLineVisualization() => UpdateFinalSetupLineVisualization(Vec3.NaN);

		/// <summary>The final setup lines, drawn from the data (the point where the mouse pressed on a jaw, NaN for
		/// none, changes no plane of the data).</summary>
		public void UpdateFinalSetupLineVisualization(Vec3 point)
		{
			var opacity = ProstheticModelAnalysisStyle.IntersectionLinesOpacity;
			var color = ProstheticModelAnalysisStyle.FinalSetupPlaneColor;
			Lines("FinalSetupLineLowerLeft", ref FinalSetupLineLowerLeft, m_Data.FinalSetupLineLowerLeft, m_Data.LowerJaw, color, opacity);
			Lines("FinalSetupLineLowerRight", ref FinalSetupLineLowerRight, m_Data.FinalSetupLineLowerRight, m_Data.LowerJaw, color, opacity);
			Lines("FinalSetupLineUpperLeft", ref FinalSetupLineUpperLeft, m_Data.FinalSetupLineUpperLeft, m_Data.UpperJaw, color, opacity);
			Lines("FinalSetupLineUpperRight", ref FinalSetupLineUpperRight, m_Data.FinalSetupLineUpperRight, m_Data.UpperJaw, color, opacity);
		}

		/// <summary>The final setup lines are shown as planes where the teeth stand.</summary>
		public void CreateOrUpdateFinalSetupPlaneVisualization(List<Tooth> teeth)
		{
			// Items holds the tooth list itself, and only while it has teeth. No scene object is
			// made here.
			Set("FinalSetupPlanes", teeth.Count > 0 ? teeth : null);
		}

		public void CreateOrUpdateLabialSurfaceLimitsVisualization(List<Tooth> teeth)
		{
			// The limits are listed only while there are teeth. Their planes are drawn only by
			// CreateOrUpdateLabialSurfaceLimitWhileModelAnalysisIsActive.
			Set("LabialSurfacesLimitUpperJaw", teeth.Count > 0 ? m_Data.LabialSurfacesLimitUpperJaw : null);
			Set("LabialSurfacesLimitLowerJaw", teeth.Count > 0 ? m_Data.LabialSurfacesLimitLowerJaw : null);
		}

		/// <summary>The labial surface limit of one jaw as a plane, while the analysis edits it.</summary>
		public void CreateOrUpdateLabialSurfaceLimitWhileModelAnalysisIsActive(bool upper)
		{
			if (upper)
				Plane("LabialSurfacesLimitUpperJaw", ref LabialSurfaceLimitUpper, ref LabialSurfacesLimitUpperJawBorder, m_Data.LabialSurfacesLimitUpperJaw, m_Data.UpperJaw, ProstheticModelAnalysisStyle.LabialSurfaceLimitColor, "TotalProsthesis.ModelAnalysis\\LabialSurfacesLimit$");
			else
				Plane("LabialSurfacesLimitLowerJaw", ref LabialSurfaceLimitLower, ref LabialSurfacesLimitLowerJawBorder, m_Data.LabialSurfacesLimitLowerJaw, m_Data.LowerJaw, ProstheticModelAnalysisStyle.LabialSurfaceLimitColor, "TotalProsthesis.ModelAnalysis\\LabialSurfacesLimit$");
		}

		public void CreateOrUpdateRapheMedianPlaneVisualization()
		{
			// This records the values only. The disks come from
			// CreateOrUpdateRapheMedianPlaneWhileModelAnalysisIsActiveVisualization.
			Set("RapheMedianPlaneLowerJaw", m_Data.RapheMedianPlaneLowerJaw);
			Set("RapheMedianPlaneUpperJaw", m_Data.RapheMedianPlaneUpperJaw);
		}

		/// <summary>The median plane of one jaw as a plane, while the analysis edits it.</summary>
		public void CreateOrUpdateRapheMedianPlaneWhileModelAnalysisIsActiveVisualization(bool upper)
		{
			if (upper)
				Plane("RapheMedianPlaneUpperJaw", ref RapheMedianPlaneUpperJaw, ref RapheMedianPlaneUpperJawBorder, m_Data.RapheMedianPlaneUpperJaw, m_Data.UpperJaw, ProstheticModelAnalysisStyle.PlaneColor, "TotalProsthesis.ModelAnalysis\\RapheMedianPlane$");
			else
				Plane("RapheMedianPlaneLowerJaw", ref RapheMedianPlaneLowerJaw, ref RapheMedianPlaneLowerJawBorder, m_Data.RapheMedianPlaneLowerJaw, m_Data.LowerJaw, ProstheticModelAnalysisStyle.PlaneColor, "TotalProsthesis.ModelAnalysis\\RapheMedianPlane$");
		}

		public void CreateOrUpdateFirstRugaLateralVisualization(bool? left = null)
		{
			var green = ProstheticModelAnalysisStyle.SphereMarkerColorGreen;
			if (left != false) Sphere("FirstRugaLateralLeft", ref FirstRugaLateralLeft, m_Data.FirstRugaLateralLeft, green, "TotalProsthesis.ModelAnalysis\\FirstRugaLateral$", "Left");
			if (left != true) Sphere("FirstRugaLateralRight", ref FirstRugaLateralRight, m_Data.FirstRugaLateralRight, green, "TotalProsthesis.ModelAnalysis\\FirstRugaLateral$", "Right");
		}

		public void CreateOrUpdateRaphePterygomandibularisVisualization(bool left)
		{
			var red = ProstheticModelAnalysisStyle.SphereMarkerColorRed;
			// With left false, only the right marker is updated.
			if (left) Sphere("RaphePterygomandibularisLeft", ref RaphePterygomandibularisLeft, m_Data.RaphePterygomandibularisLeft, red, "TotalProsthesis.ModelAnalysis\\RaphePterygomandibularis$", "Left");
			else Sphere("RaphePterygomandibularisRight", ref RaphePterygomandibularisRight, m_Data.RaphePterygomandibularisRight, red, "TotalProsthesis.ModelAnalysis\\RaphePterygomandibularis$", "Right");
		}

		public void CreateOrUpdateCheekFreanumVisualization(bool left)
		{
			var green = ProstheticModelAnalysisStyle.SphereMarkerColorGreen;
			if (left) Sphere("CheekFraenumLeft", ref CheekFraenumLeft, m_Data.CheekFraenumLeft, green, "TotalProsthesis.ModelAnalysis\\CheekFraenum$", "Left");
			else Sphere("CheekFraenumRight", ref CheekFraenumRight, m_Data.CheekFraenumRight, green, "TotalProsthesis.ModelAnalysis\\CheekFraenum$", "Right");
		}

		public void CreateOrUpdateLingualFrenulumVisualization()
		{
			Sphere("LingualFrenulum", ref LingualFrenulum, m_Data.LingualFrenulum, ProstheticModelAnalysisStyle.SphereMarkerColorGreen, "TotalProsthesis.ModelAnalysis\\LingualFrenulum$");
		}

		public void CreateOrUpdateFrontalRidgeLineCenterVisualization()
		{
			Sphere("FrontalRidgeLineCenter", ref FrontalRidgeLineCenter, m_Data.FrontalRidgeLineCenter, ProstheticModelAnalysisStyle.SphereMarkerColorBlue, "TotalProsthesis.ModelAnalysis\\FrontalRidgeLineCenter$");
		}

		/// <summary>The items of a jaw are shown while the jaw is (a missing jaw hides none).</summary>
		public void UpdateVisibilityFromJaws()
		{
			// A missing jaw counts as visible, so its items stay shown.
			UpperJawItemsVisible = m_Data.UpperJaw?.Visible ?? true;
			LowerJawItemsVisible = m_Data.LowerJaw?.Visible ?? true;
		}

		public void Dispose()
		{
			Items.Clear();
			// Only public instance fields are released here, so a new scene object or line list
			// must be a public field of type ViewerObject or List<ViewerObject> to be removed and
			// disposed. Items and other properties are not fields and are skipped.
			foreach (var f in GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
			{
				if (f.GetValue(this) is ViewerObject o)
				{
					Viewer?.RemoveObject(o);
					o.Dispose();
					// The field is nulled so that a later CreateOrUpdate call creates a new object
					// instead of moving a disposed one.
					f.SetValue(this, null);
				}
				else if (f.GetValue(this) is List<ViewerObject> l)
				{
					l.ForEach(x => { Viewer?.RemoveObject(x); x.Dispose(); });
					// The lists are emptied but kept, so a later Lines call fills the same list
					// again. A list field that is already null matches neither branch.
					l.Clear();
				}
			}
		}
	}
}
