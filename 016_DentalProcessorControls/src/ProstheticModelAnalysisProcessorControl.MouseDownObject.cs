/*
 * Lets the user place, pick and drag landmark markers and move the median planes on the jaw model,
 * driven by a left mouse press that hits a scene object and then by repeated calls while the press
 * lasts. After the early guards, the currently selected analysis tab decides which block runs;
 * most blocks share one pattern. On the first call of a press, m_IsMouseDownOn is still false: the
 * block sets it, tests which existing marker spheres the mouse ray hits in front of the surface,
 * and records the chosen marker in m_CurrentlySelectedViewerObjectID, with -1 meaning nothing is
 * selected. It creates a missing left, then right, marker at the hit point. On that call and on
 * later ones, the selected object follows the surface hit, and the matching m_Data value is
 * updated where the block copies it. IgnoreFurtherEvents on the event arguments marks the press as
 * consumed, and UpdateButtonState runs at the end of every call that passes the guards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DentalHelperLib;
using DentalBaseDotNet;
using DentalData;
using DentalConfig;
using DentalServices;
using DentalProcessors;
using System.Windows.Threading;
using DentalProcessors.Views;
using DentalNesting;
using System.Net.Mail;
using System.Windows.Media.Media3D;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using GalaSoft.MvvmLight.Messaging;
using WPFToothSelectionControlv2;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Drawing;

namespace DentalProcessorControls
{
	public partial class ProstheticModelAnalysisProcessorControl : IProcessorControl
	{
		/// <summary>
		/// Every guard below returns before UpdateButtonState, so a rejected press leaves the
		/// button state as it was. The blocks read and write the shared fields m_IsMouseDownOn and
		/// m_CurrentlySelectedViewerObjectID, which carry the selection from one call to the next.
		/// </summary>
		private void OnMouseDownObjectEvent(ViewerMouseEventArgs? argsMayBeNull)
		{
			// Without analysis data there are no landmarks to edit, so the press is ignored.
			if (m_Data == null)
			{
				return;
			}

			// A missing scene, or a scene whose IsMouseViewIsActivated is set, means this press is
			// not used for editing.
			if (GetScene() == null || GetScene().IsMouseViewIsActivated)
			{
				return;
			}

			// Only left-button presses that actually hit an object part get through.
			// ObjectPartInfo supplies the global ray, hit location and hit distance that every
			// block below relies on, so it must not be null.
			if (argsMayBeNull == null || argsMayBeNull.ObjectPartInfo == null || argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left)
			{
				return;
			}

			// Another handler has already consumed this press.
			if (argsMayBeNull.IgnoreFurtherEvents)
			{
				return;
			}

			// A left press made while the right button is held is ignored. Given the guard above,
			// this check comes down to IsRightMouseButtonPressed alone.
			if (IsRightMouseButtonPressed && argsMayBeNull.Button == System.Windows.Forms.MouseButtons.Left)
			{
				return;
			}

			//--------------------------------------

			if (tabPapillaIncisiva.IsSelected)
			{
				// When the papilla sphere already exists, a ray hit on it shows the marker sphere
				// and sets m_IsMouseDownOnPapillaIncisivaSphere. That flag is only set in this
				// method, so once set, repeated calls on the same press do nothing more here.
				if (m_Data.PapillaIncisivaSphere != null)
				{
					ObjectPartInfo? ip = m_Data.PapillaIncisivaSphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
					if (!m_IsMouseDownOnPapillaIncisivaSphere && ip != null)
					{
						if (m_PapillaIncisivaMarkerSphere != null)
						{
							m_PapillaIncisivaMarkerSphere.Visible = true;
						}

						m_IsMouseDownOnPapillaIncisivaSphere = true;
					}
				}
				else
				{
					// With no sphere yet, one is created at the hit point, but only in the Max or
					// Mand analysis modes.
					if (Mode == ProstheticModelAnalysisData.ModelAnalyseType.Max || Mode == ProstheticModelAnalysisData.ModelAnalyseType.Mand)
					{
						if (m_Data.PapillaIncisivaSphere == null)
						{
							m_Data.CreateOrUpdatePapillaIncisivaSphereVisualization(argsMayBeNull.ObjectPartInfo.LocationGlobal, Mode);
						}
					}
				}
			}

			// The tuber markers are edited only in Max mode. This block is an independent if and
			// not part of the else-if chain further down, so it can run in the same call as other
			// tab blocks whose tabs report IsSelected.
			if (tabTuber.IsSelected && Mode == ProstheticModelAnalysisData.ModelAnalyseType.Max)
			{
				// The selection is decided only on the first call of a press. Later calls skip
				// straight to the move step below.
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;
					//check if one tuber has been marked
					List<ViewerObject>? currentlyExistingMarkers = new List<ViewerObject>();
					if (m_Data.TuberLeft != null)
					{
						currentlyExistingMarkers.Add(m_Data.TuberLeft);
					}

					if (m_Data.TuberRight != null)
					{
						currentlyExistingMarkers.Add(m_Data.TuberRight);
					}

					bool mouseOnMarker = false;
					//check if mouse down is hovering over marker
					foreach (ViewerObject? obj in currentlyExistingMarkers)
					{
						if (obj is SphereObject sphere)
						{
							ObjectPartInfo? markerIP = sphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
							if (markerIP != null)
							{
								// A marker is grabbed when its hit is nearer to the ray origin
								// than the surface hit and it is not already the selected one. For
								// example, a surface hit at 52 and a marker hit at 50 grab the
								// marker. Pressing the marker that is already selected does not
								// count as a hit here, so with both markers placed that press
								// falls through and clears the selection.
								if (argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > markerIP.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphere.ViewerObjectID)
								{
									m_CurrentlySelectedViewerObjectID = sphere.ViewerObjectID;
									// Marking the event consumed keeps later handlers from acting
									// on a press that grabbed a marker.
									argsMayBeNull.IgnoreFurtherEvents = true;
									mouseOnMarker = true;
								}
							}
						}
					}
					// A press beside every marker places the first missing one, left before right.
					// When both markers exist, the selection is cleared so that the drag moves
					// nothing.
					if (!mouseOnMarker)
					{

						if (m_Data.TuberLeft == null || m_Data.TuberRight == null)
						{
							//at leaset one marker still needs to be set
							if (m_Data.TuberLeft == null)
							{
								// The ID is read back from m_Data.TuberLeft right after the call,
								// so CreateTuberVisualization is expected to have assigned that
								// field.
								m_Data.CreateTuberVisualization(true/*isLeft*/, argsMayBeNull.ObjectPartInfo.LocationGlobal);
								m_CurrentlySelectedViewerObjectID = m_Data.TuberLeft.ViewerObjectID;
							}
							else
							{
								m_Data.CreateTuberVisualization(false/*isLeft*/, argsMayBeNull.ObjectPartInfo.LocationGlobal);
								m_CurrentlySelectedViewerObjectID = m_Data.TuberRight.ViewerObjectID;
							}

							argsMayBeNull.IgnoreFurtherEvents = true;
						}
						else
						{
							m_CurrentlySelectedViewerObjectID = -1;
						}
					}
				}

				// On every call of the press, the selected object is moved to the current surface
				// hit, which gives the drag. The scene is searched linearly by ID and stops at the
				// first match. Only the scene object moves here.
				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					foreach (ViewerObject? v in GetScene().ViewerObjects)
					{
						if (v.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
						{
							v.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
							break;
						}
					}
				}
			}
			// This step runs only in Mand mode.
			if (tabTuberculumAlveolareMandibulae.IsSelected && Mode == ProstheticModelAnalysisData.ModelAnalyseType.Mand)
			{
				// This block mirrors the tuber block above for the mandibular markers, which are
				// red spheres built with CreateOrUpdateSphereVisualization.
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;
					//check if one marker has been marked
					List<ViewerObject>? currentlyExistingMarkers = new List<ViewerObject>();
					if (m_Data.TuberculumAlveolareMandibulaeLeft != null)
					{
						currentlyExistingMarkers.Add(m_Data.TuberculumAlveolareMandibulaeLeft);
					}
					if (m_Data.TuberculumAlveolareMandibulaeRight != null)
					{
						currentlyExistingMarkers.Add(m_Data.TuberculumAlveolareMandibulaeRight);
					}

					bool mouseOnMarker = false;
					//check if mouse down is hovering over marker
					foreach (ViewerObject? obj in currentlyExistingMarkers)
					{
						if (obj is SphereObject sphere)
						{
							ObjectPartInfo? markerIP = sphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
							if (markerIP != null)
							{
								if (argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > markerIP.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphere.ViewerObjectID)
								{
									m_CurrentlySelectedViewerObjectID = sphere.ViewerObjectID;
									argsMayBeNull.IgnoreFurtherEvents = true;
									mouseOnMarker = true;
								}
							}
						}
					}
					if (!mouseOnMarker)
					{
						if (m_Data.TuberculumAlveolareMandibulaeLeft == null || m_Data.TuberculumAlveolareMandibulaeRight == null)
						{
							//at leaset one marker still needs to be set
							if (m_Data.TuberculumAlveolareMandibulaeLeft == null)
							{
								// The marker field is passed by ref so that the helper can fill
								// it. Its ID is read from that field straight afterwards. The left
								// and right calls differ only in the field and the last flag, true
								// for left and false for right.
								m_Data.CreateOrUpdateSphereVisualization(argsMayBeNull.ObjectPartInfo.LocationGlobal,
									ref m_Data.TuberculumAlveolareMandibulaeLeft,
									ProstheticModelAnalysisData.Style.SphereMarkerColorRed,
									ProstheticModelAnalysisData.Style.SphereMarkerRadius,
									ProstheticModelAnalysisData.Style.SphereLighting,
									"TotalProsthesis.ModelAnalysis\\TuberculumAlveolareMandibulae$",
									true,
									true);

								m_CurrentlySelectedViewerObjectID = m_Data.TuberculumAlveolareMandibulaeLeft.ViewerObjectID;
							}
							else
							{
								m_Data.CreateOrUpdateSphereVisualization(argsMayBeNull.ObjectPartInfo.LocationGlobal,
									ref m_Data.TuberculumAlveolareMandibulaeRight,
									ProstheticModelAnalysisData.Style.SphereMarkerColorRed,
									ProstheticModelAnalysisData.Style.SphereMarkerRadius,
									ProstheticModelAnalysisData.Style.SphereLighting,
									"TotalProsthesis.ModelAnalysis\\TuberculumAlveolareMandibulae$",
									true,
									false);

								m_CurrentlySelectedViewerObjectID = m_Data.TuberculumAlveolareMandibulaeRight.ViewerObjectID;
							}

							argsMayBeNull.IgnoreFurtherEvents = true;
						}
						else
						{
							m_CurrentlySelectedViewerObjectID = -1;
						}
					}
				}

				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					foreach (ViewerObject? v in GetScene().ViewerObjects)
					{
						if (v.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
						{
							v.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
							break;
						}
					}
				}
			}
			//------------------------

			if (tabFirstRugaLateral.IsSelected)
			{
				// The first-ruga markers live in m_Visualization, while their positions live in
				// m_Data. On creation, the data point is written first and the visualization call
				// follows, and the new marker's ID is then read back from m_Visualization.
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;
					//check if one marker has been marked
					List<ViewerObject>? currentlyExistingMarkers = new List<ViewerObject>();
					if (m_Visualization.FirstRugaLateralLeft != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.FirstRugaLateralLeft);
					}

					if (m_Visualization.FirstRugaLateralRight != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.FirstRugaLateralRight);
					}

					bool mouseOnMarker = false;
					//check if mouse down is hovering over marker
					foreach (ViewerObject? obj in currentlyExistingMarkers)
					{
						if (obj is SphereObject sphere)
						{
							ObjectPartInfo? markerIP = sphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
							if (markerIP != null)
							{
								if (argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > markerIP.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphere.ViewerObjectID)
								{
									m_CurrentlySelectedViewerObjectID = sphere.ViewerObjectID;
									argsMayBeNull.IgnoreFurtherEvents = true;
									mouseOnMarker = true;
								}
							}
						}
					}
					if (!mouseOnMarker)
					{

						if (m_Visualization.FirstRugaLateralLeft == null || m_Visualization.FirstRugaLateralRight == null)
						{
							//at leaset one marker still needs to be set
							if (m_Visualization.FirstRugaLateralLeft == null)
							{
								// The data point must be set before
								// CreateOrUpdateFirstRugaLateralVisualization(true) runs, because
								// the marker is built for the left side right after it.
								m_Data.FirstRugaLateralLeft = argsMayBeNull.ObjectPartInfo.LocationGlobal;
								m_Visualization.CreateOrUpdateFirstRugaLateralVisualization(true);
								m_CurrentlySelectedViewerObjectID = m_Visualization.FirstRugaLateralLeft.ViewerObjectID;
							}
							else
							{
								m_Data.FirstRugaLateralRight = argsMayBeNull.ObjectPartInfo.LocationGlobal;
								m_Visualization.CreateOrUpdateFirstRugaLateralVisualization(false);
								m_CurrentlySelectedViewerObjectID = m_Visualization.FirstRugaLateralRight.ViewerObjectID;
							}

							argsMayBeNull.IgnoreFurtherEvents = true;
						}
						else
						{
							m_CurrentlySelectedViewerObjectID = -1;
						}
					}
				}

				// Dragging moves only the scene object here. m_Data.FirstRugaLateralLeft and
				// m_Data.FirstRugaLateralRight keep the values written when the markers were
				// created.
				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					foreach (ViewerObject? v in GetScene().ViewerObjects)
					{
						if (v.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
						{
							v.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;

							break;
						}
					}

				}
			}

			//------------------------

			if (tabFirstPremolarPosition_Upper.IsSelected)
			{
				// This block follows the same pattern for the upper first-premolar markers. The
				// first flag passed to CreateOrUpdateFirstPremolarPositionVisualization is true
				// here and false in the lower block, and the second flag picks left or right.
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;
					//check if one marker has been marked
					List<ViewerObject>? currentlyExistingMarkers = new List<ViewerObject>();
					if (m_Visualization.FirstPremolarPositionUpperLeft != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.FirstPremolarPositionUpperLeft);
					}

					if (m_Visualization.FirstPremolarPositionUpperRight != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.FirstPremolarPositionUpperRight);
					}

					bool mouseOnMarker = false;
					//check if mouse down is hovering over marker
					foreach (ViewerObject? obj in currentlyExistingMarkers)
					{
						if (obj is SphereObject sphere)
						{
							ObjectPartInfo? markerIP = sphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
							if (markerIP != null)
							{
								if (argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > markerIP.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphere.ViewerObjectID)
								{
									m_CurrentlySelectedViewerObjectID = sphere.ViewerObjectID;
									argsMayBeNull.IgnoreFurtherEvents = true;
									mouseOnMarker = true;
								}
							}
						}
					}
					if (!mouseOnMarker)
					{

						if (m_Visualization.FirstPremolarPositionUpperLeft == null || m_Visualization.FirstPremolarPositionUpperRight == null)
						{
							//at leaset one marker still needs to be set
							if (m_Visualization.FirstPremolarPositionUpperLeft == null)
							{
								m_Data.FirstPremolarPositionUpperLeft = argsMayBeNull.ObjectPartInfo.LocationGlobal;
								m_Visualization.CreateOrUpdateFirstPremolarPositionVisualization(true, true);
								m_CurrentlySelectedViewerObjectID = m_Visualization.FirstPremolarPositionUpperLeft.ViewerObjectID;
							}
							else
							{
								m_Data.FirstPremolarPositionUpperRight = argsMayBeNull.ObjectPartInfo.LocationGlobal;
								m_Visualization.CreateOrUpdateFirstPremolarPositionVisualization(true, false);
								m_CurrentlySelectedViewerObjectID = m_Visualization.FirstPremolarPositionUpperRight.ViewerObjectID;
							}

							argsMayBeNull.IgnoreFurtherEvents = true;
						}
						else
						{
							m_CurrentlySelectedViewerObjectID = -1;
						}
					}
				}

				// The move updates both the scene marker and its m_Data point, so the two stay
				// equal while dragging. Both marker fields are read without a null check, so the
				// left one must exist whenever a selection is active.
				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					if (m_Visualization.FirstPremolarPositionUpperLeft.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.FirstPremolarPositionUpperLeft.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.FirstPremolarPositionUpperLeft = argsMayBeNull.ObjectPartInfo.LocationGlobal;
					}
					else if (m_Visualization.FirstPremolarPositionUpperRight.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.FirstPremolarPositionUpperRight.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.FirstPremolarPositionUpperRight = argsMayBeNull.ObjectPartInfo.LocationGlobal;
					}
				}
			}

			//-----------------------

			if (tabFirstPremolarPosition_Lower.IsSelected)
			{
				// From this block on, the tabs form an else-if chain: only the first selected tab
				// in the chain runs. The blocks above are separate ifs and do not take part in it.
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;
					//check if one marker has been marked
					List<ViewerObject>? currentlyExistingMarkers = new List<ViewerObject>();
					if (m_Visualization.FirstPremolarPositionLowerLeft != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.FirstPremolarPositionLowerLeft);
					}

					if (m_Visualization.FirstPremolarPositionLowerRight != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.FirstPremolarPositionLowerRight);
					}

					bool mouseOnMarker = false;
					//check if mouse down is hovering over marker
					foreach (ViewerObject? obj in currentlyExistingMarkers)
					{
						if (obj is SphereObject sphere)
						{
							ObjectPartInfo? markerIP = sphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
							if (markerIP != null)
							{
								if (argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > markerIP.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphere.ViewerObjectID)
								{
									m_CurrentlySelectedViewerObjectID = sphere.ViewerObjectID;
									argsMayBeNull.IgnoreFurtherEvents = true;
									mouseOnMarker = true;
								}
							}
						}
					}
					if (!mouseOnMarker)
					{

						if (m_Visualization.FirstPremolarPositionLowerLeft == null || m_Visualization.FirstPremolarPositionLowerRight == null)
						{
							//at leaset one marker still needs to be set
							if (m_Visualization.FirstPremolarPositionLowerLeft == null)
							{
								m_Data.FirstPremolarPositionLowerLeft = argsMayBeNull.ObjectPartInfo.LocationGlobal;
								m_Visualization.CreateOrUpdateFirstPremolarPositionVisualization(false, true);
								m_CurrentlySelectedViewerObjectID = m_Visualization.FirstPremolarPositionLowerLeft.ViewerObjectID;
							}
							else
							{
								m_Data.FirstPremolarPositionLowerRight = argsMayBeNull.ObjectPartInfo.LocationGlobal;
								m_Visualization.CreateOrUpdateFirstPremolarPositionVisualization(false, false);
								m_CurrentlySelectedViewerObjectID = m_Visualization.FirstPremolarPositionLowerRight.ViewerObjectID;
							}

							argsMayBeNull.IgnoreFurtherEvents = true;
						}
						else
						{
							m_CurrentlySelectedViewerObjectID = -1;
						}
					}
				}

				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					if (m_Visualization.FirstPremolarPositionLowerLeft.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.FirstPremolarPositionLowerLeft.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.FirstPremolarPositionLowerLeft = argsMayBeNull.ObjectPartInfo.LocationGlobal;
					}
					else if (m_Visualization.FirstPremolarPositionLowerRight.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.FirstPremolarPositionLowerRight.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.FirstPremolarPositionLowerRight = argsMayBeNull.ObjectPartInfo.LocationGlobal;
					}
				}
			}
			else if (tabRaphePterygomandibularis.IsSelected)
			{
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;

					// This block follows the same pick-or-create pattern for the pterygomandibular
					// raphe markers. After a move, m_Data takes the location back from the marker,
					// so both hold the same point.
					List<ViewerObject?> currentlyExistingMarkers = new List<ViewerObject?>();
					if (m_Visualization.RaphePterygomandibularisLeft != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.RaphePterygomandibularisLeft);
					}

					if (m_Visualization.RaphePterygomandibularisRight != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.RaphePterygomandibularisRight);
					}

					bool mouseOnMarker = false;
					foreach (ViewerObject? obj in currentlyExistingMarkers)
					{
						if (obj is SphereObject sphere)
						{
							ObjectPartInfo? markerIP = sphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
							if (markerIP != null)
							{
								if (argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > markerIP.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphere.ViewerObjectID)
								{
									m_CurrentlySelectedViewerObjectID = sphere.ViewerObjectID;
									argsMayBeNull.IgnoreFurtherEvents = true;
									mouseOnMarker = true;
								}
							}
						}
					}
					if (!mouseOnMarker)
					{
						if (m_Visualization.RaphePterygomandibularisLeft == null || m_Visualization.RaphePterygomandibularisRight == null)
						{
							//at leaset one marker still needs to be set
							if (m_Visualization.RaphePterygomandibularisLeft == null)
							{
								m_Data.RaphePterygomandibularisLeft = argsMayBeNull.ObjectPartInfo.LocationGlobal;
								m_Visualization.CreateOrUpdateRaphePterygomandibularisVisualization(true);
								m_CurrentlySelectedViewerObjectID = m_Visualization.RaphePterygomandibularisLeft.ViewerObjectID;
							}
							else
							{
								m_Data.RaphePterygomandibularisRight = argsMayBeNull.ObjectPartInfo.LocationGlobal;
								m_Visualization.CreateOrUpdateRaphePterygomandibularisVisualization(false);
								m_CurrentlySelectedViewerObjectID = m_Visualization.RaphePterygomandibularisRight.ViewerObjectID;
							}

							argsMayBeNull.IgnoreFurtherEvents = true;
						}
						else
						{
							m_CurrentlySelectedViewerObjectID = -1;
						}
					}
				}

				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					if (m_Visualization.RaphePterygomandibularisLeft.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.RaphePterygomandibularisLeft.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.RaphePterygomandibularisLeft = m_Visualization.RaphePterygomandibularisLeft.Location;
					}
					else if (m_Visualization.RaphePterygomandibularisRight.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.RaphePterygomandibularisRight.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.RaphePterygomandibularisRight = m_Visualization.RaphePterygomandibularisRight.Location;
					}
				}
			}
			else if (tabRapheMedianPlaneUpperJaw.IsSelected)
			{
				// On the first call of a press, a hit on the rotation sphere sets
				// m_IsMouseDownOnRapheMedianRotationSphere. While that flag is set, both the plane
				// selection and the plane move below are skipped.
				if (!m_IsMouseDownOn)
				{
					if (m_RapheMedianRotationSphere != null)
					{
						ObjectPartInfo? ip = m_RapheMedianRotationSphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
						if (!m_IsMouseDownOnRapheMedianRotationSphere && ip != null)
						{
							m_IsMouseDownOnRapheMedianRotationSphere = true;
						}
					}
				}

				// Otherwise the upper median plane cylinder becomes the selection. With Alt held,
				// the start direction for rotation is recorded. The pivot is the cylinder
				// location, or the rotation sphere's centre when that sphere exists. The hit is
				// projected onto the plane through the pivot whose normal is the occlusal axis,
				// and the unit vector from the pivot to that projection is kept.
				if (!m_IsMouseDownOn && !m_IsMouseDownOnRapheMedianRotationSphere)
				{
					m_IsMouseDownOn = true;
					m_CurrentlySelectedViewerObjectID = m_Visualization.RapheMedianPlaneUpperJaw.ViewerObjectID;
					argsMayBeNull.IgnoreFurtherEvents = true;
					if (argsMayBeNull.ModifierKeys == KeyModifiers.Alt)
					{
						Vec3 cp = (m_Visualization.RapheMedianPlaneUpperJaw as CylinderObject).Location;
						if (m_RapheMedianRotationSphere != null)
						{
							cp = m_RapheMedianRotationSphere.Location;
						}

						CPlane checkPlane = new CPlane((m_Visualization.OcclusalPlane as CylinderObject).AxisDirection, cp);
						Vec3 input2 = checkPlane.projectPoint(argsMayBeNull.ObjectPartInfo.LocationGlobal);
						m_PlaneRotationStartVector = (input2 - cp).GetNormalized();
					}
				}

				// On each call, the plane is moved (no Alt) or rotated (Alt) from the current hit,
				// unless the press started on the rotation sphere.
				if (m_CurrentlySelectedViewerObjectID != -1 && !m_IsMouseDownOnRapheMedianRotationSphere)
				{
					foreach (ViewerObject? v in GetScene().ViewerObjects)
					{
						if (v.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
						{
							// The ridge reference points on each side are chosen in order: the
							// tuber centre if set, else the upper molar point if it exists, else
							// the lower molar point.
							Vec3 frigdePosLeft = TuberLeftCenterOrNull.HasValue ? TuberLeftCenterOrNull.Value : m_Visualization.MolarPointUpperLeft != null ? m_Visualization.MolarPointUpperLeft.Location : m_Visualization.MolarPointLowerLeft.Location;
							Vec3 frigdePosRight = TuberRightCenterOrNull.HasValue ? TuberRightCenterOrNull.Value : m_Visualization.MolarPointUpperRight != null ? m_Visualization.MolarPointUpperRight.Location : m_Visualization.MolarPointLowerRight.Location;
							if (argsMayBeNull.ModifierKeys == KeyModifiers.Alt)
							{
								// Rotate Frigde Direction & Frigde position such that the distance is still the same
								CylinderObject jawCone = v as CylinderObject;
								Vec3 occPlaneVec = (m_Visualization.OcclusalPlane as CylinderObject).AxisDirection;
								Vec3 newLocation = (jawCone).Location;
								if (m_RapheMedianRotationSphere != null)
								{
									newLocation = m_RapheMedianRotationSphere.Location;
								}

								CPlane curPlane = new CPlane(occPlaneVec, newLocation);
								Vec3 input2 = curPlane.projectPoint(argsMayBeNull.ObjectPartInfo.LocationGlobal);
								Vec3 curVector = (input2 - newLocation).GetNormalized();
								// The signed angle between the stored start vector and the current
								// vector, taken around the occlusal axis, rotates the plane
								// normal. The start vector is then replaced with the current one,
								// so each call applies only the increment. For example, 10° on one
								// call and 15° on the next rotate by 10° and then 5°.
								double currentlySelectedAngle = curVector.CalculateInnerAngleRightHandedSigned(m_PlaneRotationStartVector, -occPlaneVec);
								jawCone.AxisDirection = Matrix4.Rotation(occPlaneVec, currentlySelectedAngle) * jawCone.AxisDirection;
								// Continous Update with Rotation:
								m_PlaneRotationStartVector = curVector;
								Vec3 newFrigdePos;
								if (m_RapheMedianRotationSphere != null)
								{
									// In this case, we want to adapt the position of the lower plane on the rotation sphere surface!

									Vec3 teethFridge = frigdePosLeft + (frigdePosRight - frigdePosLeft) / 2;
									Vec3 mergedFridge = m_Data.PapillaIncisivaSphere.Location + (teethFridge - m_Data.PapillaIncisivaSphere.Location) / 2;
									// Projecting the target onto the rotated plane through the
									// sphere centre puts the cylinder on a plane that still passes
									// through the rotation sphere's centre.
									CPlane upperJawRahpePlane = new CPlane(jawCone.AxisDirection, m_RapheMedianRotationSphere.Location);
									newFrigdePos = upperJawRahpePlane.projectPoint(mergedFridge);
									jawCone.Location = newFrigdePos;
									// The data plane is rebuilt from the cylinder after it has
									// moved, so the stored plane and the shown plane match. The
									// true argument selects the upper jaw.
									m_Data.RapheMedianPlaneUpperJaw = new CPlane(jawCone.AxisDirection, jawCone.Location);
									m_Visualization.CreateOrUpdateRapheMedianPlaneWhileModelAnalysisIsActiveVisualization(true);
								}

								// In the Alt branch, the helpers are rebuilt after every rotation
								// step whether or not a rotation sphere exists.
								InitRapheMedianPlaneHelpers(true);
							}
							else
							{
								// Move Plane & Frigde Position such that Distance is still the same
								CylinderObject jawCone = v as CylinderObject;
								// Without Alt, the plane keeps its normal and is shifted along it.
								// The distance from the current plane to the hit is measured, the
								// plane is offset along the axis by that distance, and the ridge
								// target point is projected onto it to give the new cylinder
								// location. For example, a distance of 2 shifts the plane 2 units
								// along the axis.
								double distanceFromPointToPlane = new CPlane(jawCone.AxisDirection, jawCone.Location).GetDistance(argsMayBeNull.ObjectPartInfo.LocationGlobal);


								Vec3 teethFridge = frigdePosLeft + (frigdePosRight - frigdePosLeft) / 2;
								Vec3 mergedFridge = m_Data.PapillaIncisivaSphere.Location + (teethFridge - m_Data.PapillaIncisivaSphere.Location) / 2;

								jawCone.Location = new CPlane(jawCone.AxisDirection, jawCone.Location + jawCone.AxisDirection * distanceFromPointToPlane).projectPoint(mergedFridge);
								// Continous Update with mouse movement:
								m_Data.RapheMedianPlaneUpperJaw = new CPlane(jawCone.AxisDirection, jawCone.Location);
								m_Visualization.CreateOrUpdateRapheMedianPlaneWhileModelAnalysisIsActiveVisualization(true);

								// In this branch, the helpers are rebuilt only when a rotation
								// sphere exists.
								if (m_RapheMedianRotationSphere != null)
								{
									InitRapheMedianPlaneHelpers(true);
								}
							}

							// Change notification for the upper plane (true). It is sent after
							// both the rotate and the move paths.
							OnRahpeMedianPlaneChanged(true);
						}
					}
				}
			}
			else if (tabRapheMedianPlaneLowerJaw.IsSelected)
			{
				// The lower-jaw median plane uses the same rotation sphere logic. Its ridge
				// reference points are the mandibular tuberculum markers or, when those are
				// missing, the lower molar points. The lingual frenulum takes the place of the
				// papilla.
				if (!m_IsMouseDownOn)
				{
					if (m_RapheMedianRotationSphere != null)
					{
						ObjectPartInfo? ip = m_RapheMedianRotationSphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
						if (!m_IsMouseDownOnRapheMedianRotationSphere && ip != null)
						{
							m_IsMouseDownOnRapheMedianRotationSphere = true;
						}
					}
				}

				if (!m_IsMouseDownOn && !m_IsMouseDownOnRapheMedianRotationSphere)
				{
					m_IsMouseDownOn = true;
					m_CurrentlySelectedViewerObjectID = m_Visualization.RapheMedianPlaneLowerJaw.ViewerObjectID;
					argsMayBeNull.IgnoreFurtherEvents = true;
					if (argsMayBeNull.ModifierKeys == KeyModifiers.Alt)
					{
						Vec3 cp = (m_Visualization.RapheMedianPlaneLowerJaw as CylinderObject).Location;
						if (m_RapheMedianRotationSphere != null)
						{
							cp = m_RapheMedianRotationSphere.Location;
						}

						CPlane checkPlane = new CPlane((m_Visualization.OcclusalPlane as CylinderObject).AxisDirection, cp);
						Vec3 input2 = checkPlane.projectPoint(argsMayBeNull.ObjectPartInfo.LocationGlobal);
						m_PlaneRotationStartVector = (input2 - cp).GetNormalized();
					}
				}

				if (m_CurrentlySelectedViewerObjectID != -1 && !m_IsMouseDownOnRapheMedianRotationSphere)
				{

					foreach (ViewerObject? v in GetScene().ViewerObjects)
					{
						if (v.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
						{
							Vec3 frigdePosLeft = m_Data.TuberculumAlveolareMandibulaeLeft != null ? m_Data.TuberculumAlveolareMandibulaeLeft.Location : m_Visualization.MolarPointLowerLeft.Location;
							Vec3 frigdePosRight = m_Data.TuberculumAlveolareMandibulaeRight != null ? m_Data.TuberculumAlveolareMandibulaeRight.Location : m_Visualization.MolarPointLowerRight.Location;
							if (argsMayBeNull.ModifierKeys == KeyModifiers.Alt)
							{
								// Rotate Frigde Direction & Frigde position such that the distance is still the same
								CylinderObject jawCone = v as CylinderObject;
								Vec3 occPlaneVec = (m_Visualization.OcclusalPlane as CylinderObject).AxisDirection;
								Vec3 mergedFridge;
								Vec3 newLocation = jawCone.Location;
								if (m_RapheMedianRotationSphere != null)
								{
									newLocation = m_RapheMedianRotationSphere.Location;
								}

								CPlane curPlane = new CPlane(occPlaneVec, newLocation);
								Vec3 input2 = curPlane.projectPoint(argsMayBeNull.ObjectPartInfo.LocationGlobal);
								Vec3 curVector = (input2 - newLocation).GetNormalized();
								double currentlySelectedAngle = curVector.CalculateInnerAngleRightHandedSigned(m_PlaneRotationStartVector, -occPlaneVec);
								jawCone.AxisDirection = Matrix4.Rotation(occPlaneVec, currentlySelectedAngle) * jawCone.AxisDirection;

								// Continous Update with Rotation:
								m_PlaneRotationStartVector = curVector;

								Vec3 newFrigdePos;
								if (m_RapheMedianRotationSphere != null)
								{
									// In this case, we want to adapt the position of the lower plane on the rotation sphere surface!
									Vec3 teethFridge = frigdePosLeft + (frigdePosRight - frigdePosLeft) / 2;
									// Here the target point is the midpoint between the lingual
									// frenulum marker and the ridge midpoint.
									// m_Visualization.LingualFrenulum must exist for this step.
									mergedFridge = m_Visualization.LingualFrenulum.Location + (teethFridge - m_Visualization.LingualFrenulum.Location) / 2;
									CPlane lowerJawRahpePlane = new CPlane(jawCone.AxisDirection, m_RapheMedianRotationSphere.Location);
									newFrigdePos = lowerJawRahpePlane.projectPoint(mergedFridge);
									jawCone.Location = newFrigdePos;
									// The data plane is built from newFrigdePos, which is the
									// location just given to the cylinder. The false argument
									// selects the lower jaw.
									m_Data.RapheMedianPlaneLowerJaw = new CPlane(jawCone.AxisDirection, newFrigdePos);
									m_Visualization.CreateOrUpdateRapheMedianPlaneWhileModelAnalysisIsActiveVisualization(false);
								}

								InitRapheMedianPlaneHelpers(false);
							}
							else
							{
								// Move Plane & Frigde Position such that Distance is still the same
								CylinderObject jawCone = v as CylinderObject;
								double distanceFromPointToPlane = new CPlane(jawCone.AxisDirection, jawCone.Location).GetDistance(argsMayBeNull.ObjectPartInfo.LocationGlobal);
								// The move without Alt works like the upper plane, with the
								// lingual frenulum as the second anchor of the target point.
								Vec3 lingualFrenulum = m_Visualization.LingualFrenulum.Location;
								Vec3 teethFridge = frigdePosLeft + (frigdePosRight - frigdePosLeft) / 2;
								Vec3 mergedFridge = lingualFrenulum + (teethFridge - lingualFrenulum) / 2;
								jawCone.Location = new CPlane(jawCone.AxisDirection, jawCone.Location + jawCone.AxisDirection * distanceFromPointToPlane).projectPoint(mergedFridge);
								// Continous Update with mouse movement:
								m_Data.RapheMedianPlaneLowerJaw = new CPlane(jawCone.AxisDirection, jawCone.Location);
								m_Visualization.CreateOrUpdateRapheMedianPlaneWhileModelAnalysisIsActiveVisualization(false);

								if (m_RapheMedianRotationSphere != null)
								{
									InitRapheMedianPlaneHelpers(false);
								}
							}

							OnRahpeMedianPlaneChanged(false);
						}
					}
				}
			}
			else if (tabCheekFraenum.IsSelected)
			{
				// This block follows the paired-marker pattern for the cheek fraenum. After a
				// move, m_Data copies the marker location, as in the raphe block.
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;
					//check if one marker has been marked
					List<ViewerObject?> currentlyExistingMarkers = new List<ViewerObject?>();
					if (m_Visualization.CheekFraenumLeft != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.CheekFraenumLeft);
					}

					if (m_Visualization.CheekFraenumRight != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.CheekFraenumRight);
					}

					bool mouseOnMarker = false;
					//check if mouse down is hovering over marker
					foreach (ViewerObject? obj in currentlyExistingMarkers)
					{
						if (obj is SphereObject sphere)
						{
							ObjectPartInfo? markerIP = sphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
							if (markerIP != null)
							{
								if (argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > markerIP.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphere.ViewerObjectID)
								{
									m_CurrentlySelectedViewerObjectID = sphere.ViewerObjectID;
									argsMayBeNull.IgnoreFurtherEvents = true;
									mouseOnMarker = true;
								}
							}
						}
					}
					if (!mouseOnMarker)
					{

						if (m_Visualization.CheekFraenumLeft == null || m_Visualization.CheekFraenumRight == null)
						{
							//at leaset one marker still needs to be set
							if (m_Visualization.CheekFraenumLeft == null)
							{
								m_Data.CheekFraenumLeft = argsMayBeNull.ObjectPartInfo.LocationGlobal;
								m_Visualization.CreateOrUpdateCheekFreanumVisualization(true);
								m_CurrentlySelectedViewerObjectID = m_Visualization.CheekFraenumLeft.ViewerObjectID;
							}
							else
							{
								m_Data.CheekFraenumRight = argsMayBeNull.ObjectPartInfo.LocationGlobal;
								m_Visualization.CreateOrUpdateCheekFreanumVisualization(false);
								m_CurrentlySelectedViewerObjectID = m_Visualization.CheekFraenumRight.ViewerObjectID;
							}

							argsMayBeNull.IgnoreFurtherEvents = true;
						}
						else
						{
							m_CurrentlySelectedViewerObjectID = -1;
						}
					}
				}

				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					if (m_Visualization.CheekFraenumLeft.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.CheekFraenumLeft.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.CheekFraenumLeft = m_Visualization.CheekFraenumLeft.Location;
					}
					else if (m_Visualization.CheekFraenumRight.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.CheekFraenumRight.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.CheekFraenumRight = m_Visualization.CheekFraenumRight.Location;
					}
				}

			}
			else if (tabLingualFrenulum.IsSelected)
			{
				// There is only one lingual frenulum marker, so the hit test checks that single
				// sphere rather than a list.
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;
					//check if one marker has been marked
					bool mouseOnMarker = false;
					if (m_Visualization.LingualFrenulum != null)
					{
						if (m_Visualization.LingualFrenulum is SphereObject sphere)
						{
							ObjectPartInfo? markerIP = sphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
							if (markerIP != null)
							{
								if (argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > markerIP.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphere.ViewerObjectID)
								{
									m_CurrentlySelectedViewerObjectID = sphere.ViewerObjectID;
									argsMayBeNull.IgnoreFurtherEvents = true;
									mouseOnMarker = true;
								}
							}
						}
					}
					if (!mouseOnMarker)
					{

						// A press that misses the marker creates it only if it is absent. If the
						// marker already exists, the selection is cleared and this press moves
						// nothing.
						if (m_Visualization.LingualFrenulum == null)
						{
							//at leaset one marker still needs to be set
							m_Data.LingualFrenulum = argsMayBeNull.ObjectPartInfo.LocationGlobal;
							m_Visualization.CreateOrUpdateLingualFrenulumVisualization();
							m_CurrentlySelectedViewerObjectID = m_Visualization.LingualFrenulum.ViewerObjectID;

							argsMayBeNull.IgnoreFurtherEvents = true;
						}
						else
						{
							m_CurrentlySelectedViewerObjectID = -1;
						}
					}
				}

				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					if (m_Visualization.LingualFrenulum.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.LingualFrenulum.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.LingualFrenulum = m_Visualization.LingualFrenulum.Location;
					}
				}
			}
			else if (tabFrontalRidgeLineCenter.IsSelected)
			{
				// The frontal ridge centre is always selected without a hit test. If it is
				// missing, it is first created at Vec3.Zero, and the projection below then places
				// it.
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;
					if (m_Visualization.FrontalRidgeLineCenter == null)
					{
						m_Data.FrontalRidgeLineCenter = Vec3.Zero;
						m_Visualization.CreateOrUpdateFrontalRidgeLineCenterVisualization();
					}

					m_CurrentlySelectedViewerObjectID = m_Visualization.FrontalRidgeLineCenter.ViewerObjectID;
				}

				// The point is constrained rather than set to the hit. The hit is projected onto
				// the lower median plane that applies in the current mode, then onto the occlusal
				// plane. A ray is then cast from there along the negative occlusal axis onto the
				// lower jaw, and the point where it meets the jaw becomes the new centre.
				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					foreach (ViewerObject? v in GetScene().ViewerObjects)
					{
						// Here more care is necessary, since we perform a movement, we need to project on plane
						if (v.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
						{
							SphereObject sg = v as SphereObject;
							CylinderObject cl = RapheMedianPlaneLowerJawToUseInCurrentMode as CylinderObject;
							CylinderObject cl2 = m_Visualization.OcclusalPlane as CylinderObject;
							// If any needed object is missing or has the wrong type, the loop is
							// left and the centre keeps its previous value.
							if (sg == null || cl == null || cl2 == null)
							{
								break;
							}

							CPlane up = new CPlane(cl.AxisDirection, cl.Location);
							CPlane op = new CPlane(cl2.AxisDirection, cl2.Location);
							Vec3 intersectOP = op.projectPoint(up.projectPoint(argsMayBeNull.ObjectPartInfo.LocationGlobal));
							if (LowerJaw == null)
							{
								break;
							}

							// If the ray misses the lower jaw surface, the centre keeps its
							// previous value.
							ObjectPartInfo? cr = LowerJaw.findRayIntersection(new Ray(intersectOP, -cl2.AxisDirection));
							if (cr == null)
							{
								break;
							}

							m_Data.FrontalRidgeLineCenter = (cr.LocationGlobal);
							m_Visualization.CreateOrUpdateFrontalRidgeLineCenterVisualization();
							break;
						}
					}
				}
			}
			else if (tabMolarPoints.IsSelected)
			{
				// This block only picks existing lower molar markers and never creates them. There
				// is no reset to -1 on a miss, so a press beside the markers leaves
				// m_CurrentlySelectedViewerObjectID at whatever it held before.
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;
					List<ViewerObject?> currentlyExistingMarkers = new List<ViewerObject?>();
					if (m_Visualization.MolarPointLowerLeft != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.MolarPointLowerLeft);
					}

					if (m_Visualization.MolarPointLowerRight != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.MolarPointLowerRight);
					}

					//check if mouse down is hovering over marker
					foreach (ViewerObject? obj in currentlyExistingMarkers)
					{
						if (obj is SphereObject sphere)
						{
							ObjectPartInfo? markerIP = sphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
							if (markerIP != null)
							{
								if (argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > markerIP.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphere.ViewerObjectID)
								{
									m_CurrentlySelectedViewerObjectID = sphere.ViewerObjectID;
									argsMayBeNull.IgnoreFurtherEvents = true;
								}
							}
						}
					}
				}

				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					foreach (ViewerObject? v in GetScene().ViewerObjects)
					{
						if (v.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
						{
							// The selected marker first jumps to the hit. When an occlusal plane
							// exists, UpdateMolarPoints then adjusts both lower points through
							// ref, and the results are written back to the markers. Both lower
							// molar markers must exist for this step.
							v.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
							Vec3 left = m_Visualization.MolarPointLowerLeft.Location;
							Vec3 right = m_Visualization.MolarPointLowerRight.Location;
							ViewerObject? rahpe = RapheMedianPlaneLowerJawToUseInCurrentMode;
							if (m_Data.OcclusalPlane.HasValue)
							{
								// The constraint uses the lower alveolar ridge line, the lower jaw
								// and the median plane in use. Without an occlusal plane, the raw
								// hit location is kept.
								ProstheticModelAnalysisProcessor.UpdateMolarPoints(m_Visualization.MolarPointHelperlines, ref left, ref right, LowerJaw, m_Data.AlveolarRidgeLineLower, (rahpe as CylinderObject).AxisDirection, rahpe.Location, m_Data.OcclusalPlane.Value);
							}

							m_Visualization.MolarPointLowerLeft.Location = left;
							m_Visualization.MolarPointLowerRight.Location = right;
							break;
						}
					}
				}
			}
			else if (tabStopLine.IsSelected)
			{
				// Stop-line markers are picked like the molar points, with no creation and no
				// reset on a miss.
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;
					//check if one marker has been marked
					List<ViewerObject?> currentlyExistingMarkers = new List<ViewerObject?>();
					if (m_Visualization.StopLineLeft != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.StopLineLeft);
					}

					if (m_Visualization.StopLineRight != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.StopLineRight);
					}

					//check if mouse down is hovering over marker
					foreach (ViewerObject? obj in currentlyExistingMarkers)
					{
						if (obj is SphereObject sphere)
						{
							ObjectPartInfo? markerIP = sphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
							if (markerIP != null)
							{
								if (argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > markerIP.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphere.ViewerObjectID)
								{
									m_CurrentlySelectedViewerObjectID = sphere.ViewerObjectID;
									argsMayBeNull.IgnoreFurtherEvents = true;
								}
							}
						}
					}

				}

				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					foreach (ViewerObject? v in GetScene().ViewerObjects)
					{
						if (v.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
						{
							v.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
							Vec3 left = m_Visualization.StopLineLeft.Location;
							Vec3 right = m_Visualization.StopLineRight.Location;
							if (m_Data.OcclusalPlane.HasValue)
							{
								// UpdateStopLines also takes the lower molar point locations, so
								// those markers must exist while a stop line is dragged.
								ProstheticModelAnalysisProcessor.UpdateStopLines(m_Visualization.StopLineHelperlines, ref left, ref right, LowerJaw, m_Data.AlveolarRidgeLineLower, (RapheMedianPlaneLowerJawToUseInCurrentMode as CylinderObject).AxisDirection, RapheMedianPlaneLowerJawToUseInCurrentMode.Location, m_Data.OcclusalPlane.Value, m_Visualization.MolarPointLowerLeft.Location, m_Visualization.MolarPointLowerRight.Location);
							}

							m_Visualization.StopLineLeft.Location = left;
							m_Visualization.StopLineRight.Location = right;
							// The constrained stop-line positions are copied into m_Data after
							// they have been applied to the markers.
							m_Data.StopLineLeft = m_Visualization.StopLineLeft.Location;
							m_Data.StopLineRight = m_Visualization.StopLineRight.Location;
							break;
						}
					}
				}
			}
			else if (tabTransferMolarPointsToUpperJaw.IsSelected)
			{
				// The upper molar markers can only be picked and moved here. The move does not
				// constrain them and does not write m_Data.
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;
					//check if one marker has been marked
					List<ViewerObject?> currentlyExistingMarkers = new List<ViewerObject?>();
					if (m_Visualization.MolarPointUpperLeft != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.MolarPointUpperLeft);
					}

					if (m_Visualization.MolarPointUpperRight != null)
					{
						currentlyExistingMarkers.Add(m_Visualization.MolarPointUpperRight);
					}

					//check if mouse down is hovering over marker
					foreach (ViewerObject? obj in currentlyExistingMarkers)
					{
						if (obj is SphereObject sphere)
						{
							ObjectPartInfo? markerIP = sphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
							if (markerIP != null)
							{
								if (argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > markerIP.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphere.ViewerObjectID)
								{
									m_CurrentlySelectedViewerObjectID = sphere.ViewerObjectID;
									argsMayBeNull.IgnoreFurtherEvents = true;
								}
							}
						}
					}
				}

				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					foreach (ViewerObject? v in GetScene().ViewerObjects)
					{
						if (v.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
						{
							v.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
							break;
						}
					}
				}

			}
			else if (tabFinalSetupLines.IsSelected)
			{
				// Every call draws the final setup line toward the current hit. No marker is
				// selected, and the press is always consumed.
				m_IsMouseDownOn = true;
				m_Visualization.UpdateFinalSetupLineVisualization(argsMayBeNull.ObjectPartInfo.LocationGlobal);
				argsMayBeNull.IgnoreFurtherEvents = true;
			}
			else if (tabMolarPointsSingleArch.IsSelected)
			{
				if (!m_IsMouseDownOn)
				{
					m_IsMouseDownOn = true;
					List<ViewerObject?> currentlyExistingMarkers = new List<ViewerObject?>();
					// Only a value of exactly true selects the upper arch. Any other value selects
					// the lower arch.
					bool upperJaw = m_processor.ApplicapleTeethAreLowerOrUpper == true;
					if (upperJaw)
					{
						if (m_Visualization.MolarPointUpperLeft != null)
						{
							currentlyExistingMarkers.Add(m_Visualization.MolarPointUpperLeft);
						}

						if (m_Visualization.MolarPointUpperRight != null)
						{
							currentlyExistingMarkers.Add(m_Visualization.MolarPointUpperRight);
						}
					}
					else
					{
						if (m_Visualization.MolarPointLowerLeft != null)
						{
							currentlyExistingMarkers.Add(m_Visualization.MolarPointLowerLeft);
						}

						if (m_Visualization.MolarPointLowerRight != null)
						{
							currentlyExistingMarkers.Add(m_Visualization.MolarPointLowerRight);
						}
					}
					//check if mouse down is hovering over marker

					bool onMarker = false;
					foreach (ViewerObject? obj in currentlyExistingMarkers)
					{
						if (obj is SphereObject sphere)
						{
							ObjectPartInfo? markerIP = sphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);
							if (markerIP != null)
							{
								if (argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > markerIP.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphere.ViewerObjectID)
								{
									m_CurrentlySelectedViewerObjectID = sphere.ViewerObjectID;
									argsMayBeNull.IgnoreFurtherEvents = true;
									onMarker = true;
								}
							}
						}
					}
					// On a miss, the first missing marker of the chosen arch is placed, left
					// before right. When both markers of that arch exist, the selection is
					// cleared.
					if (!onMarker)
					{
						if (
							(!upperJaw && (m_Visualization.MolarPointLowerLeft == null || m_Visualization.MolarPointLowerRight == null))
							||
							(upperJaw && (m_Visualization.MolarPointUpperLeft == null || m_Visualization.MolarPointUpperRight == null)))
						{
							//at leaset one marker still needs to be set
							if (upperJaw)
							{
								if (m_Visualization.MolarPointUpperLeft == null)
								{
									m_Data.MolarPointUpperLeft = argsMayBeNull.ObjectPartInfo.LocationGlobal;
									m_Visualization.CreateOrUpdateMolarPointsVisualization(true, true);
									m_CurrentlySelectedViewerObjectID = m_Visualization.MolarPointUpperLeft.ViewerObjectID;
								}
								else
								{
									m_Data.MolarPointUpperRight = argsMayBeNull.ObjectPartInfo.LocationGlobal;
									m_Visualization.CreateOrUpdateMolarPointsVisualization(true, false);
									m_CurrentlySelectedViewerObjectID = m_Visualization.MolarPointUpperRight.ViewerObjectID;
								}
							}
							else
							{
								if (m_Visualization.MolarPointLowerLeft == null)
								{
									m_Data.MolarPointLowerLeft = argsMayBeNull.ObjectPartInfo.LocationGlobal;
									m_Visualization.CreateOrUpdateMolarPointsVisualization(false, true);
									m_CurrentlySelectedViewerObjectID = m_Visualization.MolarPointLowerLeft.ViewerObjectID;
								}
								else
								{
									m_Data.MolarPointLowerRight = argsMayBeNull.ObjectPartInfo.LocationGlobal;
									m_Visualization.CreateOrUpdateMolarPointsVisualization(false, false);
									m_CurrentlySelectedViewerObjectID = m_Visualization.MolarPointLowerRight.ViewerObjectID;
								}

							}

							argsMayBeNull.IgnoreFurtherEvents = true;

						}
						else
						{
							m_CurrentlySelectedViewerObjectID = -1;
						}
					}
				}

				// The upper pair and the lower pair are checked separately, each guarded against
				// null. The selected ID matches at most one marker, so only one location and its
				// m_Data point change.
				if (m_CurrentlySelectedViewerObjectID != -1)
				{
					if (m_Visualization?.MolarPointUpperLeft != null && m_Visualization.MolarPointUpperLeft.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.MolarPointUpperLeft.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.MolarPointUpperLeft = argsMayBeNull.ObjectPartInfo.LocationGlobal;
					}
					else if (m_Visualization?.MolarPointUpperRight != null && m_Visualization.MolarPointUpperRight.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.MolarPointUpperRight.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.MolarPointUpperRight = argsMayBeNull.ObjectPartInfo.LocationGlobal;
					}
					if (m_Visualization?.MolarPointLowerLeft != null && m_Visualization.MolarPointLowerLeft.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.MolarPointLowerLeft.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.MolarPointLowerLeft = argsMayBeNull.ObjectPartInfo.LocationGlobal;
					}
					else if (m_Visualization?.MolarPointLowerRight != null && m_Visualization.MolarPointLowerRight.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
					{
						m_Visualization.MolarPointLowerRight.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
						m_Data.MolarPointLowerRight = argsMayBeNull.ObjectPartInfo.LocationGlobal;
					}
				}

			}
			// Button state is refreshed after every call that got past the guards, whichever tab
			// block ran.
			UpdateButtonState();

		}
	}
}
