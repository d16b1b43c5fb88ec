/*
 * Shows one chosen smile design part as an outline, optionally with the photos or with the jaw
 * scans at half opacity, and overlays tooth measurements. The constructor builds the three part
 * setups. Apply adds a measurement tool, sets a static tape font flag and blackens the scene
 * background. CleanUp undoes all three, so it is meant to follow Apply on the same instance.
 */
using System.Drawing;
using System.Linq;
using DentalData;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewerObjects;

namespace DentalProcessorControls.SmileDesign.VisualSetups
{
	/// <summary>
	/// Показва само нужния тип дизайн и измерванията по зъбите
	/// </summary>
	internal class OutlineWithMeasurementsSetup : VisualSetup
	{
		private MeasurementTool _measurementTool;
		/// <summary>
		/// Background captured in Apply so CleanUp can put it back.
		/// </summary>
		private Color _lastBackColorOfScene;
		private ToothPartTypeCollection _teethTypes;

		public MeasurementTool MeasurementTool => _measurementTool;

		public OutlineWithMeasurementsSetup(OtherVisibleParts visibleParts, ToothPartTypeCollection teethTypes, SmileDesignPartType identifier, ViewMatrixType viewMatrixType, bool isPerspectiveImageViewerModeEnabled = false)
		{
			Name = "OutlineWithMeasurmentsSetup";
			SDDrawMode = SmileDesignDrawMode.Final;
			IsPerspectiveImageViewerModeEnabled = isPerspectiveImageViewerModeEnabled;
			ViewMatrixType = viewMatrixType;
			DrawToImageEnforceClearColorAlphaToZero = false;

			_teethTypes = teethTypes;

			PartSetupsXmlAttribute =
				[
				// Images
				new PartSetup
				{
					// The photos and the scans each show only when visibleParts selects them.
					IsVisible = visibleParts == OtherVisibleParts.Images,
					Targets = [
						new SmileDesignObjectIdentifier(SmileDesignPartType.RetractedOrSmile),
						new SmileDesignObjectIdentifier(SmileDesignPartType.Mouth)
					],
				},
				// Jaw scans
				new PartSetup
				{
					IsVisible = visibleParts == OtherVisibleParts.JawScans,
					Opacity = 0.5,
					Targets = [
						new SmileDesignObjectIdentifier(ToothPartType.UpperJaw),
						new SmileDesignObjectIdentifier(ToothPartType.LowerJaw)
					],
				},
				// Actual design STL
				new PartSetup
				{
					IsVisible = true,
					Outline = true,
					Targets = [
						new SmileDesignObjectIdentifier(){Identifier = identifier.ToString() },
					],
				},
			];
		}

		public override void Apply(SmileDesignModel model, Scene scene, Jaw jaw)
		{
			base.Apply(model, scene, jaw);

			// A null model still gets the base setup, but no measurement tool or background
			// change.
			if (model == null)
			{
				return;
			}

			// This is a static flag shared by every tape, so CleanUp resets it.
			MeasuringTape.IgnoreZoomInFontSize = true;
			// Only anterior parts whose type is in the given collection are measured.
			_measurementTool = new MeasurementTool(scene, jaw.AllParts.Where(x => _teethTypes.Contains(x.PartType) && x.IsPartAnterior()).ToList(), transparency: 0.85);

			_lastBackColorOfScene = scene.BackColor;
			scene.BackColor = Color.Black;
		}

		public override void CleanUp(SmileDesignModel model, Scene scene)
		{
			base.CleanUp(model, scene);

			// The tool is null if Apply returned early or never ran.
			_measurementTool?.Dispose();
			MeasuringTape.IgnoreZoomInFontSize = false;

			scene.BackColor = _lastBackColorOfScene;
		}
	}
}
