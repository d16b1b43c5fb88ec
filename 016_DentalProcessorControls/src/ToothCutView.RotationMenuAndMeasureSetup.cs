/*
 * Builds a "rotate cut view to" submenu for a group of tooth parts, and sets up the scene objects
 * for a two-point quick measurement. CreateGroupSelectorRotationContextMenu gathers the teeth of
 * the given parts, optionally narrowed by restriction teeth. It takes a single part's own axes or
 * sums per-tooth axes, adds a bridge insertion axis, and hands them to
 * CreateGroupSelectorRotationContextMenuEntriesFromAxis, which turns each usable axis or in-plane
 * projection into a menu item. Each click re-orients the cut inside an IgnoreAutoRotationLock and
 * then may flip it by 180 degrees via RotateToMakeFrontSideVisible. QuickMeasureHelper's
 * constructor creates hidden markers, arrows, text and a cylinder in both scenes and keeps them
 * for disposal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalBaseDotNet;
using DentalProcessors;
using DentalHelperLib;

// ReSharper disable RedundantArgumentDefaultValue

namespace DentalProcessorControls
{
	public partial class ToothCutView : ToothCutViewController
	{
		/// <summary>
		/// Returns false when the normalized target axis equals axis 1 of the cut rectangle's
		/// bounding box within single precision, so the item is greyed out when that axis already
		/// matches the cut.
		/// </summary>
		private bool EnableGroupSelectorRotitonControl(Vec3 axisToRotateTo)
		{
			var v1 = axisToRotateTo.GetNormalized();
			var v2 = _cutRectangle.BoundingBoxO.GetAxis(1).GetNormalized();
			return !v1.isAlmostEqual_SinglePrecision(v2);
		}

		/// <summary>
		/// Disabled only when both directions already match: right against box axis 0 and up
		/// against box axis 1. A differing right axis returns true without checking up.
		/// </summary>
		private bool EnableGroupSelectorRotitonControl(Vec3 right, Vec3 up)
		{
			var v1 = _cutRectangle.BoundingBoxO.GetAxis(0).GetNormalized();
			var v3 = _cutRectangle.BoundingBoxO.GetAxis(1).GetNormalized();
			var v2 = right.GetNormalized();
			if (v2.isAlmostEqual_SinglePrecision(v1))
			{
				var v4 = up.GetNormalized();
				return !v4.isAlmostEqual_SinglePrecision(v3);
			}
			return true;
		}

		/// <summary>
		/// Axes that are zero, NaN or infinite are dropped, so callers may pass Vec3.Zero for any
		/// axis they lack. Items are added in a fixed order: occlusal, insertion, buccal in
		/// occlusal plane, buccal in insertion plane, mesial in occlusal plane, mesial in insertion
		/// plane, then optionally a separator and the main-view entries. Each click handler
		/// captures the normalized axis variables.
		/// </summary>
		private void CreateGroupSelectorRotationContextMenuEntriesFromAxis(ToolStripMenuItem submenu, Vec3 axisOcclusal, Vec3 axisInsertion, Vec3 axisMesial, Vec3 axisBuccal, bool addMainViewRotDescription)
		{
			// With no cut rectangle, nothing is added at all, including the main-view entries.
			if (_cutRectangle == null)
				return;
			var hasOcclusal = false;
			var hasInsertion = false;
			var hasMesial = false;
			var hasBuccal = false;
			// Default planes are placeholders; they are only projected onto when the matching
			// has-flag is set.
			var planeOcclAxis = new CPlane();
			var planeInsAxis = new CPlane();
			if (!axisOcclusal.isZeroVector && !axisOcclusal.isNaN_Or_Infinity)
			{
				axisOcclusal.Normalize();
				// A plane through the origin with the axis as normal; projecting onto it removes
				// the component along the axis.
				planeOcclAxis = new CPlane(axisOcclusal, 0);
				hasOcclusal = true;
			}
			if (!axisInsertion.isZeroVector && !axisInsertion.isNaN_Or_Infinity)
			{
				axisInsertion.Normalize();
				planeInsAxis = new CPlane(axisInsertion, 0);
				hasInsertion = true;
			}
			if (!axisMesial.isZeroVector && !axisMesial.isNaN_Or_Infinity)
			{
				axisMesial.Normalize();
				hasMesial = true;
			}
			if (!axisBuccal.isZeroVector && !axisBuccal.isNaN_Or_Infinity)
			{
				axisBuccal.Normalize();
				hasBuccal = true;
			}
			if (hasOcclusal)
			{
				var toMainViewMenuItemDescription = ConfigBase.Translation["RotateViewToOcclusalDirection"];
				var rotateToMainViewMenuItem = new ToolStripMenuItem(toMainViewMenuItemDescription, null, (sender, args) =>
				{
					using (new IgnoreAutoRotationLock())
					{
						// First turn the cut so it contains the axis, then flip about that same
						// axis if needed; both run under the lock so auto-rotation does not
						// interfere.
						RotateCutViewToContainAxis(axisOcclusal);
						RotateToMakeFrontSideVisible(axisOcclusal);
					}
				});
				rotateToMainViewMenuItem.Enabled = EnableGroupSelectorRotitonControl(axisOcclusal);
				rotateToMainViewMenuItem.ToolTipText = ConfigBase.Translation["CutViewRotateToToolTip2"];
				submenu.DropDownItems.Add(rotateToMainViewMenuItem);
			}
			if (hasInsertion)
			{
				var toMainViewMenuItemDescription = ConfigBase.Translation["RotateViewToInsertionDirection"];
				var rotateToMainViewMenuItem = new ToolStripMenuItem(toMainViewMenuItemDescription, null, (sender, args) =>
				{
					using (new IgnoreAutoRotationLock())
					{
						RotateCutViewToContainAxis(axisInsertion);
						RotateToMakeFrontSideVisible(axisInsertion);
					}
				});
				rotateToMainViewMenuItem.Enabled = EnableGroupSelectorRotitonControl(axisInsertion);
				rotateToMainViewMenuItem.ToolTipText = ConfigBase.Translation["CutViewRotateToToolTip2"];
				submenu.DropDownItems.Add(rotateToMainViewMenuItem);
			}
			if (hasOcclusal)
			{
				if (hasBuccal)
				{
					// Buccal is projected into the plane perpendicular to the occlusal axis.
					// Example: occlusal (0,0,1), buccal (1,0,1) gives (1,0,0). If buccal is
					// parallel to occlusal the projection is zero and no item is added.
					var buccalProjectedOnPlaneOccl = planeOcclAxis.projectVector(axisBuccal);
					if (!buccalProjectedOnPlaneOccl.isZeroVector && !buccalProjectedOnPlaneOccl.isNaN_Or_Infinity)
					{
						buccalProjectedOnPlaneOccl.Normalize();
						var toMainViewMenuItemDescription = ConfigBase.Translation["RotateViewToBuccalDirectionInOcclusalPlane"];
						var rotateToMainViewMenuItem = new ToolStripMenuItem(toMainViewMenuItemDescription, null, (sender, args) =>
						{
							using (new IgnoreAutoRotationLock())
							{
								// The cut keeps its location; the projected buccal direction
								// becomes the right axis and the occlusal axis the up axis,
								// matching the order checked by the two-argument enable test.
								SetCut(_cutRectangle.Location, buccalProjectedOnPlaneOccl, axisOcclusal, true, false);
								RotateToMakeFrontSideVisible(axisOcclusal);
							}
						});
						rotateToMainViewMenuItem.Enabled = EnableGroupSelectorRotitonControl(buccalProjectedOnPlaneOccl, axisOcclusal);
						rotateToMainViewMenuItem.ToolTipText = ConfigBase.Translation["CutViewRotateToToolTip2"];
						submenu.DropDownItems.Add(rotateToMainViewMenuItem);
					}
				}
			}
			if (hasInsertion)
			{
				if (hasBuccal)
				{
					var buccalProjectedOnPlaneIns = planeInsAxis.projectVector(axisBuccal);
					if (!buccalProjectedOnPlaneIns.isZeroVector && !buccalProjectedOnPlaneIns.isNaN_Or_Infinity)
					{
						buccalProjectedOnPlaneIns.Normalize();
						var toMainViewMenuItemDescription = ConfigBase.Translation["RotateViewToBuccalDirectionInInsertionPlane"];
						var rotateToMainViewMenuItem = new ToolStripMenuItem(toMainViewMenuItemDescription, null, (sender, args) =>
						{
							using (new IgnoreAutoRotationLock())
							{
								// Same as the occlusal-plane case, but with the insertion axis as
								// up.
								SetCut(_cutRectangle.Location, buccalProjectedOnPlaneIns, axisInsertion, true, false);
								RotateToMakeFrontSideVisible(axisInsertion);
							}
						});
						rotateToMainViewMenuItem.Enabled = EnableGroupSelectorRotitonControl(buccalProjectedOnPlaneIns, axisInsertion);
						rotateToMainViewMenuItem.ToolTipText = ConfigBase.Translation["CutViewRotateToToolTip2"];
						submenu.DropDownItems.Add(rotateToMainViewMenuItem);
					}
				}
			}
			if (hasOcclusal)
			{
				if (hasMesial)
				{
					var mesialProjectedOnPlaneOccl = planeOcclAxis.projectVector(axisMesial);
					if (!mesialProjectedOnPlaneOccl.isZeroVector && !mesialProjectedOnPlaneOccl.isNaN_Or_Infinity)
					{
						mesialProjectedOnPlaneOccl.Normalize();
						var toMainViewMenuItemDescription = ConfigBase.Translation["RotateViewToMesialDirectionInOcclusalPlane"];
						var rotateToMainViewMenuItem = new ToolStripMenuItem(toMainViewMenuItemDescription, null, (sender, args) =>
						{
							using (new IgnoreAutoRotationLock())
							{
								// Mesial variant: the projected mesial direction becomes the right
								// axis, occlusal stays up.
								SetCut(_cutRectangle.Location, mesialProjectedOnPlaneOccl, axisOcclusal, true, false);
								RotateToMakeFrontSideVisible(axisOcclusal);
							}
						});
						rotateToMainViewMenuItem.Enabled = EnableGroupSelectorRotitonControl(mesialProjectedOnPlaneOccl, axisOcclusal);
						rotateToMainViewMenuItem.ToolTipText = ConfigBase.Translation["CutViewRotateToToolTip2"];
						submenu.DropDownItems.Add(rotateToMainViewMenuItem);
					}
				}
			}
			if (hasInsertion)
			{
				if (hasMesial)
				{
					var mesialProjectedOnPlaneIns = planeInsAxis.projectVector(axisMesial);
					if (!mesialProjectedOnPlaneIns.isZeroVector && !mesialProjectedOnPlaneIns.isNaN_Or_Infinity)
					{
						mesialProjectedOnPlaneIns.Normalize();
						var toMainViewMenuItemDescription = ConfigBase.Translation["RotateViewToMesialDirectionInInsertionPlane"];
						var rotateToMainViewMenuItem = new ToolStripMenuItem(toMainViewMenuItemDescription, null, (sender, args) =>
						{
							using (new IgnoreAutoRotationLock())
							{
								SetCut(_cutRectangle.Location, mesialProjectedOnPlaneIns, axisInsertion, true, false);
								RotateToMakeFrontSideVisible(axisInsertion);
							}
						});
						rotateToMainViewMenuItem.Enabled = EnableGroupSelectorRotitonControl(mesialProjectedOnPlaneIns, axisInsertion);
						rotateToMainViewMenuItem.ToolTipText = ConfigBase.Translation["CutViewRotateToToolTip2"];
						submenu.DropDownItems.Add(rotateToMainViewMenuItem);
					}
				}
			}
			// The main-view entries are added after a separator, independent of whether any axis
			// item was added.
			if (addMainViewRotDescription)
			{
				submenu.DropDownItems.Add(new ToolStripSeparator());
				CreateRotateToMainViewEntries(submenu, "RotateToMainView");
			}
		}

		/// <summary>
		/// Flips the cut 180 degrees about the given axis when the rectangle's local Z axis, in
		/// world coordinates, does not point against the scene's view direction (dot product zero
		/// or positive). Does nothing if scene, alignment interface or cut rectangle is missing.
		/// </summary>
		void RotateToMakeFrontSideVisible(Vec3 rotationAxis)
		{
			if (_scene == null || _alignmentEditInterface == null || _cutRectangle == null)
				return;

			var dirInWorld2 = _cutRectangle.MatrixToWorld.MultDirMatrix(Vec3.AxisZ);
			if (dirInWorld2.Dot(_scene.ViewDirection) < 0)
				return;

			// The rotation pivots about the alignment interface's location; clip planes and views
			// are refreshed afterward so the flip shows at once.
			_alignmentEditInterface.Transform(Matrix4.Rotation(rotationAxis, Math.PI, _alignmentEditInterface.Location));
			UpdateClipPlanes();
			UpdateViews(true);
		}

		/// <summary>
		/// Returns without adding anything when the item collection or parts are null. A null
		/// restriction list is treated as empty, meaning no restriction.
		/// </summary>
		public void CreateGroupSelectorRotationContextMenu(ToolStripItemCollection toolStripItemCollection, List<ToothPart> parts, List<Tooth> toothRestrictions)
		{
			if (toolStripItemCollection == null)
				return;
			if (parts == null)
				return;

			var submenu = new ToolStripMenuItem(ConfigBase.Translation["RotateCutViewTo"]);


			// Both lists are kept free of duplicates, since the same tooth can belong to several
			// parts. Only restriction teeth that occur in the given parts end up in the restricted
			// list.
			var allTooth = new List<Tooth>();
			var allToothRestricted = new List<Tooth>();
			if (toothRestrictions == null)
				toothRestrictions = new List<Tooth>();
			foreach (var tp in parts)
			{
				foreach (var t in tp.Teeth)
				{
					if (!allTooth.Contains(t))
						allTooth.Add(t);

					if (toothRestrictions.Contains(t))
					{
						if (!allToothRestricted.Contains(t))
							allToothRestricted.Add(t);
					}
				}
			}

			// Non-empty restrictions limit the axes to the restricted teeth within the given
			// parts. Otherwise every tooth of the given parts is used.
			var analyzedTeeth = allToothRestricted;

			// When no restriction tooth occurs in the parts (or there are none), every tooth of
			// the parts is used. A copy is taken so later code never aliases allTooth.
			if (analyzedTeeth.Count == 0)
				analyzedTeeth = new List<Tooth>(allTooth);

			var axisInsertion = Vec3.Zero;
			var axisOcclusal = Vec3.Zero;
			var axisBuccal = Vec3.Zero;
			var axisMesial = Vec3.Zero;

			// cases:
			//
			// parts.Count==1   analyzedTeeth.Count==1    
			// |                |
			//     single tooth
			//
			// parts.Count==1   analyzedTeeth.Count!=1
			// |                |                     |
			//     gingiva part      right margin
			//
			// parts.Count!=1   analyzedTeeth.Count==1    
			//   |   |    |     |
			//     single tooth
			//
			// parts.Count!=1   analyzedTeeth.Count>1    
			//   |   |    |     |
			//       gingiva parts and right margin parts 
			//

			ToothPart selectedPart = null;
			// A single part whose teeth all lie within the restrictions, or with no restrictions,
			// is analyzed as a whole: its own tooth list is used and its own axes become eligible
			// below.
			if (parts.Count == 1 && (toothRestrictions.Count == 0 || parts[0].Teeth.All(t => toothRestrictions.Contains(t))))
			{
				selectedPart = parts[0];
				analyzedTeeth = parts[0].Teeth;
			}

			// Axes are only computed when all analyzed teeth share the same jaw. Mixed upper and
			// lower teeth, or no teeth, leave every axis zero, so only the main-view entries can
			// appear.
			if (analyzedTeeth.Count > 0 && analyzedTeeth.All(a => a.IsLower == analyzedTeeth[0].IsLower))
			{
				axisInsertion = Tooth.AxisInsertionForBridge(analyzedTeeth);

				var usePartAxes = false;
				if (selectedPart != null)
				{
					var axisOcc = selectedPart.AxisOcclusal;
					// The part's axes are used only if its occlusal axis is finite and non-zero.
					// Its mesial axis is taken unchecked here; the entries method drops it if it
					// is zero or non-finite.
					if (!axisOcc.isNaN_Or_Infinity && !selectedPart.AxisOcclusal.isZeroVector)
					{
						// (the "visible" normal/up vector for right margin teeth is the occlusal axis for right margin)
						axisOcclusal = selectedPart.AxisOcclusal;
						axisMesial = selectedPart.AxisMesial;
						usePartAxes = true;
					}
				}

				if (!usePartAxes)
				{
					// Per-tooth axes are summed without normalizing; non-finite ones are skipped.
					// Example: mesial axes (1,0,0) and (0,1,0) sum to (1,1,0), later normalized to
					// about (0.707,0.707,0). Opposing axes can cancel to zero, which drops the
					// related items.
					foreach (var t in analyzedTeeth)
					{
						var axis = t.AxisOcclusal;
						if (!axis.isNaN_Or_Infinity)
							axisOcclusal += axis;

						axis = t.AxisMesial;
						if (!axis.isNaN_Or_Infinity)
							axisMesial += axis;
					}
				}

				// Buccal is always summed over the teeth, even when the part's own occlusal and
				// mesial axes were used.
				foreach (var t in analyzedTeeth)
				{
					var axis = t.AxisBuccal;
					if (!axis.isNaN_Or_Infinity)
						axisBuccal += axis;
				}
			}

			CreateGroupSelectorRotationContextMenuEntriesFromAxis(submenu, axisOcclusal, axisInsertion, axisMesial, axisBuccal, true);

			// The submenu is attached only if it got at least one entry.
			if (submenu.DropDownItems.Count > 0)
				toolStripItemCollection.Add(submenu);
		}

		private partial class QuickMeasureHelper : IDisposable
		{
			/// <summary>
			/// Colors are read from configuration once, when the helper is constructed.
			/// </summary>
			private readonly Color _arrowColor = Config.ColorParams.GetColor("ToothCutView.MeasurmentArrowColor");
			private readonly Color _arrowColorSnapped = Config.ColorParams.GetColor("ToothCutView.MeasurementArrowSnappedColor");
			private readonly Color _arrowColorUnSnapped = Config.ColorParams.GetColor("ToothCutView.MeasurementArrowUnSnappedColor");
			private readonly Color _textColor = Config.ColorParams.GetColor("ToothCutView.MeasurmentTextColor");

			/// <summary>
			/// Size of the sphere marker.
			/// </summary>
			private const double _ballMarkerSize = 0.01;

			/// <summary>
			/// Upper bound for the arrow body radius.
			/// </summary>
			private const double _arrowBodyRadiusMax = 1.0f;

			/// <summary>
			/// Scales the arrow body radius with zoom.
			/// </summary>
			private const double _arrowBodyRadiusZoomFactor = 0.01;

			/// <summary>
			/// Ratio of the body radius to the head radius.
			/// </summary>
			private const double _arrowBodyRadiusToArrowHeadRadius = 2.5;
			/// <summary>
			/// Exactly two measurement points, each with one marker in the secondary scene and one
			/// in the main scene.
			/// </summary>
			private MeasurementPoint[] _measurementPoints = new MeasurementPoint[2];
			/// <summary>
			/// Nullable, so "no distance yet" is distinct from a distance of zero.
			/// </summary>
			private double? lastPointDist;
			private GetPartsOfInterestDelegate _getPartsOfInterest;
			private bool snapRequired;
			/// <summary>
			/// Owns every object created in the constructor; Dispose disposes them through this
			/// list after the fields are cleared.
			/// </summary>
			List<IDisposable> _theDisposables = new List<IDisposable>();

			private CutViewControl _cutView;
			private CutViewRectangleObject _cutRectangle;
			private bool _enabled;
			private MeasurementPoint _selectedMarker;
			private CylinderObject _selectedCylinder;
			private ArrowObject _arrow;
			private ArrowObject _arrowInMainScene;
			private TextObject _text;

			/// <summary>
			/// Creates all visual objects hidden at the origin and disables their serialization so
			/// they are not saved with the scene. No event handlers are attached here; that happens
			/// in RegisterEvents.
			/// </summary>
			public QuickMeasureHelper(CutViewControl cutView, CutViewRectangleObject cutRect, GetPartsOfInterestDelegate getPartsOfInterest)
			{
				var textSize = 2.0;
				_getPartsOfInterest = getPartsOfInterest;
				_cutView = cutView;
				_cutRectangle = cutRect;

				for (int i = 0; i < _measurementPoints.Count(); ++i)
				{
					_measurementPoints[i] = new MeasurementPoint();
					_theDisposables.Add(_measurementPoints[i]);

					// The secondary-scene marker starts grey; the main-scene marker takes the cut
					// rectangle's color so it matches the cut in the primary view.
					_measurementPoints[i].marker = _cutView.SceneSecondary.AddSphereMarker(Vec3.Zero, _ballMarkerSize, Color.Gray, true);
					_measurementPoints[i].marker.Visible = false;
					_measurementPoints[i].marker.SerializationDisabled = true;
					_measurementPoints[i].marker.AlwaysDrawUnclipped = true;

					_measurementPoints[i].markerInMainScene = _cutView.ScenePrimary.AddSphereMarker(Vec3.Zero, _ballMarkerSize, Color.Gray, true);
					_measurementPoints[i].markerInMainScene.Visible = false;
					_measurementPoints[i].markerInMainScene.SerializationDisabled = true;
					_measurementPoints[i].markerInMainScene.AlwaysDrawUnclipped = true;

					_measurementPoints[i].markerInMainScene.ColorDiffuse = _cutRectangle.ColorDiffuse;
				}

				_arrow = _cutView.SceneSecondary.AddArrowMarker(Vec3.Zero, Vec3.Zero, _arrowColor);
				_theDisposables.Add(_arrow);
				_arrow.DrawStyle3D = DrawStyle3D.Points;
				_arrow.Lighting = false;
				_arrow.BodyHeadLengthRatio = 0.2;
				_arrow.BodyRadiusToLengthRatio = -0.1;
				_arrow.HeadRadiusToBodyRadiusRatio = 2.0;
				_arrow.Bidirectional = true;
				_arrow.SerializationDisabled = true;
				_arrow.AlwaysDrawUnclipped = true;

				// The main-scene arrow uses the cut rectangle's color rather than the configured
				// arrow color.
				_arrowInMainScene = _cutView.ScenePrimary.AddArrowMarker(Vec3.Zero, Vec3.Zero, _cutRectangle.ColorDiffuse);
				_theDisposables.Add(_arrowInMainScene);
				_arrowInMainScene.DrawStyle3D = DrawStyle3D.Points;
				_arrowInMainScene.BodyHeadLengthRatio = 0.2;
				_arrowInMainScene.BodyRadiusToLengthRatio = -0.1;
				_arrowInMainScene.HeadRadiusToBodyRadiusRatio = 2.0;
				_arrowInMainScene.Bidirectional = true;
				_arrowInMainScene.SerializationDisabled = true;

				// Starts with empty text; the size is the local textSize of 2.0.
				_text = _cutView.SceneSecondary.AddTextMarker(Vec3.Zero, "", textSize, _textColor);
				_theDisposables.Add(_text);
				_text.SerializationDisabled = true;
				_text.VerticalAlignment = 0.5;
				_text.AlwaysDrawUnclipped = true;

				// The cylinder starts degenerate, with zero direction and zero length at the
				// origin, and is drawn as lines.
				_selectedCylinder = _cutView.SceneSecondary.AddCylinderMarker(Vec3.Zero, 0.02,
					Vec3.Zero, 0,
					Config.ColorParams.GetColor("ToothCutView.MeasurmentArrowColor"), true);
				_theDisposables.Add(_selectedCylinder);
				_selectedCylinder.LineThickness = 2;
				_selectedCylinder.SerializationDisabled = true;
				_selectedCylinder.DrawStyle3D = DrawStyle3D.Lines;
				_selectedCylinder.AlwaysDrawUnclipped = true;
			}

			/// <summary>
			/// Unregistering first means repeated calls never attach the same handlers twice.
			/// </summary>
			private void RegisterEvents()
			{
				UnRegisterEvents();
				_cutView.SceneSecondary.OnMouseDownObject += OnMouseDownObject;
				_cutView.SceneSecondary.OnMouseMoveOverObject += OnMouseMoveOverObject;
				_cutView.SceneSecondary.MouseUp += OnMouseUp;
				_cutView.SceneSecondary.OnMouseUpObject += OnMouseUpObject;
				_cutView.SceneSecondary.OnBeginFrame += OnBeginFrame;
				_cutView.SceneSecondary.OnViewerKeyDown += SceneSecondary_KeyDown;
			}

			/// <summary>
			/// Events are detached and fields cleared before the owned objects are disposed; the
			/// disposal list still holds its own references, so clearing the fields does not skip
			/// any object. Clearing the list afterward means a second call disposes nothing again.
			/// </summary>
			public void Dispose()
			{
				_getPartsOfInterest = null;

				UnRegisterEvents();
				_cutView = null;
				_cutRectangle = null;
				for (int i = 0; i < _measurementPoints.Count(); ++i)
					_measurementPoints[i] = null;
				_arrow = null;
				_arrowInMainScene = null;
				_text = null;
				_selectedCylinder = null;

				foreach (var d in _theDisposables)
					d.Dispose();
				_theDisposables.Clear();
			}
		}
	}
}
