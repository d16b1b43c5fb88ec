using System;
using System.Collections.Generic;
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls
{
	/// <summary>
	/// What the scene shows of a model analysis: each CreateOrUpdate call takes the current value of its
	/// lines, planes or points from the analysis data (an item without a value is not shown). Drawing the
	/// items is the scene's.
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
		public bool OcclusalPlaneVisible { get; set; } = true;

		/// <summary>Whether the items of each jaw are shown; they follow the visibility of the jaw.</summary>
		public bool UpperJawItemsVisible { get; private set; } = true;
		public bool LowerJawItemsVisible { get; private set; } = true;

		private void Set(string name, object value)
		{
			if (value == null)
				Items.Remove(name);
			else
				Items[name] = value;
		}

		public void CreateOrUpdateOcclusalPlaneVisualization()
		{
			Set("OcclusalPlane", m_Data.OcclusalPlane);
		}

		public void CreateOrUpdateBasicStaticLineVisualization(double opacity)
		{
			Set("BasicStaticLowerLeft", m_Data.BasicStaticLowerLeft);
			Set("BasicStaticLowerRight", m_Data.BasicStaticLowerRight);
			Set("BasicStaticUpperLeft", m_Data.BasicStaticUpperLeft);
			Set("BasicStaticUpperRight", m_Data.BasicStaticUpperRight);
		}

		public void CreateOrUpdateMolarPointsVisualization(bool? upper = null, bool? left = null)
		{
			if (upper != false && left != false) Set("MolarPointUpperLeft", m_Data.MolarPointUpperLeft);
			if (upper != false && left != true) Set("MolarPointUpperRight", m_Data.MolarPointUpperRight);
			if (upper != true && left != false) Set("MolarPointLowerLeft", m_Data.MolarPointLowerLeft);
			if (upper != true && left != true) Set("MolarPointLowerRight", m_Data.MolarPointLowerRight);
		}

		public void CreateOrUpdateStopLineVisualization()
		{
			Set("StopLineLeft", m_Data.StopLineLeft);
			Set("StopLineRight", m_Data.StopLineRight);
		}

		public void CreateOrUpdateFirstPremolarPositionVisualization()
		{
			Set("FirstPremolarPositionLowerLeft", m_Data.FirstPremolarPositionLowerLeft);
			Set("FirstPremolarPositionLowerRight", m_Data.FirstPremolarPositionLowerRight);
			Set("FirstPremolarPositionUpperLeft", m_Data.FirstPremolarPositionUpperLeft);
			Set("FirstPremolarPositionUpperRight", m_Data.FirstPremolarPositionUpperRight);
		}

		public void UpdateFinalSetupLineVisualization()
		{
			Set("FinalSetupLineLowerLeft", m_Data.FinalSetupLineLowerLeft);
			Set("FinalSetupLineLowerRight", m_Data.FinalSetupLineLowerRight);
			Set("FinalSetupLineUpperLeft", m_Data.FinalSetupLineUpperLeft);
			Set("FinalSetupLineUpperRight", m_Data.FinalSetupLineUpperRight);
		}

		/// <summary>The final setup lines are shown as planes where the teeth stand.</summary>
		public void CreateOrUpdateFinalSetupPlaneVisualization(List<Tooth> teeth)
		{
			Set("FinalSetupPlanes", teeth.Count > 0 ? teeth : null);
		}

		public void CreateOrUpdateLabialSurfaceLimitsVisualization(List<Tooth> teeth)
		{
			Set("LabialSurfacesLimitUpperJaw", teeth.Count > 0 ? m_Data.LabialSurfacesLimitUpperJaw : null);
			Set("LabialSurfacesLimitLowerJaw", teeth.Count > 0 ? m_Data.LabialSurfacesLimitLowerJaw : null);
		}

		public void CreateOrUpdateRapheMedianPlaneVisualization()
		{
			Set("RapheMedianPlaneLowerJaw", m_Data.RapheMedianPlaneLowerJaw);
			Set("RapheMedianPlaneUpperJaw", m_Data.RapheMedianPlaneUpperJaw);
		}

		public void CreateOrUpdateFirstRugaLateralVisualization()
		{
			Set("FirstRugaLateralLeft", m_Data.FirstRugaLateralLeft);
			Set("FirstRugaLateralRight", m_Data.FirstRugaLateralRight);
		}

		public void CreateOrUpdateLingualFrenulumVisualization()
		{
			Set("LingualFrenulum", m_Data.LingualFrenulum);
		}

		/// <summary>The items of a jaw are shown while the jaw is (a missing jaw hides none).</summary>
		public void UpdateVisibilityFromJaws()
		{
			UpperJawItemsVisible = m_Data.UpperJaw?.Visible ?? true;
			LowerJawItemsVisible = m_Data.LowerJaw?.Visible ?? true;
		}

		public void Dispose()
		{
			Items.Clear();
		}
	}
}
