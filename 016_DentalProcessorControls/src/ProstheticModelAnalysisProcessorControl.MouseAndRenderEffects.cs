using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System.Windows.Media;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for Prosthetic Model Analysis.
	/// </summary>
	public partial class ProstheticModelAnalysisProcessorControl : IProcessorControl, IHotkeyHandler
	{
		/// <summary>
		/// Selects the saved articulator, or the user one if default not found.
		/// </summary>
		private void RestoreArticulatorSelection()
		{
			String folderName = m_Data.SelectedArticulator;
			// With no saved folder name or an empty list, the current selection stays as it is.
			if (folderName == null || ArticulatorModelList.Count == 0)
				return;
			var defaultJaw = ArticulatorModelList.FirstOrDefault(i => i.FolderName.Equals(folderName));
			if (defaultJaw != null)
			{
				articulatorComboBox.SelectedItem = defaultJaw;
				SelectedArticulatorFolderName = defaultJaw.FolderName;
				return;
			}
			// When the saved folder matches no entry, the user-defined entry is appended and
			// selected.
			ArticulatorModelList.Add(m_UserDefinedItem);
			articulatorComboBox.SelectedItem = m_UserDefinedItem;
			SelectedArticulatorFolderName = m_UserDefinedItem.FolderName;
		}

		/// <summary>
		/// Updates papilla incisiva center line intersections visualization when the sphere's
		/// position changes
		/// </summary>
		private void UpdatePapillaIncisivaCenterLineIntersectionVisualization()
		{
			// The point with respect to this plane should be computed
			// Define a plane that has a surface normal equal to the direction of the papilla incisiva line
			// We have to project it on the occlusal plane
			CPlane cCenterLinePlane = new CPlane(this.PapillaIncisivaMarkerLineProjectDirection().Cross(this.PapillaIncisivaMarkerLineDirection()), m_Data.PapillaIncisivaSphere.Location);

			// With no occlusal plane shown, the Z axis serves as the plane direction.
			Vec3 v3OcclusalPlaneDir = Vec3.AxisZ;
			if (m_Visualization.OcclusalPlane != null)
			{
				v3OcclusalPlaneDir = (m_Visualization.OcclusalPlane as CylinderObject).AxisDirection;
			}

			// Get the bounding box of the data set
			OBox3 cBoundingBox = m_Data.PapillaIncisiva.GetBoundingBoxO_XY(v3OcclusalPlaneDir);
			// Extend it in positive and negative x-axis direction, so that intersection objects are caluclated correctly
			cBoundingBox.ExtendAxisLengthOffset(v3OcclusalPlaneDir);

			// The callee may create or replace the list. The result is written back so the field
			// holds the current intersection objects.
			List<ViewerObject> l_PapillaIncisivaCenterLine = m_PapillaIncisivaCenterLine;

			// Line plane intersection
			ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref l_PapillaIncisivaCenterLine,
				cCenterLinePlane, UpperJaw,
				ProstheticModelAnalysisData.Style.SphereMarkerColorGreen,
				this.m_IntersectionLinesThickness, this.m_IntersectionLinesOpacity,
				cBoundingBox
				);

			m_PapillaIncisivaCenterLine = l_PapillaIncisivaCenterLine;

			// To ensure that the object is within the correct visibility group
			foreach (ViewerObject o in this.m_PapillaIncisivaCenterLine)
			{
				// Objects created by the call above need the group as well, so it is set again on
				// every update.
				o.VisibilityGroupName = "TotalProsthesis.ModelAnalysis\\PapillaIncisiva$";
			}
		}

		private String GetDefaultRenderEffectNameForToothPart(ToothPart tp)
		{
			string sMaterial = null;

			sMaterial = tp.RenderEffectMaterial;
			// RenderEffectMaterial takes precedence, and Material is used when it is null or
			// empty.
			if (String.IsNullOrEmpty(sMaterial))
			{
				sMaterial = tp.Material;
			}

			var effectSettings = DentalHelperLib.RenderEffectProvider.GetRenderEffectSettings(tp, tp.Teeth.Select(t => t.ToothNumber).ToList(), sMaterial, tp.ToothColor);

			if (effectSettings != null)
			{
				return effectSettings.RenderEffectName;
			}

			// Null means the provider found no settings for this part.
			return null;
		}


		private void CopyDefaultRenderEffectSettingsToToothPartWithoutChangingEffectName(ToothPart targetToothPart)
		{
			string sMaterial = null;

			sMaterial = targetToothPart.RenderEffectMaterial;
			if (String.IsNullOrEmpty(sMaterial))
			{
				sMaterial = targetToothPart.Material;
			}

			var teethNumbers = targetToothPart.Teeth.Select(t => t.ToothNumber).ToList();

			StringBuilder sb = new StringBuilder(1000);

			for (int i = 0; i < teethNumbers.Count; i++)
			{
				sb.Append(teethNumbers[i]);
			}

			// Tooth numbers are joined without a separator, so teeth 11 and 21 give "_1121_"
			// between part type and material.
			string renderEffectFile = "SollaDor_" + targetToothPart.PartType.ToString() + "_" + sb.ToString() + "_" + sMaterial;

			RenderEffectSettings.RenderEffectSettings effectSettings = DentalHelperLib.RenderEffectProvider.GetRenderEffectSettings(targetToothPart, teethNumbers, sMaterial, targetToothPart.ToothColor);

			if (effectSettings != null)
			{
				foreach (ColorParameter colorParameter in effectSettings.ColorParameters)
					targetToothPart.SetRenderEffectParameter(colorParameter.ShortName, (System.Drawing.Color)colorParameter.TypedValue);

				foreach (DoubleParameter doubleParameter in effectSettings.DoubleParameters)
					targetToothPart.SetRenderEffectParameter(doubleParameter.ShortName, (double)doubleParameter.TypedValue);

				foreach (IntParameter integerParameter in effectSettings.IntParameters)
					targetToothPart.SetRenderEffectParameter(integerParameter.ShortName, (int)integerParameter.TypedValue);

				foreach (TextParameter stringParameter in effectSettings.TextParameters)
					targetToothPart.SetRenderEffectParameter(stringParameter.ShortName, (string)stringParameter.TypedValue);

				foreach (Vec3Parameter vectorParameter in effectSettings.Vec3Parameters)
				{
					DentalBaseDotNet.Vec3 paramVec3Value = new DentalBaseDotNet.Vec3(vectorParameter.x, vectorParameter.y, vectorParameter.z);
					targetToothPart.SetRenderEffectParameter(vectorParameter.ShortName, paramVec3Value);
				}

				foreach (Vec4Parameter vectorParameter in effectSettings.Vec4Parameters)
				{
					DentalBaseDotNet.Vec4 paramVec4Value = new DentalBaseDotNet.Vec4(vectorParameter.x, vectorParameter.y, vectorParameter.z, vectorParameter.w);
					targetToothPart.SetRenderEffectParameter(vectorParameter.ShortName, paramVec4Value);
				}

				// The description is set only when settings were found. The effect name itself is
				// left as it is.
				targetToothPart.RenderEffect_ExternalDescription = renderEffectFile;
			}

		}

		/// <summary>		
		/// Apply the RenderEffect settings
		/// </summary>
		private void RestoreDefaultRenderEffects()
		{
			// Nothing is restored unless both jaws exist.
			if (LowerJaw == null || UpperJaw == null) return;

			// If either jaw shows an analysis area effect, the default effect is reapplied to both
			// jaws.
			if ((LowerJaw.RenderEffectName == "ModelAnalysis_AreaVis") ||
				(LowerJaw.RenderEffectName == "ModelAnalysis_AreaVis_Plaster") ||
				(UpperJaw.RenderEffectName == "ModelAnalysis_AreaVis") ||
				(UpperJaw.RenderEffectName == "ModelAnalysis_AreaVis_Plaster")
				)
			{
				RenderEffectProvider.ApplySollaDor(LowerJaw, true);
				RenderEffectProvider.ApplySollaDor(UpperJaw, true);
			}
			else
			{
				// A null shader-support value counts as no support. With shader support and no
				// area effect, nothing is changed.
				if (!this.GetScene().HasShaderSupport.GetValueOrDefault(false))
				{
					// The texture is removed from both jaws when either one has it enabled.
					if (LowerJaw.IsTextureEnabled(ProstheticModelAnalysisProcessor.TextureID)
						|| UpperJaw.IsTextureEnabled(ProstheticModelAnalysisProcessor.TextureID))
					{
						LowerJaw.RemoveTexture(ProstheticModelAnalysisProcessor.TextureID);
						UpperJaw.RemoveTexture(ProstheticModelAnalysisProcessor.TextureID);
					}
				}
			}
		}

		/// <summary>
		/// Returns the next expanded tab item or null
		/// </summary>
		private TabItem GetNextTabItem()
		{
			// Starting at 1 skips the current tab. Tabs whose analysis step is not Visible are
			// passed over.
			for (int i = 1; tabControl.SelectedIndex + i < tabControl.Items.Count; i++)
			{
				TabItem nextItem = tabControl.Items[tabControl.SelectedIndex + i] as TabItem;
				if (nextItem != null && m_AnalysisStepPerTab[nextItem].ItemVisibility == Visibility.Visible)
				{
					return nextItem;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the previous expanded tab item or null
		/// </summary>
		private TabItem GetPreviousTabItem()
		{
			// With no selection (index -1), the loop does not run and null is returned.
			for (int i = 1; tabControl.SelectedIndex - i >= 0; i++)
			{
				TabItem prevItem = tabControl.Items[tabControl.SelectedIndex - i] as TabItem;
				if (prevItem != null && m_AnalysisStepPerTab[prevItem].ItemVisibility == Visibility.Visible)
				{
					return prevItem;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the parent window
		/// </summary>
		/// <returns></returns>
		private DentalToolWindow GetParentWindow()
		{
			var visualParent = VisualTreeHelper.GetParent(this);

			// Returns null when the control is not hosted inside a DentalToolWindow.
			while (visualParent != null && !(visualParent is DentalToolWindow))
			{
				visualParent = VisualTreeHelper.GetParent(visualParent);
			}

			if (visualParent != null)
			{
				return visualParent as DentalToolWindow;
			}

			return null;
		}

		#region Visualization & Intersection


		/// <summary>
		/// Performs a lot of actual work that needs to be done on mouse move
		/// </summary>
		/// <param name="argsMayBeNull">Main event arguments</param>
		private void OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
		{
			// Dragging is ignored while view navigation is active, and only the left button drags.
			if (argsMayBeNull == null || this.GetScene().IsMouseViewIsActivated)
				return;
			if (argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left)
				return;

			if (m_IsMouseDownOn)
			{
				// While the button is held, each move repeats the mouse-down handling with the
				// move arguments.
				OnMouseDownObjectEvent(argsMayBeNull);
			}

			// check if the left mouse button is down while the mouse is above the papila incisiva sphere
			if (tabPapillaIncisiva.IsSelected && m_IsMouseDownOnPapillaIncisivaSphere)
			{
				// In these two modes the sphere follows the upper jaw surface. In all other modes
				// it must stay inside the closed papilla curve. When the ray misses, or the point
				// lies outside the curve, the sphere keeps its last position.
				if ((Mode == ProstheticModelAnalysisData.ModelAnalyseType.CoulterDental) || (Mode == ProstheticModelAnalysisData.ModelAnalyseType.ZirkonZahn))
				{
					// The papilla mover should stay on the teeth model
					if (UpperJaw != null)
					{
						ObjectPartInfo cRayInterSection = UpperJaw.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

						if (cRayInterSection == null)
							return;

						// Set the position of the papilla incisiva mover sphere
						m_Data.PapillaIncisivaSphere.Location = cRayInterSection.LocationGlobal;

						if (m_PapillaIncisivaLabialSurfaceDistanceArrow != null)
							m_PapillaIncisivaLabialSurfaceDistanceArrow.Location = (cRayInterSection.LocationGlobal + this.PapillaIncisivaLabialSurfaceProjectionPoint()) / 2.0;

						if (m_PapillaIncisivaLabialSurfaceDistanceText != null)
							m_PapillaIncisivaLabialSurfaceDistanceText.Location = (cRayInterSection.LocationGlobal + this.PapillaIncisivaLabialSurfaceProjectionPoint()) / 2.0;
					}
				}
				else
				{
					// The papilla mover needs to stay inside the papilla curve
					ObjectPartInfo cRayInterSection = (m_Data.PapillaIncisiva as SplineCurveDrawingInterface).CurrentClickTargetObjectSingle.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

					if (cRayInterSection == null || !m_processor.IsPointInsideOfClosedLinie(m_Data.PapillaIncisiva as SplineCurveDrawingInterface, cRayInterSection.LocationGlobal))
						return;


					// Set the position of the papilla incisiva mover sphere and "marker" sphere
					m_Data.PapillaIncisivaSphere.Location = cRayInterSection.LocationGlobal;					
					m_PapillaIncisivaMarkerSphere.Location = cRayInterSection.LocationGlobal;

					if (m_PapillaIncisivaLabialSurfaceDistanceArrow != null)
						m_PapillaIncisivaLabialSurfaceDistanceArrow.Location = (cRayInterSection.LocationGlobal + this.PapillaIncisivaLabialSurfaceProjectionPoint()) / 2.0;

					if (m_PapillaIncisivaLabialSurfaceDistanceText != null)
						m_PapillaIncisivaLabialSurfaceDistanceText.Location = (cRayInterSection.LocationGlobal + this.PapillaIncisivaLabialSurfaceProjectionPoint()) / 2.0;

					// Update the visualization
					this.UpdatePapillaIncisivaCenterLineIntersectionVisualization();
				}
			}
		}

		/// <summary>
		/// Mouse up event handler. Invoked when the processor's mouse leaves the view
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		private void OnMouseLeave(object sender, EventArgs e)
		{
			// We have to reset this two flags as the mouse up event not triggered outside of the view
			m_IsMouseDownOn = false;
			// -1 clears the selected object ID before the left/right markings are checked.
			m_CurrentlySelectedViewerObjectID = -1;
			CheckIfLeftRightMarkingsNeedToBeSwapped();
			IsRightMouseButtonPressed = false;
		}

		/// <summary>
		/// Mouse up event handler. Invoked when the processor's mouse is up.
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			// The right-button flag is cleared only on a right-button release.
			if (e != null && e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				// move with right mouse click
				IsRightMouseButtonPressed = false;
			}

			m_IsMouseDownOn = false;
			m_IsMouseDownOnPapillaIncisivaSphere = false;
			m_IsMouseDownOnRapheMedianRotationSphere = false;
			// Clearing the stored ray stops labial limit dragging until the next left mouse down.
			m_MouseRayOnLastUpdate = null;

			// reset the visibility of the papilla marker sphere
			if (m_PapillaIncisivaMarkerSphere != null)
			{
				// The marker sphere is hidden on every release.
				m_PapillaIncisivaMarkerSphere.Visible = false;
			}

			m_CurrentlySelectedViewerObjectID = -1;
			CheckIfLeftRightMarkingsNeedToBeSwapped();
		}

		/// <summary>
		/// Mouse down event handler. Invoked when the processor's mouse is down.
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			if (e == null)
				return;
			// The right-button flag is recorded before the navigation check, so it is set even
			// while view navigation is active.
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				// move with right mouse click
				IsRightMouseButtonPressed = true;
			}
			if (this.GetScene().IsMouseViewIsActivated)
				return;
			if (e.Button != System.Windows.Forms.MouseButtons.Left)
				return;

			// Ensure the mouse move is only executed on left mouse down
			m_MouseRayOnLastUpdate = this.GetScene().MouseRay;

			// Take it into account, one time, when the mouse button is down
			if (tabLabialSurfacesLimitUpperJaw.IsSelected || tabLabialSurfacesLimitLowerJaw.IsSelected)
			{
				// The move handler runs once here so that a click on a model places the labial
				// limit at once. The stored ray equals the current ray, so without an object under
				// the cursor both hit points coincide and the distance change is 0.
				this.OnMouseMove(sender, e);
			}
		}

		/// <summary>
		/// Mouse move event handler. Invoked when the processor's mouse is moved.
		/// Modyfies the location of the raphe median rotation sphere or the labial surface limit
		/// while the user drags with the left mouse button
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			// Ensure that the arguments are only evaluated in a particular mouse action
			if (tabRapheMedianPlaneUpperJaw.IsSelected || tabRapheMedianPlaneLowerJaw.IsSelected)
			{
				if (m_IsMouseDownOnRapheMedianRotationSphere)
				{
					CylinderObject rapheMedianPlane = (tabRapheMedianPlaneUpperJaw.IsSelected) ? m_Visualization.RapheMedianPlaneUpperJaw as CylinderObject : m_Visualization.RapheMedianPlaneLowerJaw as CylinderObject;
					CylinderObject occlusalPlane = m_Visualization.OcclusalPlane as CylinderObject;
					ToothPart jaw = (tabRapheMedianPlaneUpperJaw.IsSelected) ? UpperJaw : LowerJaw;

					if (m_RapheMedianRotationSphere != null && rapheMedianPlane != null && occlusalPlane != null && jaw != null)
					{
						// Plane without sphere translation
						Vec3 newMedianSphereLocation = m_RapheMedianRotationSphere.Location;
						CPlane cPlaneMedianWithoutTranslation = new CPlane(rapheMedianPlane.AxisDirection, rapheMedianPlane.Location);
						CPlane cPlaneOcclusal = new CPlane(occlusalPlane.AxisDirection, m_RapheMedianRotationSphere.Location);

						// The sphere prefers a point on the jaw surface. Otherwise the ray is
						// intersected with the occlusal plane through the sphere, and the result
						// is projected onto the median plane. If both miss, the sphere keeps its
						// location.
						ObjectPartInfo rayIntersection = jaw.findRayIntersection(Viewer.ViewerWithInputFocus.MouseRay);

						if (rayIntersection != null)
						{
							newMedianSphereLocation = rayIntersection.LocationGlobal;
						}
						// We have to recompute the ray plane intersection, as a mouse move event was not triggered
						else if (Viewer.ViewerWithInputFocus.MouseRay.Intersect(cPlaneOcclusal, ref newMedianSphereLocation))
						{
							newMedianSphereLocation = cPlaneMedianWithoutTranslation.projectPoint(newMedianSphereLocation);
						}


						m_RapheMedianRotationSphere.Location = newMedianSphereLocation;

						// Update the line items and the visualization
						this.InitRapheMedianPlaneHelpers(tabRapheMedianPlaneUpperJaw.IsSelected);
					}
				}

			}
			else if (tabLabialSurfacesLimitUpperJaw.IsSelected || tabLabialSurfacesLimitLowerJaw.IsSelected)
			{
				// Ensure the mouse move is only executed on left mouse down + has to ensure that only once in a down event set the variable
				if (e == null || this.GetScene().IsMouseViewIsActivated || (e.Button != System.Windows.Forms.MouseButtons.Left))
					return;

				// Holding the right button suspends labial limit dragging.
				if (IsRightMouseButtonPressed == true)
					return;

				// The ray is only set on a left mouse down and is cleared on mouse up. Moves
				// outside a left-button drag therefore do nothing here.
				if (!m_MouseRayOnLastUpdate.HasValue)
					return;
				Ray cMouseRay = this.GetScene().MouseRay;
				CylinderObject cLabialSurfaceLimit = (tabLabialSurfacesLimitUpperJaw.IsSelected) ? m_Visualization.LabialSurfaceLimitUpper as CylinderObject : m_Visualization.LabialSurfaceLimitLower as CylinderObject;
				var labialSurfaceBorder = (tabLabialSurfacesLimitUpperJaw.IsSelected) ? m_Visualization.LabialSurfacesLimitUpperJawBorder : m_Visualization.LabialSurfacesLimitLowerJawBorder;
				CylinderObject raphePlane = (tabLabialSurfacesLimitUpperJaw.IsSelected) ? m_Visualization.RapheMedianPlaneUpperJaw as CylinderObject : m_Visualization.RapheMedianPlaneLowerJaw as CylinderObject;
				CylinderObject occlusalPlane = m_Visualization.OcclusalPlane as CylinderObject;


				// It's allowed to create an infinite plane from the cylinder, as all the cylinders are infinity long
				CPlane cRapheMedianPlaneWithoutOffset = new CPlane(raphePlane.AxisDirection, raphePlane.Location);
				CPlane cOcclusalPlane = new CPlane(occlusalPlane.AxisDirection, occlusalPlane.Location);
				// The normal of the cOcclusal plane is perpendicular to the raphe plane and can be used as the basis for the new plane
				CPlane cLabialSurfaceLimitPlaneWithoutAlignment = new CPlane(cLabialSurfaceLimit.AxisDirection, cLabialSurfaceLimit.Location);
				// This normal is the cross product of the limit normal and the occlusal normal, so
				// it is perpendicular to both. The plane runs through the occlusal reference point
				// projected onto the limit plane.
				CPlane cLabialSurfacesLimitPlanePerpenticularToRaphePlaneAlong = new CPlane(
						cLabialSurfaceLimitPlaneWithoutAlignment.Normal.Cross(cOcclusalPlane.Normal),
						cLabialSurfaceLimitPlaneWithoutAlignment.projectPoint(cOcclusalPlane.Point));


				Vec3 v3MouseRayIntersectionOldPoint = new DentalBaseDotNet.Vec3();
				Vec3 v3MouseRayIntersectionNewPoint = new DentalBaseDotNet.Vec3();


				// First check if the mouse ray intersects with some object, if so apply the new linie point by it
				if (this.GetScene().ObjectsUnderCursorCount > 0)
				{
					ObjectPartInfo intersectionInfo = this.GetScene().ObjectsUnderCursor.FirstOrDefault();
					if (intersectionInfo != null)
					{
						Vec3 v3LabialSurfaceLimitPlaneMouseRayIntersect = new Vec3();
						if (tabLabialSurfacesLimitUpperJaw.IsSelected)
						{
							v3LabialSurfaceLimitPlaneMouseRayIntersect = cRapheMedianPlaneWithoutOffset.projectPoint(cOcclusalPlane.projectPoint(intersectionInfo.LocationGlobal));
							m_Data.LabialSurfacesLimitUpperJaw = new CPlane(cLabialSurfaceLimit.AxisDirection, v3LabialSurfaceLimitPlaneMouseRayIntersect);
							this.m_Visualization.CreateOrUpdateLabialSurfaceLimitWhileModelAnalysisIsActive(true);
						}
						else if (tabLabialSurfacesLimitLowerJaw.IsSelected)
						{
							v3LabialSurfaceLimitPlaneMouseRayIntersect = cRapheMedianPlaneWithoutOffset.projectPoint(cOcclusalPlane.projectPoint(intersectionInfo.LocationGlobal));
							m_Data.LabialSurfacesLimitLowerJaw = new CPlane(cLabialSurfaceLimit.AxisDirection, v3LabialSurfaceLimitPlaneMouseRayIntersect);
							this.m_Visualization.CreateOrUpdateLabialSurfaceLimitWhileModelAnalysisIsActive(false);
						}
					}
				}
				else
				{
					// Check if the mouse ray allows the movment of the limit plane
					// Select the plane which has a normal which is perpendicular to the mouse ray
					CPlane cBasePlane = new CPlane();

					if (tabLabialSurfacesLimitUpperJaw.IsSelected)
					{
						// Of the three planes, the one whose normal is most parallel to the mouse
						// ray wins (largest absolute dot product), so the ray meets it most
						// head-on. For example, a ray of (0,0,-1) against normals (0,0,1), (1,0,0)
						// and (0,1,0) gives 1, 0 and 0, so the first plane is chosen.
						cBasePlane = new List<CPlane>() { cOcclusalPlane, cLabialSurfacesLimitPlanePerpenticularToRaphePlaneAlong, cRapheMedianPlaneWithoutOffset }.OrderByDescending(
							plane => Math.Abs(cMouseRay.Direction.Dot(plane.Normal))).First();
					}
					else if (tabLabialSurfacesLimitLowerJaw.IsSelected)
					{
						cBasePlane = new List<CPlane>() { cOcclusalPlane, cLabialSurfacesLimitPlanePerpenticularToRaphePlaneAlong, cRapheMedianPlaneWithoutOffset }.OrderByDescending(
							plane => Math.Abs(cMouseRay.Direction.Dot(plane.Normal))).First();
					}

					// The old ray is the one stored on mouse down or on the last move that
					// shifted the limit, so each move shifts the limit by the change since then.
					// If either ray misses the base plane, the limit stays unchanged for this move.
					if (m_MouseRayOnLastUpdate.Value.Intersect(cBasePlane, ref v3MouseRayIntersectionOldPoint)
						&& cMouseRay.Intersect(cBasePlane, ref v3MouseRayIntersectionNewPoint)
						)
					{
						double dAngle = cLabialSurfaceLimitPlaneWithoutAlignment.distanceTo(v3MouseRayIntersectionNewPoint)
							- cLabialSurfaceLimitPlaneWithoutAlignment.distanceTo(v3MouseRayIntersectionOldPoint);

						Vec3 newLabialSurfaceLimitPlaneOffset = cLabialSurfaceLimitPlaneWithoutAlignment.Normal * dAngle;
						m_MouseRayOnLastUpdate = cMouseRay;

						if (tabLabialSurfacesLimitUpperJaw.IsSelected)
						{
							m_Data.LabialSurfacesLimitUpperJaw = new CPlane(cLabialSurfaceLimit.AxisDirection, cLabialSurfaceLimit.Location + newLabialSurfaceLimitPlaneOffset);
							this.m_Visualization.CreateOrUpdateLabialSurfaceLimitWhileModelAnalysisIsActive(true);
						}
						else if (tabLabialSurfacesLimitLowerJaw.IsSelected)
						{
							m_Data.LabialSurfacesLimitLowerJaw = new CPlane(cLabialSurfaceLimit.AxisDirection, cLabialSurfaceLimit.Location + newLabialSurfaceLimitPlaneOffset);
							this.m_Visualization.CreateOrUpdateLabialSurfaceLimitWhileModelAnalysisIsActive(false);
						}
					}
				}

				// Listeners are notified after every handled move on a labial tab, even when the
				// limit did not change.
				this.OnLabialSurfaceLimitChanged(tabLabialSurfacesLimitUpperJaw.IsSelected);
			}
		}

		#endregion

	}
}
