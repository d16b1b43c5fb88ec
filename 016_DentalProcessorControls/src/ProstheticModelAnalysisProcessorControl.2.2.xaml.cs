/*
 * Handles a left mouse press on the 3D model for a tabbed dental analysis control. Depending on
 * the selected tab and analysis mode, it places, picks and drags sphere markers, moves or rotates
 * the upper or lower raphe median plane, or passes moved molar and stop-line points to
 * ProstheticModelAnalysisProcessor. Most sections pick only while m_IsMouseDownOn is false: they
 * store the target in m_CurrentlySelectedViewerObjectID (-1 for none) and set the flag. That call
 * and any later one with the flag still set then move the stored object to the current hit point.
 * This handler never clears the flag, and UpdateButtonState ends every call that passes the
 * guards.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für ProstheticModelAnalysisProcessorControl.xaml
    /// </summary>
    public partial class ProstheticModelAnalysisProcessorControl : UserControl, IProcessorControl, IHotkeyHandler
    {
        /// <summary>
        /// Runs the guard checks, then each section whose tab is selected. The first six tab checks
        /// are separate if statements. The remaining tabs form an else-if chain that hangs off the
        /// lower first premolar check, so at most one chained section runs, and only when that
        /// premolar tab is not selected. The parameter name signals that the arguments may be null,
        /// which the second guard handles.
        /// </summary>
        private void OnMouseDownObjectEvent(ViewerMouseEventArgs argsMayBeNull)
        {
            // Returning here, like returning from any of the guards below, also skips
            // UpdateButtonState at the end. GetScene is called again at each later use rather than
            // kept in a local.
            if (GetScene() == null || GetScene().IsMouseViewIsActivated)
            {
                // Do nothing if there is no scene or the mouse view mode is activated
                return;
            }

            // Only a left press that hit a model part is handled. Every section below reads
            // ObjectPartInfo.LocationGlobal or RayGlobal, so a null ObjectPartInfo has to be
            // stopped here.
            if (argsMayBeNull == null || argsMayBeNull.ObjectPartInfo == null || argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left)
            {
                // Do nothing if mouse down was not on the model
                return;
            }

            // The sections below set this flag whenever they select or create something, so
            // arguments that were already consumed are not processed a second time.
            if(argsMayBeNull.IgnoreFurtherEvents)
            {
                return;
            }

            // The Left test repeats what the guard above already ensured, so in effect any press
            // while IsRightMouseButtonPressed is true is ignored.
            if(IsRightMouseButtonPressed && argsMayBeNull.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Do nothing if we are currently rotating the view
                return;
            }

            // Papilla incisiva section, outside the else-if chain. A press on the existing sphere
            // arms it. With no sphere yet, the Tuber and RightMaterializedTransferLine modes
            // create it at the hit point. It uses its own flag instead of m_IsMouseDownOn and
            // never touches the shared selection ID.
            if (tabPapillaIncisiva.IsSelected)
            {
                if (m_PapillaIncisivaSphere != null)
                {
                    // Tests the view ray against the sphere itself, not against the model; a null
                    // result means the ray missed the sphere.
                    var sphereInfo = m_PapillaIncisivaSphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                    // Arms the sphere only on the first hit of a press. Nothing in this handler
                    // moves the papilla sphere; it only makes the marker sphere visible and
                    // records the flag.
                    if (m_IsMouseDownOnPapillaIncisivaSphere == false && sphereInfo != null)
                    {
                        // The marker sphere is optional; when it does not exist, only the flag is
                        // set.
                        if(m_PapillaIncisivaMarkerSphere != null)
                        {
                            m_PapillaIncisivaMarkerSphere.Visible = true;
                        }

                        m_IsMouseDownOnPapillaIncisivaSphere = true;
                    }
                }
                else if (Mode == ProstheticModelAnalysisData.ModelAnalyseType.Tuber || Mode == ProstheticModelAnalysisData.ModelAnalyseType.RightMaterializedTransferLine)
                {
                    // This branch is reached only when the sphere is null, so this check always
                    // passes here. In modes other than the two named, a press on this tab with no
                    // sphere does nothing.
                    if (m_PapillaIncisivaSphere == null)
                    {
                        // The radius is twenty times m_PapillaIncisivaSphereRadius, so for example
                        // 0.1 gives 2.0. Unlike the point markers below, this sphere gets no
                        // opacity, font size or label.
                        m_PapillaIncisivaSphere = GetScene().AddSphereMarker(
                            argsMayBeNull.ObjectPartInfo.LocationGlobal,
                            m_PapillaIncisivaSphereRadius * 20,
                            m_SphereMarkerColorRed,
                            false);
                        // Shares m_SphereLighting with every marker created in this handler.
                        m_PapillaIncisivaSphere.Lighting = m_SphereLighting;
                    }
                }
            }

            // Tuber tab, active only in Tuber mode. It places up to two labelled markers, left
            // first and then right, and drags whichever one is picked. The sections for the other
            // landmark pairs repeat this flow with different fields and colours.
            if (tabTuber.IsSelected && Mode == ProstheticModelAnalysisData.ModelAnalyseType.Tuber)
            {
                // Picking happens only on the first call of a press; later calls while the flag is
                // set skip straight to the move step below.
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    // Only markers that already exist become candidates, so with none placed the
                    // loop below does nothing and the press goes on to creation.
                    var objectsToCheckSelection = new List<ViewerObject>();

                    if(m_Tuber_Left != null)
                    {
                        objectsToCheckSelection.Add(m_Tuber_Left);
                    }

                    if (m_Tuber_Right != null)
                    {
                        objectsToCheckSelection.Add(m_Tuber_Right);
                    }

                    var selectionUpdated = false;

                    foreach (var obj in objectsToCheckSelection)
                    {
                        // Candidates are typed as ViewerObject; any that is not a SphereObject is
                        // skipped, since only spheres offer the ray test.
                        var sphereObj = obj as SphereObject;

                        if (sphereObj != null)
                        {
                            var sphereInfo = sphereObj.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                            // A sphere counts as picked only if the ray hits it nearer to the ray
                            // origin than the model hit, meaning the marker lies in front of the
                            // surface. A model hit at 12 with the sphere at 10 picks it; a sphere
                            // hit at 15 does not. The loop does not stop after a match, so if both
                            // spheres qualify, the right one, checked last, wins. A sphere whose
                            // ID is already stored is not counted as a new pick.
                            if(sphereInfo != null && argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > sphereInfo.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphereObj.ViewerObjectID)
                            {
                                m_CurrentlySelectedViewerObjectID = sphereObj.ViewerObjectID;
                                // Consuming the event as soon as a marker is picked keeps any
                                // later handling of the same arguments from creating a marker at
                                // this point.
                                argsMayBeNull.IgnoreFurtherEvents = true;
                                selectionUpdated = true;
                            }
                        }
                    }

                    // No marker was newly picked. Either the missing marker is created, or, with
                    // both present, -1 is recorded so the move step leaves everything in place. A
                    // press on the marker already stored as selected also ends up here.
                    if(selectionUpdated == false)
                    {
                        SphereObject ViewerObject = null;

                        // A new marker is created only while the pair is incomplete, so at most
                        // two markers exist for this landmark.
                        if (m_Tuber_Left == null || m_Tuber_Right == null)
                        {
                            ViewerObject = GetScene().AddSphereMarker(
                                argsMayBeNull.ObjectPartInfo.LocationGlobal,
                                m_SphereMarkerRadius,
                                m_SphereMarkerColorRed,
                                true);
                            ViewerObject.Lighting = m_SphereLighting;
                            ViewerObject.Opacity = m_SphereMarkerPointOpacity;
                            ViewerObject.FontSize = 0.05;
                            // The new marker becomes the drag target at once, so continuing the
                            // press moves it straight away.
                            m_CurrentlySelectedViewerObjectID = ViewerObject.ViewerObjectID;
                            argsMayBeNull.IgnoreFurtherEvents = true;

                            // Left is filled before right, so the first marker created is labelled
                            // Left and the second Right, no matter where on the model each was
                            // placed.
                            if(m_Tuber_Left == null)
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Left"];
                                m_Tuber_Left = ViewerObject;
                            }
                            else
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Right"];
                                m_Tuber_Right = ViewerObject;
                            }
                        }
                        else
                        {
                            // -1 is the shared "nothing selected" value that the move step tests
                            // for.
                            m_CurrentlySelectedViewerObjectID = -1;
                        }
                    }
                }

                // Runs on every call, including those after the first call of a press; this is how
                // a picked or new marker follows the hit point. Only the ID is stored, so the
                // scene list is searched for it, stopping at the first match.
                if (m_CurrentlySelectedViewerObjectID != -1)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            // The marker jumps to the surface point under the cursor; no offset
                            // from where the sphere was grabbed is kept.
                            obj.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                            break;
                        }
                    }
                }
            }

            // Same flow as the tuber section, for the tuberculum alveolare mandibulae pair, also
            // limited to Tuber mode and also red. When placed, these markers serve as ridge
            // anchors for the lower raphe median plane further down.
            if (tabTuberculumAlveolareMandibulae.IsSelected && Mode == ProstheticModelAnalysisData.ModelAnalyseType.Tuber)
            {
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    var objectsToCheckSelection = new List<ViewerObject>();

                    if (m_TuberculumAlveolareMandibulae_Left != null)
                    {
                        objectsToCheckSelection.Add(m_TuberculumAlveolareMandibulae_Left);
                    }

                    if (m_TuberculumAlveolareMandibulae_Right != null)
                    {
                        objectsToCheckSelection.Add(m_TuberculumAlveolareMandibulae_Right);
                    }

                    var selectionUpdated = false;

                    foreach (var obj in objectsToCheckSelection)
                    {
                        var sphereObj = obj as SphereObject;

                        if (sphereObj != null)
                        {
                            var sphereInfo = sphereObj.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                            // The same in-front-of-surface rule applies: a sphere lying behind the
                            // model hit is never picked, even when the ray passes through it.
                            if (sphereInfo != null && argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > sphereInfo.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphereObj.ViewerObjectID)
                            {
                                m_CurrentlySelectedViewerObjectID = sphereObj.ViewerObjectID;
                                argsMayBeNull.IgnoreFurtherEvents = true;
                                selectionUpdated = true;
                            }
                        }
                    }

                    if (selectionUpdated == false)
                    {
                        SphereObject ViewerObject = null;

                        // Creation stops once both tuberculum markers exist; after that, a press
                        // that misses both of them stores -1.
                        if (m_TuberculumAlveolareMandibulae_Left == null || m_TuberculumAlveolareMandibulae_Right == null)
                        {
                            ViewerObject = GetScene().AddSphereMarker(
                                argsMayBeNull.ObjectPartInfo.LocationGlobal,
                                m_SphereMarkerRadius,
                                m_SphereMarkerColorRed,
                                true);
                            ViewerObject.Lighting = m_SphereLighting;
                            ViewerObject.Opacity = m_SphereMarkerPointOpacity;
                            ViewerObject.FontSize = 0.05;
                            m_CurrentlySelectedViewerObjectID = ViewerObject.ViewerObjectID;
                            argsMayBeNull.IgnoreFurtherEvents = true;

                            if (m_TuberculumAlveolareMandibulae_Left == null)
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Left"];
                                m_TuberculumAlveolareMandibulae_Left = ViewerObject;
                            }
                            else
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Right"];
                                m_TuberculumAlveolareMandibulae_Right = ViewerObject;
                            }
                        }
                        else
                        {
                            m_CurrentlySelectedViewerObjectID = -1;
                        }
                    }
                }

                // Moves whichever object is stored, which may be a tuberculum marker picked on an
                // earlier press if the stored ID was not changed since.
                if (m_CurrentlySelectedViewerObjectID != -1)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            obj.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                            break;
                        }
                    }
                }
            }

            // First ruga lateral section, active in every analysis mode; the same pick-or-create
            // flow as above, but with green markers.
            if (tabFirstRugaLateral.IsSelected)
            {
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    var objectsToCheckSelection = new List<ViewerObject>();

                    if (m_FirstRugaLateral_Left != null)
                    {
                        objectsToCheckSelection.Add(m_FirstRugaLateral_Left);
                    }

                    if (m_FirstRugaLateral_Right != null)
                    {
                        objectsToCheckSelection.Add(m_FirstRugaLateral_Right);
                    }

                    var selectionUpdated = false;

                    foreach (var obj in objectsToCheckSelection)
                    {
                        var sphereObj = obj as SphereObject;

                        if (sphereObj != null)
                        {
                            var sphereInfo = sphereObj.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                            if (sphereInfo != null && argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > sphereInfo.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphereObj.ViewerObjectID)
                            {
                                m_CurrentlySelectedViewerObjectID = sphereObj.ViewerObjectID;
                                argsMayBeNull.IgnoreFurtherEvents = true;
                                selectionUpdated = true;
                            }
                        }
                    }

                    if (selectionUpdated == false)
                    {
                        SphereObject ViewerObject = null;

                        if (m_FirstRugaLateral_Left == null || m_FirstRugaLateral_Right == null)
                        {
                            // Green, as for the premolar and cheek frenum markers; the tuber-type
                            // and raphe pterygomandibularis markers use red.
                            ViewerObject = GetScene().AddSphereMarker(
                                argsMayBeNull.ObjectPartInfo.LocationGlobal,
                                m_SphereMarkerRadius,
                                m_SphereMarkerColorGreen,
                                true);
                            ViewerObject.Lighting = m_SphereLighting;
                            ViewerObject.Opacity = m_SphereMarkerPointOpacity;
                            ViewerObject.FontSize = 0.05;
                            m_CurrentlySelectedViewerObjectID = ViewerObject.ViewerObjectID;
                            argsMayBeNull.IgnoreFurtherEvents = true;

                            if (m_FirstRugaLateral_Left == null)
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Left"];
                                m_FirstRugaLateral_Left = ViewerObject;
                            }
                            else
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Right"];
                                m_FirstRugaLateral_Right = ViewerObject;
                            }
                        }
                        else
                        {
                            m_CurrentlySelectedViewerObjectID = -1;
                        }
                    }
                }

                if (m_CurrentlySelectedViewerObjectID != -1)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            obj.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                            break;
                        }
                    }
                }
            }

            // Upper first premolar positions use the same flow with green markers, in any mode.
            if (tabFirstPremolarPosition_Upper.IsSelected)
            {
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    var objectsToCheckSelection = new List<ViewerObject>();

                    if (m_FirstPremolarPosition_LeftUpper != null)
                    {
                        objectsToCheckSelection.Add(m_FirstPremolarPosition_LeftUpper);
                    }

                    if (m_FirstPremolarPosition_RightUpper != null)
                    {
                        objectsToCheckSelection.Add(m_FirstPremolarPosition_RightUpper);
                    }

                    var selectionUpdated = false;

                    foreach (var obj in objectsToCheckSelection)
                    {
                        var sphereObj = obj as SphereObject;

                        if (sphereObj != null)
                        {
                            var sphereInfo = sphereObj.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                            if (sphereInfo != null && argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > sphereInfo.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphereObj.ViewerObjectID)
                            {
                                m_CurrentlySelectedViewerObjectID = sphereObj.ViewerObjectID;
                                argsMayBeNull.IgnoreFurtherEvents = true;
                                selectionUpdated = true;
                            }
                        }
                    }

                    if (selectionUpdated == false)
                    {
                        SphereObject ViewerObject = null;

                        // The left and right premolar fields are filled in order, so the second
                        // marker created always becomes the right upper one.
                        if (m_FirstPremolarPosition_LeftUpper == null || m_FirstPremolarPosition_RightUpper == null)
                        {
                            ViewerObject = GetScene().AddSphereMarker(
                                argsMayBeNull.ObjectPartInfo.LocationGlobal,
                                m_SphereMarkerRadius,
                                m_SphereMarkerColorGreen,
                                true);
                            ViewerObject.Lighting = m_SphereLighting;
                            ViewerObject.Opacity = m_SphereMarkerPointOpacity;
                            ViewerObject.FontSize = 0.05;
                            m_CurrentlySelectedViewerObjectID = ViewerObject.ViewerObjectID;
                            argsMayBeNull.IgnoreFurtherEvents = true;

                            if (m_FirstPremolarPosition_LeftUpper == null)
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Left"];
                                m_FirstPremolarPosition_LeftUpper = ViewerObject;
                            }
                            else
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Right"];
                                m_FirstPremolarPosition_RightUpper = ViewerObject;
                            }
                        }
                        else
                        {
                            m_CurrentlySelectedViewerObjectID = -1;
                        }
                    }
                }

                if (m_CurrentlySelectedViewerObjectID != -1)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            obj.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                            break;
                        }
                    }
                }
            }

            // Lower first premolar positions. Because this if heads the else-if chain that
            // follows, the raphe, frenulum, molar, stop line and final setup sections run only
            // when this tab is not selected.
            if (tabFirstPremolarPosition_Lower.IsSelected)
            {
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    var objectsToCheckSelection = new List<ViewerObject>();

                    if (m_FirstPremolarPosition_LeftLower != null)
                    {
                        objectsToCheckSelection.Add(m_FirstPremolarPosition_LeftLower);
                    }

                    if (m_FirstPremolarPosition_RightLower != null)
                    {
                        objectsToCheckSelection.Add(m_FirstPremolarPosition_RightLower);
                    }

                    var selectionUpdated = false;

                    foreach (var obj in objectsToCheckSelection)
                    {
                        var sphereObj = obj as SphereObject;

                        if (sphereObj != null)
                        {
                            var sphereInfo = sphereObj.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                            if (sphereInfo != null && argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > sphereInfo.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphereObj.ViewerObjectID)
                            {
                                m_CurrentlySelectedViewerObjectID = sphereObj.ViewerObjectID;
                                argsMayBeNull.IgnoreFurtherEvents = true;
                                selectionUpdated = true;
                            }
                        }
                    }

                    if (selectionUpdated == false)
                    {
                        SphereObject ViewerObject = null;

                        // As in the upper premolar section, creation happens only while one of the
                        // two lower markers is still missing.
                        if (m_FirstPremolarPosition_LeftLower == null || m_FirstPremolarPosition_RightLower == null)
                        {
                            ViewerObject = GetScene().AddSphereMarker(
                                argsMayBeNull.ObjectPartInfo.LocationGlobal,
                                m_SphereMarkerRadius,
                                m_SphereMarkerColorGreen,
                                true);
                            ViewerObject.Lighting = m_SphereLighting;
                            ViewerObject.Opacity = m_SphereMarkerPointOpacity;
                            ViewerObject.FontSize = 0.05;
                            m_CurrentlySelectedViewerObjectID = ViewerObject.ViewerObjectID;
                            argsMayBeNull.IgnoreFurtherEvents = true;

                            if (m_FirstPremolarPosition_LeftLower == null)
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Left"];
                                m_FirstPremolarPosition_LeftLower = ViewerObject;
                            }
                            else
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Right"];
                                m_FirstPremolarPosition_RightLower = ViewerObject;
                            }
                        }
                        else
                        {
                            m_CurrentlySelectedViewerObjectID = -1;
                        }
                    }
                }

                if (m_CurrentlySelectedViewerObjectID != -1)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            obj.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                            break;
                        }
                    }
                }
            }
            else if (tabRaphePterygomandibularis.IsSelected)
            {
                // Raphe pterygomandibularis markers use the same flow as the tuber markers and are
                // red, but unlike those they are not limited to Tuber mode.
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    var objectsToCheckSelection = new List<ViewerObject>();

                    if (m_RaphePterygomandibularis_Left != null)
                    {
                        objectsToCheckSelection.Add(m_RaphePterygomandibularis_Left);
                    }

                    if (m_RaphePterygomandibularis_Right != null)
                    {
                        objectsToCheckSelection.Add(m_RaphePterygomandibularis_Right);
                    }

                    var selectionUpdated = false;

                    foreach (var obj in objectsToCheckSelection)
                    {
                        var sphereObj = obj as SphereObject;

                        if (sphereObj != null)
                        {
                            var sphereInfo = sphereObj.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                            if (sphereInfo != null && argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > sphereInfo.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphereObj.ViewerObjectID)
                            {
                                m_CurrentlySelectedViewerObjectID = sphereObj.ViewerObjectID;
                                argsMayBeNull.IgnoreFurtherEvents = true;
                                selectionUpdated = true;
                            }
                        }
                    }

                    if (selectionUpdated == false)
                    {
                        SphereObject ViewerObject = null;

                        // Red markers; left is created before right.
                        if (m_RaphePterygomandibularis_Left == null || m_RaphePterygomandibularis_Right == null)
                        {
                            ViewerObject = GetScene().AddSphereMarker(
                                argsMayBeNull.ObjectPartInfo.LocationGlobal,
                                m_SphereMarkerRadius,
                                m_SphereMarkerColorRed,
                                true);
                            ViewerObject.Lighting = m_SphereLighting;
                            ViewerObject.Opacity = m_SphereMarkerPointOpacity;
                            ViewerObject.FontSize = 0.05;
                            m_CurrentlySelectedViewerObjectID = ViewerObject.ViewerObjectID;
                            argsMayBeNull.IgnoreFurtherEvents = true;

                            if (m_RaphePterygomandibularis_Left == null)
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Left"];
                                m_RaphePterygomandibularis_Left = ViewerObject;
                            }
                            else
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Right"];
                                m_RaphePterygomandibularis_Right = ViewerObject;
                            }
                        }
                        else
                        {
                            m_CurrentlySelectedViewerObjectID = -1;
                        }
                    }
                }

                if (m_CurrentlySelectedViewerObjectID != -1)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            obj.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                            break;
                        }
                    }
                }
            }
            else if (tabRapheMedianPlaneUpperJaw.IsSelected)
            {
                // The rotation sphere exists only in some states. A ray hit on it at the start of
                // a press sets its own flag, which blocks both plane selection and plane movement
                // below for the rest of this press.
                if (m_IsMouseDownOn == false && m_RapheMedianRotationSphere != null)
                {
                    var sphereInfo = m_RapheMedianRotationSphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                    if (m_IsMouseDownOnRapheMedianRotationSphere == false && sphereInfo != null)
                    {
                        m_IsMouseDownOnRapheMedianRotationSphere = true;
                    }
                }

                // Otherwise the whole upper plane becomes the drag target. No ray test against the
                // plane is done, so a press anywhere on the model grabs it.
                if (m_IsMouseDownOn == false && m_IsMouseDownOnRapheMedianRotationSphere == false)
                {
                    m_IsMouseDownOn = true;
                    // m_RapheMedianPlaneUpperJaw must exist here, since its ID is read directly.
                    m_CurrentlySelectedViewerObjectID = m_RapheMedianPlaneUpperJaw.ViewerObjectID;
                    argsMayBeNull.IgnoreFurtherEvents = true;

                    // While CTRL is pressed we set the rotation start vector so we can handle rotations in onMouseMove
                    if (argsMayBeNull.ModifierKeys == System.Windows.Forms.Keys.Control)
                    {
                        // A Ctrl press records the starting direction for the rotation steps
                        // below. ModifierKeys must equal Control exactly, so Ctrl combined with
                        // Shift or Alt takes the move path instead. The pivot is the rotation
                        // sphere when it exists, otherwise the plane's own location.
                        var plane = m_RapheMedianPlaneUpperJaw as CylinderObject;

                        var planeLocation = plane.Location;

                        if (m_RapheMedianRotationSphere != null)
                        {
                            planeLocation = m_RapheMedianRotationSphere.Location;
                        }

                        // The hit is projected into the plane through the pivot whose normal is
                        // the occlusal axis, so the start vector lies in the occlusal plane. For
                        // example, pivot (0,0,0), axis (0,0,1) and hit (3,4,7) project to (3,4,0),
                        // giving the start vector (0.6,0.8,0).
                        var occlusalPlane = new CPlane((m_OcclusalPlane as CylinderObject).AxisDirection, planeLocation);

                        m_PlaneRotationStartVector =
                            (occlusalPlane.projectPoint(argsMayBeNull.ObjectPartInfo.LocationGlobal) - planeLocation).GetNormalized();
                    }
                }

                // The move step runs on every call of the press unless the rotation sphere was
                // hit. OnRahpeMedianPlaneChanged runs once, for the object carrying the stored ID.
                if (m_CurrentlySelectedViewerObjectID != -1 && m_IsMouseDownOnRapheMedianRotationSphere == false)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            // Left anchor for the plane's middle point: the tuber centre when
                            // known, else the upper left molar point, else the lower left molar
                            // point. The last fallback is read directly, so one of the three must
                            // exist.
                            Vec3 tuberLeftCenter =
                                TuberLeftCenterOrNull.HasValue ? TuberLeftCenterOrNull.Value :
                                m_MolarPoint_UpperLeft != null ? m_MolarPoint_UpperLeft.Location : m_MolarPoint_LowerLeft.Location;
                            // Right anchor, with the same fallback order as the left one.
                            Vec3 tuberRightCenter =
                                TuberRightCenterOrNull.HasValue ? TuberRightCenterOrNull.Value :
                                m_MolarPoint_UpperRight != null ? m_MolarPoint_UpperRight.Location : m_MolarPoint_LowerRight.Location;

                            // Move or rotate if CTRL is pressed
                            if (argsMayBeNull.ModifierKeys == System.Windows.Forms.Keys.Control)
                            {
                                var plane = obj as CylinderObject;

                                // Rotation is always about the occlusal plane axis rather than the
                                // raphe plane's own axis, so the raphe plane's normal swings
                                // around the occlusal axis.
                                var axisDirection = (m_OcclusalPlane as CylinderObject).AxisDirection;
                                var planeLocation = plane.Location;

                                if(m_RapheMedianRotationSphere != null)
                                {
                                    planeLocation = m_RapheMedianRotationSphere.Location;
                                }

                                var occlusalPlane = new CPlane(axisDirection, planeLocation);

                                var rotationVec =
                                    (occlusalPlane.projectPoint(argsMayBeNull.ObjectPartInfo.LocationGlobal) - planeLocation).GetNormalized();

                                // Signed angle between the stored start vector and the current
                                // vector, using -axisDirection as the reference normal; its sign
                                // sets the direction of the turn.
                                var angleRad =
                                    rotationVec.CalculateInnerAngleRightHandedSigned(m_PlaneRotationStartVector, -axisDirection);

                                var rot = Matrix4.Rotation(axisDirection, angleRad);

                                // Only the direction is rotated here; the location changes only in
                                // the rotation-sphere branch below. The border cylinder takes the
                                // same axis so that the two stay aligned.
                                plane.AxisDirection = rot * plane.AxisDirection;

                                (m_RapheMedianPlaneUpperJaw_Border as CylinderObject).AxisDirection = plane.AxisDirection;

                                // Advancing the start vector means each call applies only the
                                // increment since the previous call, so successive steps are not
                                // applied twice.
                                m_PlaneRotationStartVector = rotationVec;

                                // Update the position if the rotation spheres are visible
                                if(m_RapheMedianRotationSphere != null)
                                {
                                    // innerPoint is the midpoint of the two anchors, and
                                    // middlePoint lies halfway between the papilla incisiva sphere
                                    // and innerPoint. For example, anchors (-2,0,0) and (2,0,0)
                                    // give (0,0,0), and with the papilla at (0,4,0) the middle
                                    // point is (0,2,0). m_PapillaIncisivaSphere must exist here.
                                    var innerPoint = tuberLeftCenter +
                                        (tuberRightCenter - tuberLeftCenter) / 2;

                                    var middlePoint = m_PapillaIncisivaSphere.Location +
                                        (innerPoint - m_PapillaIncisivaSphere.Location) / 2;

                                    // The new location is middlePoint projected onto the rotated
                                    // plane through the rotation sphere. The plane thus keeps
                                    // passing through the pivot while its location follows the
                                    // landmark middle.
                                    var plane_position = new CPlane(plane.AxisDirection, m_RapheMedianRotationSphere.Location);

                                    var newPlanePosition = plane_position.projectPoint(middlePoint);

                                    plane.Location = newPlanePosition;

                                    (m_RapheMedianPlaneUpperJaw_Border as CylinderObject).Location = newPlanePosition;
                                }

                                // Refreshes the upper-jaw helpers after every Ctrl step, whether
                                // or not the rotation sphere existed; the lower section passes
                                // false.
                                InitRapheMedianPlaneHelpers(true);
                            }
                            else // presumably CTRL was not pressed
                            {
                                var plane = obj as CylinderObject;
                                // Without Ctrl the plane keeps its direction. It is shifted along
                                // its own axis by the hit point's distance from it, and its
                                // location becomes middlePoint projected onto the shifted plane.
                                // For example, a plane at (0,0,0) with axis (1,0,0), a hit at
                                // (3,5,2) at distance 3, and middlePoint (0,1,1) give the new
                                // location (3,1,1).
                                var dist = (new CPlane(plane.AxisDirection, plane.Location)).GetDistance(argsMayBeNull.ObjectPartInfo.LocationGlobal);

                                var point = m_PapillaIncisivaSphere.Location;
                                var innerPoint = tuberLeftCenter +
                                    (tuberRightCenter - tuberLeftCenter) / 2;

                                var middlePoint = point +
                                    (innerPoint - point) / 2;

                                plane.Location = (new CPlane(plane.AxisDirection, plane.Location + plane.AxisDirection * dist)).projectPoint(middlePoint);

                                (m_RapheMedianPlaneUpperJaw_Border as CylinderObject).Location = plane.Location;

                                // Helpers are refreshed here only when the rotation sphere exists,
                                // unlike the Ctrl path, which always refreshes them.
                                if(m_RapheMedianRotationSphere != null)
                                {
                                    InitRapheMedianPlaneHelpers(true);
                                }
                            }

                            // Raised after either path, with true for the upper plane.
                            OnRahpeMedianPlaneChanged(true);
                        }
                    }
                }
            }
            else if (tabRapheMedianPlaneLowerJaw.IsSelected)
            {
                // Lower jaw counterpart of the upper plane section. It differs in its anchors and
                // in using the lingual frenulum instead of the papilla incisiva for the middle
                // point.
                if (m_IsMouseDownOn == false && m_RapheMedianRotationSphere != null)
                {
                    var sphereInfo = m_RapheMedianRotationSphere.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                    if (m_IsMouseDownOnRapheMedianRotationSphere == false && sphereInfo != null)
                    {
                        m_IsMouseDownOnRapheMedianRotationSphere = true;
                    }
                }

                if (m_IsMouseDownOn == false && m_IsMouseDownOnRapheMedianRotationSphere == false)
                {
                    m_IsMouseDownOn = true;
                    // The lower plane becomes the drag target, with the same Ctrl start-vector
                    // setup as the upper plane; m_RapheMedianPlaneLowerJaw must exist.
                    m_CurrentlySelectedViewerObjectID = m_RapheMedianPlaneLowerJaw.ViewerObjectID;
                    argsMayBeNull.IgnoreFurtherEvents = true;

                    // While CTRL is pressed we set the rotation start vector so we can handle rotations in onMouseMove
                    if (argsMayBeNull.ModifierKeys == System.Windows.Forms.Keys.Control)
                    {
                        var plane = m_RapheMedianPlaneLowerJaw as CylinderObject;

                        var planeLocation = plane.Location;

                        if (m_RapheMedianRotationSphere != null)
                        {
                            planeLocation = m_RapheMedianRotationSphere.Location;
                        }

                        var occlusalPlane = new CPlane((m_OcclusalPlane as CylinderObject).AxisDirection, planeLocation);

                        m_PlaneRotationStartVector =
                            (occlusalPlane.projectPoint(argsMayBeNull.ObjectPartInfo.LocationGlobal) - planeLocation).GetNormalized();
                    }
                }

                if (m_CurrentlySelectedViewerObjectID != -1 && m_IsMouseDownOnRapheMedianRotationSphere == false)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            // Ridge anchors are the tuberculum alveolare mandibulae markers when
                            // placed. Each side falls back independently to the lower molar point
                            // on that side, which must then exist.
                            var ridgeLeft = m_TuberculumAlveolareMandibulae_Left != null ? m_TuberculumAlveolareMandibulae_Left.Location : m_MolarPoint_LowerLeft.Location;
                            var ridgeRight = m_TuberculumAlveolareMandibulae_Right != null ? m_TuberculumAlveolareMandibulae_Right.Location : m_MolarPoint_LowerRight.Location;

                            // Move or rotate if CTRL is pressed
                            if (argsMayBeNull.ModifierKeys == System.Windows.Forms.Keys.Control)
                            {
                                var plane = obj as CylinderObject;

                                var axisDirection = (m_OcclusalPlane as CylinderObject).AxisDirection;
                                var planeLocation = plane.Location;

                                if (m_RapheMedianRotationSphere != null)
                                {
                                    planeLocation = m_RapheMedianRotationSphere.Location;
                                }

                                var occlusalPlane = new CPlane(axisDirection, planeLocation);

                                var rotationVec =
                                    (occlusalPlane.projectPoint(argsMayBeNull.ObjectPartInfo.LocationGlobal) - planeLocation).GetNormalized();

                                // Same incremental signed-angle rule as for the upper plane, still
                                // measured about the occlusal axis.
                                var angleRad =
                                    rotationVec.CalculateInnerAngleRightHandedSigned(m_PlaneRotationStartVector, -axisDirection);

                                var rot = Matrix4.Rotation(axisDirection, angleRad);

                                plane.AxisDirection = rot * plane.AxisDirection;

                                (m_RapheMedianPlaneLowerJaw_Border as CylinderObject).AxisDirection = plane.AxisDirection;

                                m_PlaneRotationStartVector = rotationVec;

                                // Update the position if the rotation spheres are visible
                                if (m_RapheMedianRotationSphere != null)
                                {
                                    var innerPoint = ridgeLeft +
                                        (ridgeRight - ridgeLeft) / 2;

                                    // The lingual frenulum takes the place of the papilla
                                    // incisiva, so m_LingualFrenulum must exist. With ridge
                                    // anchors (-2,0,0) and (2,0,0) and the frenulum at (0,-4,0),
                                    // middlePoint is (0,-2,0).
                                    var middlePoint = m_LingualFrenulum.Location +
                                        (innerPoint - m_LingualFrenulum.Location) / 2;

                                    var plane_position = new CPlane(plane.AxisDirection, m_RapheMedianRotationSphere.Location);

                                    var newPlanePosition = plane_position.projectPoint(middlePoint);

                                    plane.Location = newPlanePosition;

                                    (m_RapheMedianPlaneLowerJaw_Border as CylinderObject).Location = newPlanePosition;
                                }

                                // Lower-jaw helpers are refreshed after each rotation step, with
                                // or without the rotation sphere.
                                InitRapheMedianPlaneHelpers(false);
                            }
                            else // presumably CTRL was not pressed
                            {
                                var plane = obj as CylinderObject;
                                var dist = (new CPlane(plane.AxisDirection, plane.Location)).GetDistance(argsMayBeNull.ObjectPartInfo.LocationGlobal);

                                var point = m_LingualFrenulum.Location;
                                var innerPoint = ridgeLeft +
                                    (ridgeRight - ridgeLeft) / 2;

                                var middlePoint = point +
                                    (innerPoint - point) / 2;

                                // Same shift-then-project rule as for the upper plane, using the
                                // ridge anchors and the frenulum.
                                plane.Location = (new CPlane(plane.AxisDirection, plane.Location + plane.AxisDirection * dist)).projectPoint(middlePoint);

                                (m_RapheMedianPlaneLowerJaw_Border as CylinderObject).Location = plane.Location;

                                if (m_RapheMedianRotationSphere != null)
                                {
                                    InitRapheMedianPlaneHelpers(false);
                                }
                            }

                            // Raised with false, marking the lower plane as the one that changed.
                            OnRahpeMedianPlaneChanged(false);
                        }
                    }
                }
            }
            else if (tabCheekFraenum.IsSelected)
            {
                // Cheek frenum markers use the same pick-or-create flow, with green markers and in
                // any mode.
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    var objectsToCheckSelection = new List<ViewerObject>();

                    if (m_CheekFraenum_Left != null)
                    {
                        objectsToCheckSelection.Add(m_CheekFraenum_Left);
                    }

                    if (m_CheekFraenum_Right != null)
                    {
                        objectsToCheckSelection.Add(m_CheekFraenum_Right);
                    }

                    var selectionUpdated = false;

                    foreach (var obj in objectsToCheckSelection)
                    {
                        var sphereObj = obj as SphereObject;

                        if (sphereObj != null)
                        {
                            var sphereInfo = sphereObj.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                            if (sphereInfo != null && argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > sphereInfo.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphereObj.ViewerObjectID)
                            {
                                m_CurrentlySelectedViewerObjectID = sphereObj.ViewerObjectID;
                                argsMayBeNull.IgnoreFurtherEvents = true;
                                selectionUpdated = true;
                            }
                        }
                    }

                    if (selectionUpdated == false)
                    {
                        SphereObject ViewerObject = null;

                        if (m_CheekFraenum_Left == null || m_CheekFraenum_Right == null)
                        {
                            ViewerObject = GetScene().AddSphereMarker(
                                argsMayBeNull.ObjectPartInfo.LocationGlobal,
                                m_SphereMarkerRadius,
                                m_SphereMarkerColorGreen,
                                true);
                            ViewerObject.Lighting = m_SphereLighting;
                            ViewerObject.Opacity = m_SphereMarkerPointOpacity;
                            ViewerObject.FontSize = 0.05;
                            m_CurrentlySelectedViewerObjectID = ViewerObject.ViewerObjectID;
                            argsMayBeNull.IgnoreFurtherEvents = true;

                            if (m_CheekFraenum_Left == null)
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Left"];
                                m_CheekFraenum_Left = ViewerObject;
                            }
                            else
                            {
                                ViewerObject.Text = DentalConfig.ConfigBase.Translation["Right"];
                                m_CheekFraenum_Right = ViewerObject;
                            }
                        }
                        else
                        {
                            m_CurrentlySelectedViewerObjectID = -1;
                        }
                    }
                }

                if (m_CurrentlySelectedViewerObjectID != -1)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            obj.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                            break;
                        }
                    }
                }
            }
            else if (tabLingualFrenulum.IsSelected)
            {
                // The lingual frenulum is a single marker, so there is no left/right candidate
                // list and no label or font size.
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    var selectionUpdated = false;

                    if (m_LingualFrenulum != null)
                    {
                        var sphereObj = m_LingualFrenulum as SphereObject;

                        if (sphereObj != null)
                        {
                            var sphereInfo = sphereObj.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                            // The same in-front-of-surface test as for the paired markers.
                            if (sphereInfo != null && argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > sphereInfo.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphereObj.ViewerObjectID)
                            {
                                m_CurrentlySelectedViewerObjectID = sphereObj.ViewerObjectID;
                                argsMayBeNull.IgnoreFurtherEvents = true;
                                selectionUpdated = true;
                            }
                        }
                    }

                    if (selectionUpdated == false)
                    {
                        // Only one frenulum marker can exist. With it present and not picked, -1
                        // is stored and the press moves nothing.
                        if (m_LingualFrenulum == null)
                        {
                            // Red in RightMaterializedTransferLine mode and green otherwise,
                            // chosen when the marker is created.
                            var color = Mode == ProstheticModelAnalysisData.ModelAnalyseType.RightMaterializedTransferLine ?
                                m_SphereMarkerColorRed : m_SphereMarkerColorGreen;

                            m_LingualFrenulum = GetScene().AddSphereMarker(
                                argsMayBeNull.ObjectPartInfo.LocationGlobal,
                                m_SphereMarkerRadius,
                                color,
                                true);
                            m_LingualFrenulum.Lighting = m_SphereLighting;
                            m_LingualFrenulum.Opacity = m_SphereMarkerPointOpacity;
                            m_CurrentlySelectedViewerObjectID = m_LingualFrenulum.ViewerObjectID;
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
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            obj.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                            break;
                        }
                    }
                }
            }
            else if (tabFrontalRidgeLineCenter.IsSelected)
            {
                // Frontal ridge line centre. It is not placed at the raw hit point but snapped
                // onto the lower jaw through two plane projections, and a press always grabs it,
                // with no pick test.
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    if (m_FrontalRidgeLineCenter == null)
                    {
                        // Created at the origin. The move step below puts it on the jaw, but if
                        // that step breaks out early, the sphere stays at Vec3.Zero.
                        m_FrontalRidgeLineCenter = GetScene().AddSphereMarker(
                            Vec3.Zero,
                            m_SphereMarkerRadius,
                            m_SphereMarkerColorRed,
                            true);
                        m_FrontalRidgeLineCenter.Lighting = m_SphereLighting;
                        m_FrontalRidgeLineCenter.Opacity = m_SphereMarkerPointOpacity;
                    }

                    // select the object always since the sphere does not exist if tabitem is selected
                    m_CurrentlySelectedViewerObjectID = m_FrontalRidgeLineCenter.ViewerObjectID;
                }

                // Any break below leaves the sphere where it was for this call.
                if (m_CurrentlySelectedViewerObjectID != -1)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            // The lower plane comes from
                            // RapheMedianPlaneLowerJawToUseInCurrentMode. All three objects must
                            // have the expected types, or nothing moves.
                            var sphere = obj as SphereObject;
                            var rplower = RapheMedianPlaneLowerJawToUseInCurrentMode as CylinderObject;
                            var occplane = m_OcclusalPlane as CylinderObject;

                            if (sphere == null || rplower == null || occplane == null)
                            {
                                break;
                            }

                            var rp_lower_3d = new CPlane(rplower.AxisDirection, rplower.Location);
                            var occplane_3d = new CPlane(occplane.AxisDirection, occplane.Location);

                            // The hit is projected first onto the lower raphe plane and then onto
                            // the occlusal plane. When the two planes are perpendicular, the
                            // result lies on their line of intersection. For example, planes x=0
                            // and z=0 take the hit (3,4,7) to (0,4,7) and then to (0,4,0).
                            var newLocationOnPlane = occplane_3d.projectPoint(rp_lower_3d.projectPoint(argsMayBeNull.ObjectPartInfo.LocationGlobal));

                            if (LowerJaw == null)
                            {
                                break;
                            }

                            // A ray from that point along the negated occlusal axis is cast at
                            // LowerJaw, and the returned hit becomes the sphere's location. With
                            // no LowerJaw or no hit, the sphere stays put.
                            var newLocation = LowerJaw.findRayIntersection(new Ray(newLocationOnPlane, -occplane.AxisDirection));

                            if (newLocation == null)
                            {
                                break;
                            }

                            sphere.Location = newLocation.LocationGlobal;

                            break;
                        }
                    }
                }
            }
            else if (tabMolarPoints.IsSelected)
            {
                // Lower molar points can only be picked and moved here, never created. There is no
                // selectionUpdated fallback, so a press that picks neither keeps whatever ID was
                // already stored.
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    var objectsToCheckSelection = new List<ViewerObject>();

                    if (m_MolarPoint_LowerLeft != null)
                    {
                        objectsToCheckSelection.Add(m_MolarPoint_LowerLeft);
                    }

                    if (m_MolarPoint_LowerRight != null)
                    {
                        objectsToCheckSelection.Add(m_MolarPoint_LowerRight);
                    }

                    // let mpl moving be an exception to the other moving stuff. it should always be possible to move them and then updatespheres
                    foreach (var obj in objectsToCheckSelection)
                    {
                        var sphereObj = obj as SphereObject;

                        if (sphereObj != null)
                        {
                            var sphereInfo = sphereObj.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                            // A qualifying hit only overwrites the stored ID; a miss leaves the
                            // previous value, not -1.
                            if (sphereInfo != null && argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > sphereInfo.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphereObj.ViewerObjectID)
                            {
                                m_CurrentlySelectedViewerObjectID = sphereObj.ViewerObjectID;
                                argsMayBeNull.IgnoreFurtherEvents = true;
                            }
                        }
                    }
                }

                if (m_CurrentlySelectedViewerObjectID != -1)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            obj.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;

                            // Both lower molar points must exist, since their locations are read
                            // directly. When one of them was picked, its value here is already the
                            // new hit point.
                            var tooth14 = m_MolarPoint_LowerLeft.Location;
                            var tooth24 = m_MolarPoint_LowerRight.Location;

                            var rplower = RapheMedianPlaneLowerJawToUseInCurrentMode;

                            // Receives both points by reference, together with the helper lines,
                            // LowerJaw, the lower alveolar ridge line, the lower raphe plane's
                            // axis and location, and the occlusal plane location. Whatever it
                            // writes back is applied to the markers, so the dragged marker may end
                            // up away from the raw hit point.
                            ProstheticModelAnalysisProcessor.UpdateMolarPoints(
                                m_MolarPoint_Helperlines, ref tooth14, ref tooth24,
                                LowerJaw, m_AlveolarRidgeLine_Lower,
                                (rplower as CylinderObject).AxisDirection, rplower.Location, m_OcclusalPlane.Location);

                            // Writes the possibly adjusted points back to both marker spheres.
                            m_MolarPoint_LowerLeft.Location = tooth14;
                            m_MolarPoint_LowerRight.Location = tooth24;

                            break;
                        }
                    }
                }
            }
            else if (tabStopLine.IsSelected)
            {
                // The stop line section mirrors the lower molar point handling: pick only, no
                // creation, and no reset to -1 on a miss.
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    var objectsToCheckSelection = new List<ViewerObject>();

                    if (m_StopLine_Left != null)
                    {
                        objectsToCheckSelection.Add(m_StopLine_Left);
                    }

                    if (m_StopLine_Right != null)
                    {
                        objectsToCheckSelection.Add(m_StopLine_Right);
                    }

                    // let stopline stuff be an exception to the other moving stuff. it should always be possible to move them and then updatespheres
                    foreach (var obj in objectsToCheckSelection)
                    {
                        var sphereObj = obj as SphereObject;

                        if (sphereObj != null)
                        {
                            var sphereInfo = sphereObj.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                            if (sphereInfo != null && argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > sphereInfo.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphereObj.ViewerObjectID)
                            {
                                m_CurrentlySelectedViewerObjectID = sphereObj.ViewerObjectID;
                                argsMayBeNull.IgnoreFurtherEvents = true;
                            }
                        }
                    }
                }

                if (m_CurrentlySelectedViewerObjectID != -1)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            obj.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;

                            // Both stop line markers must exist here, since their locations are
                            // read directly.
                            var stopline_left = m_StopLine_Left.Location;
                            var stopline_right = m_StopLine_Right.Location;

                            // Apart from the inputs also given to UpdateMolarPoints, this takes
                            // both lower molar point locations, so those markers must exist too.
                            // The adjusted stop line positions are written back after it returns.
                            ProstheticModelAnalysisProcessor.UpdateStopLines(
                                m_StopLine_Helperlines,
                                ref stopline_left,
                                ref stopline_right,
                                LowerJaw, m_AlveolarRidgeLine_Lower,
                                (RapheMedianPlaneLowerJawToUseInCurrentMode as CylinderObject).AxisDirection,
                                RapheMedianPlaneLowerJawToUseInCurrentMode.Location,
                                m_OcclusalPlane.Location,
                                m_MolarPoint_LowerLeft.Location,
                                m_MolarPoint_LowerRight.Location);

                            m_StopLine_Left.Location = stopline_left;
                            m_StopLine_Right.Location = stopline_right;

                            break;
                        }
                    }
                }
            }
            else if (tabTransferMolarPointsToUpperJaw.IsSelected)
            {
                // Upper molar points can be picked and moved here, but unlike the lower molar
                // points, no processor update follows the move.
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    var objectsToCheckSelection = new List<ViewerObject>();

                    if (m_MolarPoint_UpperLeft != null)
                    {
                        objectsToCheckSelection.Add(m_MolarPoint_UpperLeft);
                    }

                    if (m_MolarPoint_UpperRight != null)
                    {
                        objectsToCheckSelection.Add(m_MolarPoint_UpperRight);
                    }

                    // let mpl moving be an exception to the other moving stuff. it should always be possible to move them and then updatespheres
                    foreach (var obj in objectsToCheckSelection)
                    {
                        var sphereObj = obj as SphereObject;

                        if (sphereObj != null)
                        {
                            var sphereInfo = sphereObj.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                            if (sphereInfo != null && argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > sphereInfo.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphereObj.ViewerObjectID)
                            {
                                m_CurrentlySelectedViewerObjectID = sphereObj.ViewerObjectID;
                                argsMayBeNull.IgnoreFurtherEvents = true;
                            }
                        }
                    }
                }

                // If no upper molar point was picked, the ID stored before this press is used,
                // provided it is not -1.
                if (m_CurrentlySelectedViewerObjectID != -1)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            obj.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                            break;
                        }
                    }
                }
            }
            else if (tabFinalSetupLines.IsSelected)
            {
                // Final setup lines skip selection: every call of the press, first or later,
                // forwards the hit point and consumes the event.
                m_IsMouseDownOn = true;

                UpdateFinalSetupLineVisualization(argsMayBeNull.ObjectPartInfo.LocationGlobal);

                argsMayBeNull.IgnoreFurtherEvents = true;
            }
            else if (tabMolarPointsSingleArch.IsSelected)
            {
                // Single-arch molar points: markers are picked or created for one arch only,
                // chosen from the processor's setting.
                if (m_IsMouseDownOn == false)
                {
                    m_IsMouseDownOn = true;

                    var objectsToCheckSelection = new List<ViewerObject>();

                    // GetValueOrDefault(false) treats a null ApplicapleTeethAreLowerOrUpper as the
                    // lower arch; true selects the upper arch.
                    var isUpper = m_processor.ApplicapleTeethAreLowerOrUpper.GetValueOrDefault(false);

                    if (isUpper)
                    {
                        if(m_MolarPoint_UpperLeft != null)
                        {
                            objectsToCheckSelection.Add(m_MolarPoint_UpperLeft);
                        }

                        if (m_MolarPoint_UpperRight != null)
                        {
                            objectsToCheckSelection.Add(m_MolarPoint_UpperRight);
                        }
                    }
                    else
                    {
                        if (m_MolarPoint_LowerLeft != null)
                        {
                            objectsToCheckSelection.Add(m_MolarPoint_LowerLeft);
                        }

                        if (m_MolarPoint_LowerRight != null)
                        {
                            objectsToCheckSelection.Add(m_MolarPoint_LowerRight);
                        }
                    }


                    var selectionUpdated = false;

                    foreach (var obj in objectsToCheckSelection)
                    {
                        var sphereObj = obj as SphereObject;

                        if (sphereObj != null)
                        {
                            var sphereInfo = sphereObj.findRayIntersection(argsMayBeNull.ObjectPartInfo.RayGlobal);

                            // This tab keeps the selectionUpdated flag, so a press that misses
                            // both markers falls through to creation or to -1.
                            if (sphereInfo != null && argsMayBeNull.ObjectPartInfo.DistanceToRayOriginIfApplicable > sphereInfo.DistanceToRayOriginIfApplicable && m_CurrentlySelectedViewerObjectID != sphereObj.ViewerObjectID)
                            {
                                m_CurrentlySelectedViewerObjectID = sphereObj.ViewerObjectID;
                                argsMayBeNull.IgnoreFurtherEvents = true;
                                selectionUpdated = true;
                            }
                        }
                    }

                    if (selectionUpdated == false)
                    {
                        SphereObject ViewerObject = null;

                        // A new blue marker is created only while the chosen arch still lacks a
                        // left or right point. Markers of the other arch are neither picked nor
                        // counted.
                        if ((isUpper==false && (m_MolarPoint_LowerLeft == null || m_MolarPoint_LowerRight == null)) || (isUpper == true && (m_MolarPoint_UpperLeft == null || m_MolarPoint_UpperRight == null)))
                        {
                            ViewerObject = GetScene().AddSphereMarker(
                                argsMayBeNull.ObjectPartInfo.LocationGlobal,
                                m_SphereMarkerRadius,
                                m_SphereMarkerColorBlue,
                                true);
                            ViewerObject.Lighting = m_SphereLighting;
                            ViewerObject.Opacity = m_SphereMarkerPointOpacity;
                            ViewerObject.FontSize = 0.05;
                            m_CurrentlySelectedViewerObjectID = ViewerObject.ViewerObjectID;
                            argsMayBeNull.IgnoreFurtherEvents = true;

                            // Within the chosen arch, left is filled before right, as in the
                            // paired sections above.
                            if (isUpper)
                            {
                                if (m_MolarPoint_UpperLeft == null)
                                {
                                    ViewerObject.Text = DentalConfig.ConfigBase.Translation["Left"];
                                    m_MolarPoint_UpperLeft = ViewerObject;
                                }
                                else
                                {
                                    ViewerObject.Text = DentalConfig.ConfigBase.Translation["Right"];
                                    m_MolarPoint_UpperRight = ViewerObject;
                                }
                            }
                            else
                            {
                                if (m_MolarPoint_LowerLeft == null)
                                {
                                    ViewerObject.Text = DentalConfig.ConfigBase.Translation["Left"];
                                    m_MolarPoint_LowerLeft = ViewerObject;
                                }
                                else
                                {
                                    ViewerObject.Text = DentalConfig.ConfigBase.Translation["Right"];
                                    m_MolarPoint_LowerRight = ViewerObject;
                                }
                            }
                                
                        }
                        else
                        {
                            // Both points of the chosen arch exist and neither was picked, so
                            // nothing moves for this press.
                            m_CurrentlySelectedViewerObjectID = -1;
                        }
                    }
                }

                // A plain move to the hit point, with no processor correction, unlike the lower
                // molar point tab.
                if (m_CurrentlySelectedViewerObjectID != -1)
                {
                    foreach (var obj in GetScene().ViewerObjects)
                    {
                        if (obj.ViewerObjectID == m_CurrentlySelectedViewerObjectID)
                        {
                            obj.Location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                            break;
                        }
                    }
                }
            }

            // Runs after whichever section handled the press, or after none when no handled tab is
            // selected, so button states reflect markers created or moved on this call.
            UpdateButtonState();
        }
    }
}
