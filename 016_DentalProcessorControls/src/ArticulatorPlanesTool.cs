/*
 * Builds, finds and removes the helper planes of a virtual articulator (occlusion, vertical,
 * frontal, an extra tilted plane and a second extra plane with a stored matrix) as viewer objects
 * in a scene, and keeps their geometry, visibility and opacity as mesh data on tooth parts. A tool
 * is built either from a jaw or from condyle points plus articulator settings. From a jaw, it
 * reads the Bonwill and condylar triangles and the plane parameters into a cached
 * ArticulatorPlanesData when every group is found. The getters answer from that cache when it
 * exists and otherwise scan the jaw's tooth parts on each call; the Create methods turn their
 * triangles into each plane's MatrixToWorld. Planes already in the scene are adopted by display
 * name and visibility group at construction, so Create skips them and Delete or Dispose removes
 * them, while the nested PlaneParametersBackup stores visibility and opacity under
 * marker-plus-suffix keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalData;
using DentalProcessors;
using DentalBaseDotNet;
using DentalGUIHelper;
using System.Windows;

namespace DentalProcessorControls
{
    /// <summary>
    /// The static helpers below each build a tool, act on the scene once and drop it without
    /// calling Dispose, so the planes stay in the scene; calling Dispose on an instance removes
    /// every plane it adopted or created.
    /// </summary>
    public class ArticulatorPlanesTool : IDisposable
    {
        #region meshdata labels

        /// <summary>
        /// Keys under which ArticulatorPlanesData.SaveMeshData writes, and the Get methods read,
        /// per-tooth-part mesh data; the same strings are listed in Marker_ArticulatorPlanesData so
        /// ClearPlanesData can remove them. The fields are not readonly, so reassigning one changes
        /// the key for every reader and writer at once.
        /// </summary>
        public static string ArtiType = "ArtiType";
        public static string ExtraArtiPlaneAngle = "ExtraArtiPlaneAngle";
        public static string ExtraArtiPlaneHeight = "ExtraArtiPlaneHeight";
        public static string ExtraArtiPlaneFor2DImageBasedAlignmentSagittalAngle = "ExtraArtiPlaneFor2DImageBasedAlignmentSagittalAngle";
        public static string ExtraArtiPlaneFor2DImageBasedAlignmentFrontalAngle = "ExtraArtiPlaneFor2DImageBasedAlignmentFrontalAngle";
        public static string ExtraArtiPlaneFor2DImageBasedAlignmentHeight = "ExtraArtiPlaneFor2DImageBasedAlignmentHeight";
        /// <summary>
        /// The plane matrix is saved together with the tooth part's own MatrixToWorld at save time
        /// under the Initial key; reading needs both, and a part that lacks either one is skipped.
        /// </summary>
        public static string ExtraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld = "ExtraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld";
        public static string ExtraArtiPlaneFor2DImageBasedAlignmentInitialMatrixToWorld = "ExtraArtiPlaneFor2DImageBasedAlignmentInitialMatrixToWorld";

        /// <summary>
        /// Condylar triangle vertices are stored as Vec3 strings and read back with
        /// Vec3.FromString, with Vec3.NaN as the fallback. In the settings-based constructor p1 is
        /// the incisal needle position and p2 and p3 are the left and right condyles.
        /// </summary>
        public static string CondylarTriangleVertices_p1 = "CondylarTriangleVertices_p1";
        public static string CondylarTriangleVertices_p2 = "CondylarTriangleVertices_p2";
        public static string CondylarTriangleVertices_p3 = "CondylarTriangleVertices_p3";

        /// <summary>
        /// Bonwill triangle vertices, stored like the condylar ones; p1 is the apex that
        /// GetNewCoordinateSystem uses for its second axis and whose distance to the line p2–p3
        /// GetTriangleHeight measures.
        /// </summary>
        public static string BonwillTriangleVertices_p1 = "BonwillTriangleVertices_p1";
        public static string BonwillTriangleVertices_p2 = "BonwillTriangleVertices_p2";
        public static string BonwillTriangleVertices_p3 = "BonwillTriangleVertices_p3";

        /// <summary>
        /// Marker names serve three roles: looked up in DentalConfig.ConfigBase.Translation to give
        /// the plane's NameShort, passed untranslated to ColorParams.GetRenderMaterial, and used
        /// untranslated as the prefix of the visibility and opacity mesh-data keys.
        /// </summary>
        public static string Marker_ArticulatorOcclusionPlane = "Marker_ArticulatorOcclusionPlane";
        public static string Marker_ArticulatorVerticalPlane = "Marker_ArticulatorVerticalPlane";
        public static string Marker_ArticulatorFrontPlane = "Marker_ArticulatorFrontPlane";
        public static string Marker_ArticulatorAdditionalPlane = "Marker_ArticulatorAdditionalPlane";
        public static string Marker_ArticulatorAdditionalPlaneFor2DImageBasedAlignment = "Marker_ArticulatorAdditionalPlaneFor2DImageBasedAlignment";

        /// <summary>
        /// Suffixes appended to a marker name, so the occlusion plane's visibility is stored under
        /// "Marker_ArticulatorOcclusionPlane_Visible" as an int 1 or 0 and its opacity under the
        /// matching "_Opacity" key as a double.
        /// </summary>
        public static string PfxVisible = "_Visible";
        public static string PfxOpacity = "_Opacity";

        /// <summary>
        /// Markers whose _Visible and _Opacity keys PlaneParametersBackup.ClearMeshData removes
        /// from each tooth part.
        /// </summary>
        static List<string>
            Marker_ArticulatorPlanes = new List<string> { Marker_ArticulatorOcclusionPlane, Marker_ArticulatorVerticalPlane, Marker_ArticulatorFrontPlane, Marker_ArticulatorAdditionalPlane };

        /// <summary>
        /// All fourteen geometry and parameter keys; ArticulatorPlanesData.ClearPlanesData removes
        /// each of them from every tooth part in the list it is given.
        /// </summary>
        static List<string>
            Marker_ArticulatorPlanesData = new List<string>
            { ArtiType, ExtraArtiPlaneAngle, ExtraArtiPlaneHeight,
            ExtraArtiPlaneFor2DImageBasedAlignmentSagittalAngle, ExtraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, ExtraArtiPlaneFor2DImageBasedAlignmentHeight,
            ExtraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld, ExtraArtiPlaneFor2DImageBasedAlignmentInitialMatrixToWorld,
            CondylarTriangleVertices_p1, CondylarTriangleVertices_p2, CondylarTriangleVertices_p3, BonwillTriangleVertices_p1, BonwillTriangleVertices_p2, BonwillTriangleVertices_p3 };
        #endregion

        /// <summary>
        /// Null when the tool is built from condyle points, so the getters then rely solely on
        /// _articulatorPlanesData.
        /// </summary>
        private Jaw _jaw = null;
        /// <summary>
        /// May be null, as in the static normal helpers; every Create method and the add and remove
        /// helpers then do nothing, and no existing planes are found.
        /// </summary>
        private Scene _scene = null;
        /// <summary>
        /// Cached snapshot of geometry and parameters, non-null after the settings-based
        /// constructor or when the jaw constructor found every group. While it is set, each getter
        /// answers from it alone and never scans the tooth parts.
        /// </summary>
        private ArticulatorPlanesData _articulatorPlanesData = null;

        /// <summary>
        /// Handles to the plane viewer objects; a non-null handle makes its Create method skip, and
        /// the matching Remove method sets it back to null after taking the object out of the
        /// scene.
        /// </summary>
        private ViewerObject _articulationOcclusionPlane = null;
        private ViewerObject _articulationVerticalPlane = null;
        private ViewerObject _articulationFrontalPlane = null;
        private ViewerObject _articulationExtraPlane = null;
        private ViewerObject _articulationExtraPlaneFor2DImageBasedAlignment = null;

        /// <summary>
        /// Divisor for the extra plane's scale; it stays 1.0 until CalculateExtraArtiPlaneMatrix is
        /// asked to initialise it from the extra plane's bounding box, and later calls without that
        /// flag reuse the stored value.
        /// </summary>
        private double _scaleFactorArtiPlane = 1.0;

        #region constructor
        /// <summary>
        /// Jaw-based construction reads the mesh data once, here; a tool that filled its cache does
        /// not see later changes to the tooth parts.
        /// </summary>
        public ArticulatorPlanesTool(Jaw jaw, Scene scene)
        {
            _jaw = jaw;
            _scene = scene;

            // The getters run while _articulatorPlanesData is still null, so each takes its
            // mesh-data scanning path. All five lookups must succeed for the cache to be built; if
            // any group is missing the cache stays null, and every later getter scans the jaw
            // again for its own group alone, so a tool still finds its triangles when, for
            // example, only the extra plane parameters are absent.
            if (GetCondylarTriangleVertices(out Vec3 cp1, out Vec3 cp2, out Vec3 cp3) && GetBonwillTriangleVertices(out Vec3 bp1, out Vec3 bp2, out Vec3 bp3)
                && GeLastArticulationExtraPlaneParams(out double extraArtiPlaneAngle, out double extraArtiPlaneHeight)
                && GeLastArticulationExtraPlaneFor2DImageBasedAlignmentParams(out double extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentHeight, out Matrix4? extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld)
                && GetArtiType(out string artiType)
                )
            {
                _articulatorPlanesData = new ArticulatorPlanesData(cp1, cp2, cp3, bp1, bp2, bp3,
                    extraArtiPlaneAngle, extraArtiPlaneHeight, extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle,
                    extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, extraArtiPlaneFor2DImageBasedAlignmentHeight, extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld, artiType);
            }

            // Planes already in the scene are adopted by display name and visibility group, so the
            // Create methods leave them as they are and DeleteAllPlanes or Dispose removes them;
            // with a null scene every handle stays null.
            _articulationOcclusionPlane = FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorOcclusionPlane]);
            _articulationVerticalPlane = FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorVerticalPlane]);
            _articulationFrontalPlane = FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorFrontPlane]);
            _articulationExtraPlane = FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorAdditionalPlane]);
            _articulationExtraPlaneFor2DImageBasedAlignment = FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorAdditionalPlaneFor2DImageBasedAlignment]);
        }
        /// <summary>
        /// Builds the cache from articulator settings instead of mesh data: the incisal needle
        /// position becomes both cp1 and bp1, the condyles become cp2 and cp3, and the
        /// articulator's left and right plane legs become bp2 and bp3. _jaw stays null, so the
        /// getters never fall back to tooth parts.
        /// </summary>
        public ArticulatorPlanesTool(Vec3 leftCondyle, Vec3 rightCondyle, double extraArtiPlaneAngle, double extraArtiPlaneHeight, double extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle, double extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, double extraArtiPlaneFor2DImageBasedAlignmentHeight, Matrix4? extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld, string artiType, Scene scene)
        {
            // GetOcclusionPlane is static and reads only configuration, so it can run before
            // _scene is assigned.
            GetOcclusionPlane(out Vec3 incisalNeedleOcclusionPlanePos, out Vec3 articulatorLegLeft, out Vec3 articulatorLegRight);
            _articulatorPlanesData = new ArticulatorPlanesData(incisalNeedleOcclusionPlanePos, leftCondyle, rightCondyle, incisalNeedleOcclusionPlanePos, articulatorLegLeft, articulatorLegRight, 
                extraArtiPlaneAngle, extraArtiPlaneHeight, extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle, extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, extraArtiPlaneFor2DImageBasedAlignmentHeight, extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld, artiType);

            _scene = scene;

            _articulationOcclusionPlane = FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorOcclusionPlane]);
            _articulationVerticalPlane = FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorVerticalPlane]);
            _articulationFrontalPlane = FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorFrontPlane]);
            _articulationExtraPlane = FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorAdditionalPlane]);
            _articulationExtraPlaneFor2DImageBasedAlignment = FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorAdditionalPlaneFor2DImageBasedAlignment]);
        }
        #endregion

        #region Create/Remove functions
        /// <summary>
        /// Builds the occlusion plane directly as a subdivided triangle through the Bonwill
        /// vertices, so its geometry already lies in world coordinates and needs no MatrixToWorld,
        /// unlike the planes made from a plane patch.
        /// </summary>
        private void CreateArtiPlane()
        {
            if (_scene == null) return;

            // bonwill triangle corners
            if (!GetBonwillTriangleVertices(out Vec3 p1, out Vec3 p2, out Vec3 p3))
            {
                // Without Bonwill vertices a warning notification is shown and nothing is created;
                // the other triangle-based Create methods open with the same check and warning.
                SolverenNotification.Show("ArticulatorPlanesTool.NewArticulationNeededWarning", "ArticulatorPlanesTool.Title", MessageBoxImage.Warning);
                return;
            }

            #region create
            // create Articulation plane
            if (_articulationOcclusionPlane == null)
            {
                _articulationOcclusionPlane = MeshFactoryDotNet.CreateTriangleSubdivision(_scene, p1, p2, p3, 2,
                    new Vec3(0.5, 0, 0), new Vec3(0, 1, 0), new Vec3(1, 1, 0)); // texcoords for gridlines

                _articulationOcclusionPlane.SerializationDisabled = false;
                _articulationOcclusionPlane.IsAddedToViewer = true; // this viewer object should be serialized

                _articulationOcclusionPlane.NameShort = DentalConfig.ConfigBase.Translation[Marker_ArticulatorOcclusionPlane];
                _articulationOcclusionPlane.RenderMaterial = DentalData.Config.ColorParams.GetRenderMaterial(Marker_ArticulatorOcclusionPlane);

                // set visibility group
                _articulationOcclusionPlane.VisibilityGroupColor = _articulationOcclusionPlane.RenderMaterial.ColorDiffuse;
                _articulationOcclusionPlane.VisibilityGroupName = DentalConfig.ConfigBase.Translation["ArticulatorPlanes"];

                // The occlusion plane is the only one created visible; the vertical, frontal and
                // both extra planes start hidden until RestorePlaneParameters applies any stored
                // visibility.
                _articulationOcclusionPlane.Visible = true;

                // Coloring takes the vertices in the order p2, p1, p3 and runs after the render
                // material is set; the scene's visualization settings are applied next, before the
                // plane enters the scene.
                ArticulatorProcessor.ColorArticulationPlane(_articulationOcclusionPlane, p2, p1, p3); // green to red color on whole surface
                ArticulatorProcessor.ApplyArticulatorPlaneVisualizationSettingsFromScene(_scene, _articulationOcclusionPlane);

                AddPlaneToViewer(_articulationOcclusionPlane);
            }
            #endregion
        }
        /// <summary>
        /// Takes the object out of the scene and drops the handle, so a later CreateArtiPlane
        /// builds a new triangle from the current data.
        /// </summary>
        private void RemoveArtiPlane()
        {
            if (_articulationOcclusionPlane != null)
            {
                RemovePlaneFromViewer(_articulationOcclusionPlane);
                _articulationOcclusionPlane = null;
            }
        }

        /// <summary>
        /// The vertical plane is a plane patch placed in the frame from GetNewCoordinateSystem,
        /// with the Bonwill plane normal passed as the first axis of the target coordinate system.
        /// </summary>
        private void CreateVerticalArtiPlane()
        {
            if (_scene == null) return;

            // bonwill triangle corners
            if (!GetBonwillTriangleVertices(out Vec3 p1, out Vec3 p2, out Vec3 p3))
            {
                SolverenNotification.Show("ArticulatorPlanesTool.NewArticulationNeededWarning", "ArticulatorPlanesTool.Title", MessageBoxImage.Warning);
                return;
            }

            #region create
            GetNewCoordinateSystem(p1, p2, p3, out Vec3 axis1, out Vec3 axis2, out Vec3 axis3, out Vec3 origin);

            // create Articulation plane
            if (_articulationVerticalPlane == null)
            {
                _articulationVerticalPlane = CreateArticulatorPlane(Marker_ArticulatorVerticalPlane);

                // set transformation matrix, we have to calculate offset and rotation
                _articulationVerticalPlane.MatrixToWorld = Matrix4.Scaling(GetTriangleHeight(p1, p2, p3) / 2d / GetOBoxLonghestAxis(_articulationVerticalPlane.BoundingBoxO)) * Matrix4.TransformationToCoordinateSystem(axis1, axis2, axis3, origin);
                _articulationVerticalPlane.Visible = false;

                AddPlaneToViewer(_articulationVerticalPlane);
            }
            #endregion
        }
        private void RemoveVerticalArtiPlane()
        {
            if (_articulationVerticalPlane != null)
            {
                RemovePlaneFromViewer(_articulationVerticalPlane);
                _articulationVerticalPlane = null;
            }
        }

        /// <summary>
        /// The frontal plane is built from the condylar triangle after it has been flattened to the
        /// height of the midpoint of bp2 and bp3, so both triangles must be present.
        /// </summary>
        private void CreateFrontalArtiPlane()
        {
            if (_scene == null) return;

            // condylar triangle corners
            if (!GetCondylarTriangleVertices(out Vec3 cp1, out Vec3 cp2, out Vec3 cp3))
            {
                SolverenNotification.Show("ArticulatorPlanesTool.NewArticulationNeededWarning", "ArticulatorPlanesTool.Title", MessageBoxImage.Warning);
                return;
            }

            // bonwill triangle corners
            if (!GetBonwillTriangleVertices(out Vec3 bp1, out Vec3 bp2, out Vec3 bp3))
            {
                SolverenNotification.Show("ArticulatorPlanesTool.NewArticulationNeededWarning", "ArticulatorPlanesTool.Title", MessageBoxImage.Warning);
                return;
            }

            // We project the Cp2 and Cp3 points to the horizontal middle plane of the bonwill trianlge (by the use of the mid point of Bp2Bp3).
            Vec3 cp2cp3MidPt = (bp2 + bp3) * 0.5;
            // A plane with normal Vec3.AxisZ through that midpoint is horizontal, so the projected
            // cp2 and cp3 take the midpoint's height.
            CPlane middleHorizontalPlanePolygon = new CPlane(Vec3.AxisZ, cp2cp3MidPt);
            cp2 = middleHorizontalPlanePolygon.projectPoint(cp2);
            cp3 = middleHorizontalPlanePolygon.projectPoint(cp3);

            // cp1-cp2cp3 center line should be parallel to the occlusal plane ,that's why we project only by this center line.
            Vec3 cp1MidPt = (cp2 + cp3) * 0.5;
            cp1 = new CPlane(Vec3.AxisZ, cp1MidPt).projectPoint(cp1); // Note that this projection is NOT on the middle horizontal plane.

            #region create
            // The frame comes from the flattened triangle; its origin is used below only as the
            // point to project, not as the plane's origin.
            GetNewCoordinateSystem(cp1, cp2, cp3, out Vec3 axis1, out Vec3 axis2, out Vec3 axis3, out Vec3 origin);

            // create Articulation plane
            if (_articulationFrontalPlane == null)
            { 
                // Rotating all three axes by 90 degrees about Z turns the frame a quarter turn
                // around the vertical. This happens only when the plane is actually about to be
                // built.
                Matrix4 m = Matrix4.Rotation(Vec3.AxisZ, Math.PI / 2);
                axis3 = m.MultDirMatrix(axis3);
                axis2 = m.MultDirMatrix(axis2);
                axis1 = m.MultDirMatrix(axis1);

                // The projected point is stored back into cp2cp3MidPt and then serves as the
                // plane's origin; the variable's earlier value is no longer needed at this point.
                cp2cp3MidPt = new CPlane(axis3, cp1MidPt).projectPoint(origin); // projecting the origin to the new plane which has rotated with 90 degree to z, so this is the same as drawing a vertical line from origin the straight up until it hits to plane

                _articulationFrontalPlane = CreateArticulatorPlane(Marker_ArticulatorFrontPlane);

                // set transformation matrix, we have to calculate offset and rotation
                _articulationFrontalPlane.MatrixToWorld = Matrix4.Scaling(GetTriangleHeight(cp1, cp2, cp3) / 2d / GetOBoxLonghestAxis(_articulationFrontalPlane.BoundingBoxO)) * Matrix4.TransformationToCoordinateSystem(axis1, axis2, axis3, cp2cp3MidPt);
                _articulationFrontalPlane.Visible = false;

                AddPlaneToViewer(_articulationFrontalPlane);
            }
            #endregion
        }

        private void RemoveFrontalArtiPlane()
        {
            if (_articulationFrontalPlane != null)
            {
                RemovePlaneFromViewer(_articulationFrontalPlane);
                _articulationFrontalPlane = null;
            }
        }

        /// <summary>
        /// Both triangles are required, although only the Bonwill vertices feed the matrix through
        /// CalculateExtraArtiPlaneMatrix; the condylar outputs are only checked.
        /// </summary>
        private void CreateExtraArtiPlane()
        {
            if (_scene == null) return;

            // condylar triangle corners
            if (!GetCondylarTriangleVertices(out Vec3 leftCondyle, out Vec3 rightCondyle, out Vec3 incisalNeedle)
                || !GetBonwillTriangleVertices(out Vec3 p1, out Vec3 p2, out Vec3 p3))
            {
                SolverenNotification.Show("ArticulatorPlanesTool.NewArticulationNeededWarning", "ArticulatorPlanesTool.Title", MessageBoxImage.Warning);
                return;
            }

            #region create            
            // create Articulation plane
            if (_articulationExtraPlane == null)
            {
                _articulationExtraPlane = CreateArticulatorPlane(Marker_ArticulatorAdditionalPlane);

                // here we need to init the matrix from the saved data in _articulatorPlanesData
                _articulationExtraPlane.Visible = false;

                // With a saved angle and height, the matrix is set before the plane enters the
                // scene, with enforceDraw false and the scale divisor taken from this new patch;
                // without them the patch keeps the matrix it was created with.
                if (GeLastArticulationExtraPlaneParams(out double extraArtiPlaneAngle, out double extraArtiPlaneHeight)) UpdateExtraArtiPlaneMatrix(extraArtiPlaneAngle, extraArtiPlaneHeight, false, true);

                AddPlaneToViewer(_articulationExtraPlane);
            }
            #endregion
        }
        /// <summary>
        /// The second extra plane takes its MatrixToWorld as stored instead of computing it, and
        /// needs no triangle; it is created only when the getter reports all four values.
        /// </summary>
        private void CreateExtraArtiPlaneFor2DImageAlignment()
        {
            if (_scene == null) return;

            #region create            
            // create Articulation plane
            if (_articulationExtraPlaneFor2DImageBasedAlignment == null 
                && GeLastArticulationExtraPlaneFor2DImageBasedAlignmentParams(out double extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentHeight, out Matrix4? extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld)
                )
            {
                // The getter's cached path accepts a null matrix, because GetValueOrDefault
                // substitutes the identity, which is non-zero; this check stops creation in that
                // case.
                if (!extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld.HasValue) return;

                _articulationExtraPlaneFor2DImageBasedAlignment = CreateArticulatorPlane(Marker_ArticulatorAdditionalPlaneFor2DImageBasedAlignment);

                // here we need to init the matrix from the saved data in _articulatorPlanesData
                _articulationExtraPlaneFor2DImageBasedAlignment.Visible = false;
                _articulationExtraPlaneFor2DImageBasedAlignment.MatrixToWorld = extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld.Value;

                AddPlaneToViewer(_articulationExtraPlaneFor2DImageBasedAlignment);
            }
            #endregion
        }
        private void RemoveExtraArtiPlane()
        {
            if (_articulationExtraPlane != null)
            {
                RemovePlaneFromViewer(_articulationExtraPlane);
                _articulationExtraPlane = null;
            }
        }

        private void RemoveExtraArtiPlaneFor2DImageBasedAlignment()
        {
            if (_articulationExtraPlaneFor2DImageBasedAlignment != null)
            {
                RemovePlaneFromViewer(_articulationExtraPlaneFor2DImageBasedAlignment);
                _articulationExtraPlaneFor2DImageBasedAlignment = null;
            }
        }
        #endregion

        /// <summary>
        /// Returns the normal of the plane through the Bonwill vertices read from the jaw, without
        /// touching any scene: the tool gets a null scene, so no planes are found or created. It
        /// returns false with a NaN normal when the jaw has no teeth or no Bonwill data.
        /// </summary>
        public static bool OcclusionPlaneNormal(Jaw jaw, out Vec3 normal)
        {
            normal = Vec3.NaN;
            bool isNormalSet = false;

            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0) return isNormalSet;

                // Not disposed; with a null scene its handles stay null, so Dispose would have
                // nothing to remove.
                ArticulatorPlanesTool aal = new ArticulatorPlanesTool(jaw, null);

                if (aal.GetBonwillTriangleVertices(out Vec3 bp1, out Vec3 bp2, out Vec3 bp3))
                {
                    normal = new CPlane(bp1, bp2, bp3).Normal;
                    isNormalSet = true;
                }
            }

            return isNormalSet;
        }

        /// <summary>
        /// Works like OcclusionPlaneNormal, but when an extra plane angle and height are stored,
        /// the Bonwill plane is first transformed by the extra plane matrix. No extra plane object
        /// exists here, so the scale divisor stays 1.0.
        /// </summary>
        public static bool ExtraPlaneNormal(Jaw jaw, out Vec3 normal)
        {
            normal = Vec3.NaN;
            bool isNormalSet = false;

            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0) return isNormalSet;

                ArticulatorPlanesTool aal = new ArticulatorPlanesTool(jaw, null);

                if (aal.GetBonwillTriangleVertices(out Vec3 bp1, out Vec3 bp2, out Vec3 bp3))
                {
                    CPlane p = new CPlane(bp1, bp2, bp3);

                    if (aal.GeLastArticulationExtraPlaneParams(out double extraArtiPlaneAngle, out double extraArtiPlaneHeight) && aal.CalculateExtraArtiPlaneMatrix(extraArtiPlaneAngle, extraArtiPlaneHeight, true, out Matrix4 m))
                    {
                        // The transform is applied only when both parameters exist and the matrix
                        // can be computed; otherwise the plain Bonwill normal is returned.
                        p = p.GetTransformed(m);
                    }

                    normal = p.Normal;
                    isNormalSet = true;
                }
            }

            return isNormalSet;
        }

        #region store/restore visibility and opacity infos
        /// <summary>
        /// Stores visibility and opacity of the planes the caller passes in, not this tool's
        /// handles; null or disposed planes are skipped.
        /// </summary>
        public void StorePlaneParameters( ViewerObject articulationOcclusionPlane, ViewerObject articulationVerticalPlane, ViewerObject articulationFrontalPlane, ViewerObject articulationExtraPlane, ViewerObject articulationExtraPlaneFor2DImageBasedAlignment, List<ToothPart> lst)
        {
            PlaneParametersBackup.Store(articulationOcclusionPlane, articulationVerticalPlane, articulationFrontalPlane, articulationExtraPlane, articulationExtraPlaneFor2DImageBasedAlignment, lst);
        }
        /// <summary>
        /// A new tool adopts the planes currently in the scene, and their visibility and opacity
        /// are written into every part of the jaw; the method returns false only when the jaw, its
        /// teeth or the scene are missing.
        /// </summary>
        public static bool StorePlaneParameters(Jaw jaw, Scene scene)
        {
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0 || scene == null) return false;
                ArticulatorPlanesTool aal = new ArticulatorPlanesTool(jaw, scene);
                aal.StorePlaneParameters(jaw.AllParts);
            }
            return true;
        }

        /// <summary>
        /// Each part in lst gets the same visibility and opacity values for each plane this tool
        /// holds.
        /// </summary>
        public void StorePlaneParameters(List<ToothPart> lst)
        {
            PlaneParametersBackup.Store(_articulationOcclusionPlane, _articulationVerticalPlane, _articulationFrontalPlane, _articulationExtraPlane, _articulationExtraPlaneFor2DImageBasedAlignment, lst);
        }
        /// <summary>
        /// For each plane, the first part in lst that carries both keys sets it; planes with no
        /// stored data keep their current state.
        /// </summary>
        public void RestorePlaneParameters(List<ToothPart> lst)
        {
            PlaneParametersBackup.Restore(_articulationOcclusionPlane, _articulationVerticalPlane, _articulationFrontalPlane, _articulationExtraPlane, _articulationExtraPlaneFor2DImageBasedAlignment, lst);
        }

        /// <summary>
        /// Removes both the visibility and opacity keys and the geometry keys from every part in
        /// lst; a null list does nothing.
        /// </summary>
        public static void ClearMeshData(List<ToothPart> lst)
        {
            PlaneParametersBackup.ClearMeshData(lst);
            ArticulatorPlanesData.ClearPlanesData(lst);
        }

        /// <summary>
        /// Writes the cached geometry and parameters to every part in lst; when the jaw constructor
        /// could not build the cache, nothing is written.
        /// </summary>
        public void SavePlanesData(List<ToothPart> lst)
        {
            if (_articulatorPlanesData != null)
            {
                _articulatorPlanesData.SaveMeshData(lst);
            }
        }

        /// <summary>
        /// Searches the scene on every read instead of checking this tool's handles, so planes
        /// added by other tools count as well.
        /// </summary>
        public bool AnyArticulatorHelperPlaneIsInViewer
        {
            get
            {
                return IsAnyArticulatorHelperPlaneIsInViewer(_scene);
            }
        }
        /// <summary>
        /// Stops at the first of the five planes found; a null scene gives false.
        /// </summary>
        public static bool IsAnyArticulatorHelperPlaneIsInViewer(Scene scene)
        {
            if (scene == null) return false;

            if (FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorOcclusionPlane], scene) != null) return true;
            if (FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorVerticalPlane], scene) != null) return true;
            if (FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorFrontPlane], scene) != null) return true;
            if (FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorAdditionalPlane], scene) != null) return true;
            if (FindViewerObjectByName(DentalConfig.ConfigBase.Translation[Marker_ArticulatorAdditionalPlaneFor2DImageBasedAlignment], scene) != null) return true;

            return false;
        }
        private ViewerObject FindViewerObjectByName(string Name)
        {
            return FindViewerObjectByName(Name, _scene);
        }

        /// <summary>
        /// A match needs both the translated marker name and the translated "ArticulatorPlanes"
        /// visibility group, so other objects with the same name are ignored; the first match in
        /// scene order is returned.
        /// </summary>
        private static ViewerObject FindViewerObjectByName(string Name, Scene scene)
        {
            if (scene == null) return null;

            foreach (ViewerObject vo in scene.ViewerObjects)
            {
                if (vo.NameShort == Name && vo.VisibilityGroupName == DentalConfig.ConfigBase.Translation["ArticulatorPlanes"]) return vo;
            }
            return null;
        }

        /// <summary>
        /// A null scene or object makes adding and removing silent no-ops.
        /// </summary>
        private void AddPlaneToViewer(ViewerObject vo)
        {
            if (_scene == null || vo == null) return;

            _scene.AddObject(vo);
        }

        private void RemovePlaneFromViewer(ViewerObject vo)
        {
            if (_scene == null || vo == null) return;

            _scene.RemoveObject(vo, true);
        }

        /// <summary>
        /// Applies a fresh extra plane matrix only when the plane exists and the computation
        /// succeeds; enforceDraw asks the plane's viewer to redraw at once.
        /// </summary>
        private void UpdateExtraArtiPlaneMatrix(double extraArtiPlaneAngle, double extraArtiPlaneHeight, bool enforceDraw, bool initScaleFactorArtiPlane)
        {
            if (_articulationExtraPlane != null && CalculateExtraArtiPlaneMatrix(extraArtiPlaneAngle, extraArtiPlaneHeight, initScaleFactorArtiPlane, out Matrix4 m))
            {
                _articulationExtraPlane.MatrixToWorld = m;
                if (enforceDraw) _articulationExtraPlane.Viewer.EnforceDrawNow();
            }
        }

        /// <summary>
        /// Tilts the Bonwill triangle by lowering its apex p1, then builds a frame and lowers its
        /// origin. With apex height h = 40 and an angle of 10 degrees, p1.z drops by 40 × tan(10°)
        /// ≈ 7.05; for a horizontal triangle whose p2–p3 edge runs along x, the new height is about
        /// √(40² + 7.05²) ≈ 40.62. A NaN angle or height, or missing Bonwill data, gives false with
        /// a zero matrix.
        /// </summary>
        private bool CalculateExtraArtiPlaneMatrix(double extraArtiPlaneAngle, double extraArtiPlaneHeight, bool initScaleFactorArtiPlane, out Matrix4 mat)
        {
            mat = Matrix4.Zero;
            if (double.IsNaN(extraArtiPlaneAngle) || double.IsNaN(extraArtiPlaneHeight))
                return false;

            if (!GetBonwillTriangleVertices(out Vec3 p1, out Vec3 p2, out Vec3 p3)) return false;

            double h = GetTriangleHeight(p1, p2, p3);

            // shift the intial orientation with the given amount of degree
            p1.z -= h * Math.Tan(extraArtiPlaneAngle * Math.PI / 180);

            // calculate the new height
            h = GetTriangleHeight(p1, p2, p3);

            GetNewCoordinateSystem(p1, p2, p3, out Vec3 axis1, out Vec3 axis2, out Vec3 axis3, out Vec3 origin);

            // The height parameter moves the origin straight down in world z; a height of 2 lowers
            // it by 2 units, independent of the tilt.
            origin.z -= extraArtiPlaneHeight;

            if (initScaleFactorArtiPlane && _articulationExtraPlane != null)
            {
                // With the flag set, the divisor becomes twice the longest bounding-box axis of
                // the current extra plane patch, so the scaled axis length is h / (2a) × a = h /
                // 2, the same half-height rule as the vertical and frontal planes.
                _scaleFactorArtiPlane = 2 * GetOBoxLonghestAxis(_articulationExtraPlane.BoundingBoxO);
            }

            // The axes are passed as axis2, axis3, axis1, with the apex direction first and the
            // triangle normal last, unlike the vertical plane, which passes the normal first.
            mat = Matrix4.Scaling(h / _scaleFactorArtiPlane) * Matrix4.TransformationToCoordinateSystem(axis2, axis3, axis1, origin);

            return true;
        }

        /// <summary>
        /// Length of the longest of the oriented box's three axis vectors, taken as the patch size
        /// before scaling.
        /// </summary>
        private double GetOBoxLonghestAxis(OBox3 obox)
        {
            double a0 = obox.GetAxis(0).Length;
            double a1 = obox.GetAxis(1).Length;
            double a2 = obox.GetAxis(2).Length;

            return Math.Max(Math.Max(a0, a1), a2);
        }

        /// <summary>
        /// The origin is p1 × 0.5 + p2 × 0.25 + p3 × 0.25, halfway between p1 and the midpoint of
        /// p2–p3. For p1 = (0, 40, 0), p2 = (−25, 0, 0) and p3 = (25, 0, 0), the origin is (0, 20,
        /// 0), axis2 is (0, 1, 0), axis1 is the triangle normal and axis3 their cross product. p1
        /// must differ from the midpoint of p2–p3, or axis2 has zero length before normalising.
        /// </summary>
        private void GetNewCoordinateSystem(Vec3 p1, Vec3 p2, Vec3 p3, out Vec3 axis1, out Vec3 axis2, out Vec3 axis3, out Vec3 origin)
        {
            origin = p1 * 0.5 + p2 * 0.25 + p3 * 0.25;

            CPlane p = new CPlane(p1, p2, p3);

            axis1 = p.Normal;
            axis1.Normalize();

            axis2 = p1 - origin;
            axis2.Normalize();

            axis3 = axis1.Cross(axis2);
            axis3.Normalize();
        }

        /// <summary>
        /// Height from p1 to the line through p2 and p3: the cross product's length is twice the
        /// triangle's area, divided by the base. With the points above, (−25, −40, 0) × (25, −40,
        /// 0) has length 2000 and the base is 50, giving 40. If p2 equals p3 the base is zero and
        /// the double division gives infinity or NaN.
        /// </summary>
        private double GetTriangleHeight(Vec3 p1, Vec3 p2, Vec3 p3)
        {
            double baseLength = (p2 - p3).Length;

            Vec3 cp1 = p2 - p1;
            Vec3 cp2 = p3 - p1;

            Vec3 cross = cp1.Cross(cp2);

            return cross.Length / baseLength;
        }

        #region get meshdatas
        /// <summary>
        /// Two sources: when the cache exists it alone answers, and any NaN or infinite vertex
        /// gives false. Otherwise the first tooth part, taking teeth and then parts in order, whose
        /// three Bonwill keys all parse to finite vectors wins. A failed scan leaves the last
        /// part's values in the outputs, so callers must go by the return value.
        /// </summary>
        public bool GetBonwillTriangleVertices(out Vec3 p1, out Vec3 p2, out Vec3 p3)
        {
            p1 = Vec3.NaN;
            p2 = Vec3.NaN;
            p3 = Vec3.NaN;

            if (_articulatorPlanesData != null)
            {
                _articulatorPlanesData.GetArticulatorPlanesData(out Vec3 cp1, out Vec3 cp2, out Vec3 cp3,
                    out p1, out p2, out p3,
                    out double extraArtiPlaneAngle, out double extraArtiPlaneHeight, out double extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentHeight, out Matrix4? extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld,
                    out string artiType);

                if (!(p1.isNaN_Or_Infinity || p2.isNaN_Or_Infinity || p3.isNaN_Or_Infinity)) return true;
                else return false;
            }

            // Without a cache and without a jaw there is nothing to read, so false is returned
            // with NaN outputs.
            if (_jaw == null) return false;

            foreach (Tooth t in _jaw.Teeth)
            {
                foreach (ToothPart tp in t.Parts)
                {
                    p1 = Vec3.FromString(tp.GetMeshData_String(ArticulatorPlanesTool.BonwillTriangleVertices_p1), Vec3.NaN);
                    p2 = Vec3.FromString(tp.GetMeshData_String(ArticulatorPlanesTool.BonwillTriangleVertices_p2), Vec3.NaN);
                    p3 = Vec3.FromString(tp.GetMeshData_String(ArticulatorPlanesTool.BonwillTriangleVertices_p3), Vec3.NaN);
                    if (!(p1.isNaN_Or_Infinity || p2.isNaN_Or_Infinity || p3.isNaN_Or_Infinity)) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same two-source lookup for the condylar triangle; it can come from a different tooth
        /// part than the Bonwill triangle.
        /// </summary>
        public bool GetCondylarTriangleVertices(out Vec3 p1, out Vec3 p2, out Vec3 p3)
        {
            p1 = Vec3.NaN;
            p2 = Vec3.NaN;
            p3 = Vec3.NaN;

            if (_articulatorPlanesData != null)
            {
                _articulatorPlanesData.GetArticulatorPlanesData(
                out p1, out p2, out p3,
                out Vec3 bp1, out Vec3 bp2, out Vec3 bp3,
                out double extraArtiPlaneAngle, out double extraArtiPlaneHeight, out double extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle,
                out double extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentHeight, 
                out Matrix4? extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld,
                out string artiType);

                if (!(p1.isNaN_Or_Infinity || p2.isNaN_Or_Infinity || p3.isNaN_Or_Infinity)) return true;
                else return false;
            }

            if (_jaw == null) return false;

            foreach (Tooth t in _jaw.Teeth)
            {
                foreach (ToothPart tp in t.Parts)
                {
                    p1 = Vec3.FromString(tp.GetMeshData_String(ArticulatorPlanesTool.CondylarTriangleVertices_p1), Vec3.NaN);
                    p2 = Vec3.FromString(tp.GetMeshData_String(ArticulatorPlanesTool.CondylarTriangleVertices_p2), Vec3.NaN);
                    p3 = Vec3.FromString(tp.GetMeshData_String(ArticulatorPlanesTool.CondylarTriangleVertices_p3), Vec3.NaN);
                    if (!(p1.isNaN_Or_Infinity || p2.isNaN_Or_Infinity || p3.isNaN_Or_Infinity)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Angle and height count only together, so a part with just one of them is passed over; a
        /// missing key comes back as null and is mapped to NaN here.
        /// </summary>
        public bool GeLastArticulationExtraPlaneParams(out double extraArtiPlaneAngle, out double extraArtiPlaneHeight)
        {
            extraArtiPlaneAngle = double.NaN;
            extraArtiPlaneHeight = double.NaN;

            if (_articulatorPlanesData != null)
            {
                _articulatorPlanesData.GetArticulatorPlanesData(
                out Vec3 cp1, out Vec3 cp2, out Vec3 cp3,
                out Vec3 bp1, out Vec3 bp2, out Vec3 bp3,
                out extraArtiPlaneAngle, out extraArtiPlaneHeight, out double extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle,
                out double extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentHeight,
                out Matrix4? extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld,
                out string artiType);

                if (!double.IsNaN(extraArtiPlaneAngle) && !double.IsNaN(extraArtiPlaneHeight)) return true;
                else return false;
            }

            if (_jaw == null) return false;

            foreach (Tooth t in _jaw.Teeth)
            {
                foreach (ToothPart tp in t.Parts)
                {
                    extraArtiPlaneAngle = tp.GetMeshData_Double(ArticulatorPlanesTool.ExtraArtiPlaneAngle) ?? double.NaN;
                    extraArtiPlaneHeight = tp.GetMeshData_Double(ArticulatorPlanesTool.ExtraArtiPlaneHeight) ?? double.NaN;
                    if (!double.IsNaN(extraArtiPlaneAngle) && !double.IsNaN(extraArtiPlaneHeight)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Four values must be present: both angles, the height and the matrix. The default matrix
        /// output is a zero matrix wrapped in a nullable, which callers read as no matrix. The
        /// cached path returns the stored matrix unchanged, while the scan path recomputes it from
        /// the part's current transform.
        /// </summary>
        public bool GeLastArticulationExtraPlaneFor2DImageBasedAlignmentParams(out double extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentHeight, out Matrix4? extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld)
        {
            extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle = double.NaN;
            extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle = double.NaN;
            extraArtiPlaneFor2DImageBasedAlignmentHeight = double.NaN;
            extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld = new Matrix4?(Matrix4.Zero);

            if (_articulatorPlanesData != null)
            {
                _articulatorPlanesData.GetArticulatorPlanesData(
                out Vec3 cp1, out Vec3 cp2, out Vec3 cp3,
                out Vec3 bp1, out Vec3 bp2, out Vec3 bp3,
                out double extraArtiPlaneAngle, out double extraArtiPlaneHeight, out extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle,
                out extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, out extraArtiPlaneFor2DImageBasedAlignmentHeight,
                out extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld,
                out string artiType);

                if (!double.IsNaN(extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle) && !double.IsNaN(extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle) && !double.IsNaN(extraArtiPlaneFor2DImageBasedAlignmentHeight) && !extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld.GetValueOrDefault(Matrix4.Identity).isZero)
                    return true;
                else
                    return false;
            }

            if (_jaw == null) return false;

            // Distinct visits a part shared between teeth only once, unlike the nested loops of
            // the other getters.
            foreach (ToothPart tp in _jaw.Teeth.SelectMany(t => t.Parts).Distinct())
            {
                extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle = tp.GetMeshData_Double(ArticulatorPlanesTool.ExtraArtiPlaneFor2DImageBasedAlignmentSagittalAngle) ?? double.NaN;
                extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle = tp.GetMeshData_Double(ArticulatorPlanesTool.ExtraArtiPlaneFor2DImageBasedAlignmentFrontalAngle) ?? double.NaN;
                extraArtiPlaneFor2DImageBasedAlignmentHeight = tp.GetMeshData_Double(ArticulatorPlanesTool.ExtraArtiPlaneFor2DImageBasedAlignmentHeight) ?? double.NaN;
                Matrix4 mat = tp.GetMeshData_Matrix4(ArticulatorPlanesTool.ExtraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld) ?? Matrix4.Zero;
                Matrix4 matInv = tp.GetMeshData_Matrix4(ArticulatorPlanesTool.ExtraArtiPlaneFor2DImageBasedAlignmentInitialMatrixToWorld) ?? Matrix4.Zero;

                if (!mat.isZero && !matInv.isZero 
                    && !double.IsNaN(extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle) && !double.IsNaN(extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle) && !double.IsNaN(extraArtiPlaneFor2DImageBasedAlignmentHeight))
                {
                    // The saved plane matrix is combined with the inverse of the tooth part's
                    // MatrixToWorld recorded at save time under
                    // ExtraArtiPlaneFor2DImageBasedAlignmentInitialMatrixToWorld and with the
                    // part's current MatrixToWorld, so the plane follows the part; matInv is
                    // inverted here. A zero value in either key skips the part, since a zero
                    // matrix cannot be inverted.
                    extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld = mat * matInv.Inverse() * tp.MatrixToWorld;

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any non-empty string counts; null or empty values are skipped in the scan and give false
        /// from the cache.
        /// </summary>
        public bool GetArtiType(out string artiType)
        {
            artiType = null;

            if (_articulatorPlanesData != null)
            {
                _articulatorPlanesData.GetArticulatorPlanesData(
                out Vec3 cp1, out Vec3 cp2, out Vec3 cp3,
                out Vec3 bp1, out Vec3 bp2, out Vec3 bp3,
                out double extraArtiPlaneAngle, out double extraArtiPlaneHeight, out double extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle,
                out double extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentHeight,
                out Matrix4? extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld,
                out artiType);

                if (!string.IsNullOrEmpty(artiType)) return true;
                else return false;
            }

            if (_jaw == null) return false;

            foreach (Tooth t in _jaw.Teeth)
            {
                foreach (ToothPart tp in t.Parts)
                {
                    artiType = tp.GetMeshData_String(ArticulatorPlanesTool.ArtiType);
                    if (!string.IsNullOrEmpty(artiType)) return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Creates a plane patch with the shared naming, material and visibility-group setup, or
        /// returns null without a scene; callers set MatrixToWorld and visibility afterwards.
        /// </summary>
        private ViewerObject CreateArticulatorPlane(string planeType)
        {
            if (_scene == null) return null;

            ViewerObject articulatorPlane = MeshFactoryDotNet.CreatePlanePatch(_scene, true);

            articulatorPlane.SerializationDisabled = false;
            articulatorPlane.IsAddedToViewer = true; // this viewer object should be serialized
            articulatorPlane.NameShort = DentalConfig.ConfigBase.Translation[planeType];
            articulatorPlane.RenderMaterial = DentalData.Config.ColorParams.GetRenderMaterial(planeType);

            // set visibility group
            articulatorPlane.VisibilityGroupColor = articulatorPlane.RenderMaterial.ColorDiffuse;
            // The group name is also half of the lookup in FindViewerObjectByName, so a plane is
            // adopted by later tools only if it uses this group.
            articulatorPlane.VisibilityGroupName = DentalConfig.ConfigBase.Translation["ArticulatorPlanes"];
            return articulatorPlane;
        }

        /// <summary>
        /// Creates the five planes in order, each skipping when its handle is already set or its
        /// data is missing, and then by default restores stored visibility and opacity. The
        /// occlusion plane stays visible unless stored data says otherwise.
        /// </summary>
        public void CreateAllPlanes(List<ToothPart> lst, bool restorePlaneParameters = true)
        {
            CreateArtiPlane();
            CreateVerticalArtiPlane();
            CreateFrontalArtiPlane();
            CreateExtraArtiPlane();
            CreateExtraArtiPlaneFor2DImageAlignment();

            if (restorePlaneParameters) RestorePlaneParameters(lst);
        }

        /// <summary>
        /// Restores the visibility and opacity of the given planes from the mesh data of the tooth parts.
        /// </summary>
        /// <param name="occlusionPlane"></param>
        /// <param name="verticalPlane"></param>
        /// <param name="frontalPlane"></param>
        /// <param name="extraPlane"></param>
        /// <param name="extraPlaneFor2DImageBasedAlignment"></param>
        /// <param name="lst"></param>
        public void InitializeWithSavedPlanesProperties( ViewerObject occlusionPlane, ViewerObject verticalPlane, ViewerObject frontalPlane, ViewerObject extraPlane, ViewerObject extraPlaneFor2DImageBasedAlignment,List<ToothPart> lst)
        {
            PlaneParametersBackup.Restore(occlusionPlane, verticalPlane, frontalPlane, extraPlane, extraPlaneFor2DImageBasedAlignment, lst);
        }

        /// <summary>
        /// Removes whichever planes this tool holds; mesh data is left as it is.
        /// </summary>
        public void DeleteAllPlanes()
        {
            RemoveArtiPlane();
            RemoveVerticalArtiPlane();
            RemoveFrontalArtiPlane();
            RemoveExtraArtiPlane();
            RemoveExtraArtiPlaneFor2DImageBasedAlignment();
        }

        #region static fn-s
        /// <summary>
        /// Adds any plane not yet in the scene and restores stored display state; planes already
        /// present are adopted and not rebuilt. A true result means only that the inputs were
        /// usable, not that a plane was created.
        /// </summary>
        public static bool CreateArticulatorHelperPlanes(Jaw jaw, Scene scene)
        {
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0 || scene == null) return false;

                ArticulatorPlanesTool aal = new ArticulatorPlanesTool(jaw, scene);
                aal.CreateAllPlanes(jaw.AllParts);
            }
            return true;
        }

        /// <summary>
        /// Removes the planes found in the scene by name; it returns true whenever the inputs are
        /// usable, even if no plane was present.
        /// </summary>
        public static bool RemoveArticulatorHelperPlanes(Jaw jaw, Scene scene)
        {
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0 || scene == null) return false;

                ArticulatorPlanesTool aal = new ArticulatorPlanesTool(jaw, scene);
                aal.DeleteAllPlanes();
            }
            return true;
        }
        /// <summary>
        /// Rebuilds the planes from the jaw's current mesh data only when at least one is in the
        /// scene. They are deleted first because Create skips handles that are already set; the
        /// method returns false when none were present.
        /// </summary>
        public static bool UpdateArticulatorHelperPlanes(Jaw jaw, Scene scene)
        {
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0 || scene == null) return false;

                if (IsAnyArticulatorHelperPlaneIsInViewer(scene))
                {
                    ArticulatorPlanesTool aal = new ArticulatorPlanesTool(jaw, scene);
                    aal.DeleteAllPlanes();
                    aal.CreateAllPlanes(jaw.AllParts);

                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// This should only be called on a created object if the Jaw has the mesh datas!
        /// The mesh data is read when this instance is created.
        /// </summary>
        /// <returns></returns>
        public bool AreMeshDataExist()
        {
            // True only when both triangles are found; extra plane and type data are not required
            // here, although the jaw constructor needs them to fill the cache.
            return GetBonwillTriangleVertices(out Vec3 bp1, out Vec3 bp2, out Vec3 bp3) && GetCondylarTriangleVertices(out Vec3 cp1, out Vec3 cp2, out Vec3 cp3);
        }

        public bool IsCreatedFromMeshData
        {
            get
            {
                return _articulatorPlanesData == null;
            }
        }

        /// <summary>
        /// This is the only way we create an ArticulatorPlaneTool from meshdata.
        /// Checking existance should be part of the creation, otherwise we create tools for no reason.
        /// </summary>
        /// <param name="jaw"></param>
        /// <param name="scene"></param>
        /// <returns></returns>
        public static ArticulatorPlanesTool CreateFromMeshData(Jaw jaw, Scene scene)
        {
            // Returns null instead of a tool when the inputs are unusable or either triangle is
            // missing. The returned tool has already adopted any planes in the scene, so disposing
            // it removes them.
            ArticulatorPlanesTool aal = null;
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0 || scene == null) return null;
                aal = new ArticulatorPlanesTool(jaw, scene);
                if (aal.AreMeshDataExist()) return aal;
                aal = null;
            }
            return aal;
        }

        /// <summary>
        /// Builds a throwaway tool that requires a non-null scene, although the check itself reads
        /// only mesh data.
        /// </summary>
        public static bool AreMeshDataExist(Jaw jaw, Scene scene)
        {
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0 || scene == null) return false;
                ArticulatorPlanesTool aal = new ArticulatorPlanesTool(jaw, scene);
                return aal.AreMeshDataExist();
            }
        }

        /// <summary>
        /// This function returns in world coordinates
        /// - incisalNeedleOcclusionPlanePos: the incisal needle postion,
        /// - artiLegLeft : the left leg of the occlusion plane TRIANGLE of the articulator,
        /// - artiLegRight the right leg of the occlusion plane TRIANGLE of the articulator.
        /// </summary>
        /// <returns></returns>
        public static void GetOcclusionPlane( out Vec3 incisalNeedleOcclusionPlanePos, out Vec3 articulatorLegLeft, out Vec3 articulatorLegRight)
        {
            // All three points come out in world coordinates: the legs are offset by the
            // articulator position, and the incisal needle additionally by the distance and height
            // applied below.
            ArticulatorSettings artiState = DentalData.Config.ArticulatorParameters.getArticulatorSettings();
            Vec3 coreArticulatorPos = artiState.ArticulatorPosition;

            articulatorLegRight = Matrix4.Translation(coreArticulatorPos) * artiState.ArticulationPlaneLegRight;
            articulatorLegLeft = Matrix4.Translation(coreArticulatorPos) * artiState.ArticulationPlaneLegLeft;
            GetArticulationPlaneIncisalNeedleFromArticulatorSettings(out incisalNeedleOcclusionPlanePos);
        }

        /// <summary>
        /// get absolute world coordinates
        /// </summary>
        /// <param name="incisalNeedleOcclusionPlanePos"></param>
        public static void GetArticulationPlaneIncisalNeedleFromArticulatorSettings(out Vec3 incisalNeedleOcclusionPlanePos)
        {
            ArticulatorSettings artiState = DentalData.Config.ArticulatorParameters.getArticulatorSettings();
            // The translation is the articulator position plus (0, AnteriorPosteriorDistance,
            // HeightIncisalNeedle); with position (0, 0, 0), distance 90 and height 5, a needle
            // point of (0, 0, 0) moves to (0, 90, 5).
            Matrix4 m = Matrix4.Translation(artiState.ArticulatorPosition + new Vec3(0, artiState.AnteriorPosteriorDistance, artiState.HeightIncisalNeedle));
            incisalNeedleOcclusionPlanePos = m * artiState.ArticulationPlaneIncisalNeedle;
        }
        #endregion

        #region IDisposable related

        /// <summary>
        /// Removes every plane this tool holds from the scene; the class defines no finalizer, so
        /// this only happens when Dispose is called.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is not read; the planes are deleted on every call.
            DeleteAllPlanes();
        }

        #endregion

        #region class ArticulatorPlanesData

        /// <summary>
        /// Holds the condylar and bonwill triangle vertices, the extra plane parameters and the articulator type,
        /// and saves them as mesh data of the given tooth parts.
        /// </summary>
        private class ArticulatorPlanesData
        {
            /// <summary>
            /// Vertices are kept exactly as passed in, NaN values included; the outer getters
            /// decide whether they are usable.
            /// </summary>
            private Vec3 _cp1;
            private Vec3 _cp2;
            private Vec3 _cp3;
            private Vec3 _bp1;
            private Vec3 _bp2;
            private Vec3 _bp3;
            private string _artiType;
            /// <summary>
            /// NaN marks an absent parameter, and SaveMeshData skips writing a NaN angle or height.
            /// </summary>
            private double _extraArtiPlaneAngle = double.NaN;
            private double _extraArtiPlaneHeight = double.NaN;
            private double _extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle = double.NaN;
            private double _extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle = double.NaN;
            private double _extraArtiPlaneFor2DImageBasedAlignmentHeight = double.NaN;
            /// <summary>
            /// A zero matrix, or null, means no matrix; SaveMeshData writes the matrix keys only
            /// when the value is non-zero.
            /// </summary>
            private Matrix4? _extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld = Matrix4.Zero;

            private ArticulatorPlanesData()
            {
            }

            public ArticulatorPlanesData(Vec3 cp1, Vec3 cp2, Vec3 cp3, Vec3 bp1, Vec3 bp2, Vec3 bp3,
                double extraArtiPlaneAngle, double extraArtiPlaneHeight, double extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle, double extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, double extraArtiPlaneFor2DImageBasedAlignmentHeight, Matrix4? extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld, string artiType)
            {
                _cp1 = cp1;
                _cp2 = cp2;
                _cp3 = cp3;
                _bp1 = bp1;
                _bp2 = bp2;
                _bp3 = bp3;
                _extraArtiPlaneAngle = extraArtiPlaneAngle;
                _extraArtiPlaneHeight = extraArtiPlaneHeight;
                _extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle = extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle;
                _extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle = extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle;
                _extraArtiPlaneFor2DImageBasedAlignmentHeight = extraArtiPlaneFor2DImageBasedAlignmentHeight;
                _extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld = extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld;
                _artiType = artiType;
            }

            /// <summary>
            /// Copies every field out at once; each outer getter calls it and keeps only its own
            /// group.
            /// </summary>
            public void GetArticulatorPlanesData(out Vec3 cp1, out Vec3 cp2, out Vec3 cp3, out Vec3 bp1, out Vec3 bp2, out Vec3 bp3, 
                out double extraArtiPlaneAngle, out double extraArtiPlaneHeight, out double extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, out double extraArtiPlaneFor2DImageBasedAlignmentHeight, out Matrix4? extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld, out string artiType)
            {
                cp1 = _cp1;
                cp2 = _cp2;
                cp3 = _cp3;
                bp1 = _bp1;
                bp2 = _bp2;
                bp3 = _bp3;
                extraArtiPlaneAngle = _extraArtiPlaneAngle;
                extraArtiPlaneHeight = _extraArtiPlaneHeight;
                extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle = _extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle;
                extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle = _extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle;
                extraArtiPlaneFor2DImageBasedAlignmentHeight = _extraArtiPlaneFor2DImageBasedAlignmentHeight;
                extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld = _extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld;
                artiType = _artiType;
            }

            /// <summary>
            /// Writes the same values to every part in lst, so any single part can later rebuild
            /// the data; a null list writes nothing. Vectors go through ToString here and are read
            /// back with Vec3.FromString.
            /// </summary>
            public void SaveMeshData(List<ToothPart> lst)
            {
                if (lst != null)
                {
                    foreach (ToothPart tp in lst)
                    {
                        tp.SetMeshData_String(ArticulatorPlanesTool.CondylarTriangleVertices_p1, _cp1.ToString());
                        tp.SetMeshData_String(ArticulatorPlanesTool.CondylarTriangleVertices_p2, _cp2.ToString());
                        tp.SetMeshData_String(ArticulatorPlanesTool.CondylarTriangleVertices_p3, _cp3.ToString());
                        tp.SetMeshData_String(ArticulatorPlanesTool.BonwillTriangleVertices_p1, _bp1.ToString());
                        tp.SetMeshData_String(ArticulatorPlanesTool.BonwillTriangleVertices_p2, _bp2.ToString());
                        tp.SetMeshData_String(ArticulatorPlanesTool.BonwillTriangleVertices_p3, _bp3.ToString());
                        if (!double.IsNaN(_extraArtiPlaneAngle)) tp.SetMeshData_Double(ArticulatorPlanesTool.ExtraArtiPlaneAngle, _extraArtiPlaneAngle);
                        if (!double.IsNaN(_extraArtiPlaneHeight)) tp.SetMeshData_Double(ArticulatorPlanesTool.ExtraArtiPlaneHeight, _extraArtiPlaneHeight);

                        // in this static version MatrixToWorld saved only this one time is ok, but if we edit matrix to world a later time, this will be wrong...
                        // that's why initial matrix to world is saved in the meta data
                        if (!(_extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld ?? Matrix4.Zero).isZero)
                        {
                            tp.SetMeshData_Matrix4(ArticulatorPlanesTool.ExtraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld, _extraArtiPlaneFor2DImageBasedAlignmentMatrixToWorld);
                            // Pairs the plane matrix with the part's transform at save time, for
                            // the reading side in
                            // GeLastArticulationExtraPlaneFor2DImageBasedAlignmentParams.
                            tp.SetMeshData_Matrix4(ArticulatorPlanesTool.ExtraArtiPlaneFor2DImageBasedAlignmentInitialMatrixToWorld, tp.MatrixToWorld);
                        }
                        if (!double.IsNaN(_extraArtiPlaneAngle)) tp.SetMeshData_Double(ArticulatorPlanesTool.ExtraArtiPlaneFor2DImageBasedAlignmentSagittalAngle, _extraArtiPlaneFor2DImageBasedAlignmentSagittalAngle);
                        if (!double.IsNaN(_extraArtiPlaneAngle)) tp.SetMeshData_Double(ArticulatorPlanesTool.ExtraArtiPlaneFor2DImageBasedAlignmentFrontalAngle, _extraArtiPlaneFor2DImageBasedAlignmentFrontalAngle);
                        if (!double.IsNaN(_extraArtiPlaneAngle)) tp.SetMeshData_Double(ArticulatorPlanesTool.ExtraArtiPlaneFor2DImageBasedAlignmentHeight, _extraArtiPlaneFor2DImageBasedAlignmentHeight);
                        tp.SetMeshData_String(ArticulatorPlanesTool.ArtiType, _artiType);
                    }
                }
            }

            /// <summary>
            /// Removes all fourteen keys in Marker_ArticulatorPlanesData from each part; a null
            /// list does nothing.
            /// </summary>
            public static void ClearPlanesData(List<ToothPart> lst)
            {

                if (lst == null) return;
                foreach (string s in Marker_ArticulatorPlanesData)
                {
                    foreach (ToothPart tp in lst)
                    {
                        tp.ClearMeshData(s);
                    }
                }
            }
        }
        #endregion
        #region //class PlaneParametersBackup

        /// <summary>
        /// This class stores and restores the plane visibility and opacity values.
        /// If you add a plane to the application you have to do the following
        /// - extend the corresponding markers (Marker_ArticulatorPlanes),
        /// - add a parameter of the type ViewerObject to Store and Restore functions,
        /// - add this to the body of the Store and Restore functions.
        /// </summary>
        private static class PlaneParametersBackup
        {
            /// <summary>
            /// This removes meshdata if the list is not null
            /// </summary>
            /// <param name="lst"></param>
            public static void ClearMeshData(List<ToothPart> lst)
            {
                if (lst == null) return;

                foreach (string s in ArticulatorPlanesTool.Marker_ArticulatorPlanes)
                {
                    foreach (ToothPart tp in lst)
                    {
                        // Keys are built from marker plus suffix, matching what SaveMeshData
                        // writes.
                        tp.ClearMeshData(s + PfxVisible);
                        tp.ClearMeshData(s + PfxOpacity);
                    }
                }
            }

            /// <summary>
            /// Does nothing if any param is null
            /// </summary>
            /// <param name="plane"></param>
            /// <param name="lst"></param>
            public static void SaveMeshData(string planeName, ViewerObject plane, List<ToothPart> lst)
            {
                if (plane == null || plane.IsDisposedViewerObject || lst == null) return;

                foreach (ToothPart tp in lst)
                {
                    // Every part in the list gets visibility as int 1 or 0 and opacity as a
                    // double.
                    tp.SetMeshData_Int(planeName + PfxVisible, plane.Visible ? 1 : 0);
                    tp.SetMeshData_Double(planeName + PfxOpacity, plane.Opacity);
                }
            }

            /// <summary>
            /// Does nothing if any param is null, and if no opacity and visibility data is stored
            /// </summary>
            /// <param name="plane"></param>
            /// <param name="lst"></param>
            public static void ReadMeshData(string planeName, ViewerObject plane, List<ToothPart> lst)
            {
                if (plane == null || plane.IsDisposedViewerObject || lst == null) return;

                int? visible;
                double? opacity;
                foreach (ToothPart tp in lst)
                {
                    // Both keys must be present in the same part; a part that has only one of them
                    // is passed over.
                    visible = tp.GetMeshData_Int(planeName + PfxVisible);
                    opacity = tp.GetMeshData_Double(planeName + PfxOpacity);

                    if (visible != null && opacity != null)
                    {
                        // Any stored value other than 1 hides the plane, and returning after the
                        // first complete part means later parts cannot override it.
                        plane.Visible = visible == 1;
                        plane.Opacity = opacity.Value;
                        return;
                    }
                }
            }

            /// <summary>
            /// Calls SaveMeshData on each plane.
            /// Planes that are null are skipped.
            /// </summary>
            /// <param name="articulationOcclusionPlane"></param>
            /// <param name="articulationVerticalPlane"></param>
            /// <param name="articulationFrontalPlane"></param>
            /// <param name="articulationExtraPlane"></param>
            /// <param name="articulationExtraPlaneFor2DImageBasedAlignment"></param>
            /// <param name="lst"></param>
            public static void Store(ViewerObject articulationOcclusionPlane, ViewerObject articulationVerticalPlane, ViewerObject articulationFrontalPlane, ViewerObject articulationExtraPlane, ViewerObject articulationExtraPlaneFor2DImageBasedAlignment, List<ToothPart> lst)
            {
                // Each plane is saved under its untranslated marker, so the keys do not depend on
                // the display language.
                SaveMeshData(Marker_ArticulatorOcclusionPlane, articulationOcclusionPlane, lst);
                SaveMeshData(Marker_ArticulatorVerticalPlane, articulationVerticalPlane, lst);
                SaveMeshData(Marker_ArticulatorFrontPlane, articulationFrontalPlane, lst);
                SaveMeshData(Marker_ArticulatorAdditionalPlane, articulationExtraPlane, lst);
                SaveMeshData(Marker_ArticulatorAdditionalPlaneFor2DImageBasedAlignment, articulationExtraPlaneFor2DImageBasedAlignment, lst);
            }

            /// <summary>
            /// calls ReadMeshData on each plane.
            /// Planes that are null are skipped.
            /// </summary>
            /// <param name="articulationOcclusionPlane"></param>
            /// <param name="articulationVerticalPlane"></param>
            /// <param name="articulationFrontalPlane"></param>
            /// <param name="articulationExtraPlane"></param>
            /// <param name="articulationExtraPlaneFor2DImageBasedAlignment"></param>
            /// <param name="lst"></param>
            public static void Restore(ViewerObject articulationOcclusionPlane, ViewerObject articulationVerticalPlane, ViewerObject articulationFrontalPlane, ViewerObject articulationExtraPlane, ViewerObject articulationExtraPlaneFor2DImageBasedAlignment, List<ToothPart> lst)
            {
                // Each plane reads independently, so one plane's data can come from a different
                // part than another's.
                ReadMeshData(Marker_ArticulatorOcclusionPlane, articulationOcclusionPlane, lst);
                ReadMeshData(Marker_ArticulatorVerticalPlane, articulationVerticalPlane, lst);
                ReadMeshData(Marker_ArticulatorFrontPlane, articulationFrontalPlane, lst);
                ReadMeshData(Marker_ArticulatorAdditionalPlane, articulationExtraPlane, lst);
                ReadMeshData(Marker_ArticulatorAdditionalPlaneFor2DImageBasedAlignment, articulationExtraPlaneFor2DImageBasedAlignment, lst);
            }
        }
        #endregion
    }
}
