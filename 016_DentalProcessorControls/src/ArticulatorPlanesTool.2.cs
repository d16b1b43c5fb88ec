/*
 * Builds, places and removes four helper planes (occlusion, vertical, frontal and extra) in a 3D
 * scene, using articulation geometry stored in a jaw's tooth-part mesh data. It also saves and
 * restores each plane's visibility and opacity in that same mesh data. A tool instance reads two
 * point triangles, the extra-plane angle and height, and a type string, either from a cached
 * ArticulatorPlanesData or, when none is cached, by scanning the jaw's parts. At construction it
 * adopts any planes already in the scene by name. Static entry points each build a short-lived
 * tool. Dispose removes every plane the instance holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// Operations on articulators planns
    /// </summary>
    public class ArticulatorPlanesTool : IDisposable
    {
        /// <summary>
        /// Null when the tool is built from explicit points; the mesh-data getters then rely only
        /// on _articulatorPlanesData.
        /// </summary>
        private Jaw _jaw;
        private Scene _scene;
        /// <summary>
        /// When non-null, every getter reads from this cache and never scans the jaw, even if the
        /// cached values are NaN.
        /// </summary>
        private ArticulatorPlanesData _articulatorPlanesData;
        /// <summary>
        /// Each of the four plane fields is either an object found in the scene by name at
        /// construction or one created here; null means the plane is not present in this tool's
        /// view of the scene.
        /// </summary>
        private ViewerObject _articulationOcclusionPlane;
        private ViewerObject _articulationVerticalPlane;
        private ViewerObject _articulationFrontalPlane;
        private ViewerObject _articulationExtraPlane;

        /// <summary>
        /// The scene may be null: the static normal queries pass null, so no plane is looked up or
        /// created and only the mesh-data getters are usable.
        /// </summary>
        public ArticulatorPlanesTool(Jaw jaw, Scene scene)
        {
            _jaw = jaw;
            _scene = scene;

            Vec3 v1;
            Vec3 v2;
            Vec3 v3;
            Vec3 v11;
            Vec3 v12;
            Vec3 v13;

            double extraArtiPlaneAngle;
            double extraArtiPlaneHeight;
            string artiType;
            // These lookups run while _articulatorPlanesData is still null, so each scans the
            // jaw's parts; && short-circuits, so the cache is built only when all four values are
            // found, including a non-empty type string.
            if (GetCondylarTriangleVertices(out v11, out v12, out v13)
                && GetBonwillTriangleVertices(out v1, out v2, out v3)
                && GeLastArticulationExtraPlaneParams(out extraArtiPlaneAngle, out extraArtiPlaneHeight)
                && GetArtiType(out artiType)
            )
            {
                // Once set, the later getter calls return these cached values instead of
                // rescanning the parts.
                _articulatorPlanesData = new ArticulatorPlanesData(v11, v12, v13, v1, v2, v3, extraArtiPlaneAngle, extraArtiPlaneHeight, artiType);
            }

            // Adopting existing planes means the Create* methods skip a plane that is already
            // shown, and DeleteAllPlanes or Dispose removes it from the scene even though this
            // instance did not create it.
            _articulationOcclusionPlane = FindViewerObjectByName(ConfigBase.Translation[Marker_ArticulatorOcclusionPlane]);
            _articulationVerticalPlane = FindViewerObjectByName(ConfigBase.Translation[Marker_ArticulatorVerticalPlane]);
            _articulationFrontalPlane = FindViewerObjectByName(ConfigBase.Translation[Marker_ArticulatorFrontPlane]);
            _articulationExtraPlane = FindViewerObjectByName(ConfigBase.Translation[Marker_ArticulatorAdditionalPlane]);
        }

        /// <summary>
        /// Supplies the geometry directly; _jaw stays null, so if any value here is NaN the
        /// matching getter returns false instead of falling back to mesh data.
        /// </summary>
        public ArticulatorPlanesTool(Vec3 v11, Vec3 v12, Vec3 v13, Vec3 v1, Vec3 v2, Vec3 v3
            , double extraArtiPlaneAngle, double extraArtiPlaneHeight, string artiType, Scene scene
        )
        {
            // The cache is always built here, so the getters never consult tooth parts for this
            // instance.
            _articulatorPlanesData = new ArticulatorPlanesData(v11, v12, v13, v1, v2, v3, extraArtiPlaneAngle, extraArtiPlaneHeight, artiType);
            _scene = scene;

            _articulationOcclusionPlane = FindViewerObjectByName(ConfigBase.Translation[Marker_ArticulatorOcclusionPlane]);
            _articulationVerticalPlane = FindViewerObjectByName(ConfigBase.Translation[Marker_ArticulatorVerticalPlane]);
            _articulationFrontalPlane = FindViewerObjectByName(ConfigBase.Translation[Marker_ArticulatorFrontPlane]);
            _articulationExtraPlane = FindViewerObjectByName(ConfigBase.Translation[Marker_ArticulatorAdditionalPlane]);
        }

        /// <summary>
        /// Creates the occlusion plane as a triangle mesh spanning the three Bonwill points; it
        /// does nothing without a scene or when the plane already exists.
        /// </summary>
        private void CreateArtiPlane()
        {
            if (_scene == null)
                return;

            Vec3 p1;
            Vec3 p2;
            Vec3 p3;

            // Missing or non-finite points show a warning notification and abort, leaving the
            // field unchanged.
            if (!GetBonwillTriangleVertices(out p1, out p2, out p3))
            {
                SolverenNotification.Show("ArticulatorPlanesTool.NewArticulationNeededWarning", "ArticulatorPlanesTool.Title", MessageBoxImage.Warning);
                return;
            }

            // The null check makes repeated calls harmless: an adopted or earlier-created plane is
            // kept as it is.
            if (_articulationOcclusionPlane == null)
            {
                // Unlike the other three planes, which are scaled generic patches, this mesh is
                // built directly from the Bonwill points p1, p2, p3.
                _articulationOcclusionPlane = MeshFactoryDotNet.CreateTriangleSubdivision(_scene,
                    p1, p2, p3,
                    2 // flatness
                    , new Vec3(0.5000000, 0.0000000, 0.0000000)
                    , new Vec3(0.0000000, 1.0000000, 0.0000000)
                    , new Vec3(1.0000000, 1.0000000, 0.0000000)
                    );
                _articulationOcclusionPlane.SerializationDisabled = false;
                _articulationOcclusionPlane.IsAddedToViewer = true;
                _articulationOcclusionPlane.NameShort = ConfigBase.Translation[Marker_ArticulatorOcclusionPlane];
                _articulationOcclusionPlane.RenderMaterial = ColorParams.GetRenderMaterial(Marker_ArticulatorOcclusionPlane);
                _articulationOcclusionPlane.VisibilityGroupColor = _articulationOcclusionPlane.RenderMaterial.ColorDiffuse;
                // The short name and this group name are the two keys FindViewerObjectByName
                // matches on, so later tool instances can find the plane again; both come from
                // ConfigBase.Translation, so lookups depend on the same translation being active.
                _articulationOcclusionPlane.VisibilityGroupName = ConfigBase.Translation["ArticulatorPlanes"];

                // The points are passed in the order p2, p1, p3.
                ArticulatorProcessor.ColorArticulationPlane(_articulationOcclusionPlane, p2, p1, p3);

                // Applies scene-level visualization settings before the object is added to the
                // viewer.
                ArticulatorProcessor.ApplyArticulatorPlaneVisualizationSettingsFromScene(_scene, _articulationOcclusionPlane);
                
                AddPlaneToViewer(_articulationOcclusionPlane);
            }
        }

        /// <summary>
        /// Removal is skipped when no occlusion plane is held; otherwise the object leaves the
        /// viewer and the field is cleared so a later Create call rebuilds it.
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
        /// Places a generic plane patch in a frame built from the Bonwill triangle, scaled so its
        /// longest box axis matches half the triangle height.
        /// </summary>
        private void CreateVerticalArtiPlane()
        {
            if (_scene == null)
                return;

            Vec3 p1;
            Vec3 p2;
            Vec3 p3;

            if (!GetBonwillTriangleVertices(out p1, out p2, out p3))
            {
                SolverenNotification.Show("ArticulatorPlanesTool.NewArticulationNeededWarning", "ArticulatorPlanesTool.Title", MessageBoxImage.Warning);
                return;
            }

            Vec3 originCenter;
            Vec3 axis2;
            Vec3 axis3;
            Vec3 axis1;
            // The frame's origin lies halfway between p1 and the midpoint of p2 and p3, and its
            // first axis is the triangle's normal.
            GetNewCoordinateSystem(p1, p2, p3, out axis1, out axis2, out axis3, out originCenter);

            if (_articulationVerticalPlane == null)
            {
                // CreateArticulatorPlane returns null only when _scene is null, which the guard
                // above already excludes.
                _articulationVerticalPlane = CreateArticulatorPlane(Marker_ArticulatorVerticalPlane);
                // The scale is applied before the frame transform. Example: with a triangle height
                // of 40 and a longest patch axis of 1, the scale is 40 / 2 / 1 = 20, so that axis
                // ends up at 20.
                _articulationVerticalPlane.MatrixToWorld =
                    Matrix4.Scaling(GetTriangleHeight(p1, p2, p3) / 2 / GetOBoxLonghestAxis(_articulationVerticalPlane.BoundingBoxO))
                    * Matrix4.TransformationToCoordinateSystem(axis1, axis2, axis3, originCenter);

                AddPlaneToViewer(_articulationVerticalPlane);
            }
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
        /// Builds the frontal plane from the condylar triangle, first flattening it to a single
        /// height taken from the Bonwill triangle.
        /// </summary>
        private void CreateFrontalArtiPlane()
        {
            if (_scene == null)
                return;

            Vec3 p1;
            Vec3 p2;
            Vec3 p3;

            // Both triangles are needed; if either is missing, the same warning is shown and
            // nothing is created.
            if (!GetCondylarTriangleVertices(out p1, out p2, out p3))
            {
                SolverenNotification.Show("ArticulatorPlanesTool.NewArticulationNeededWarning", "ArticulatorPlanesTool.Title", MessageBoxImage.Warning);
                return;
            }

            Vec3 b1;
            Vec3 b2;
            Vec3 b3;
            if (!GetBonwillTriangleVertices(out b1, out b2, out b3))
            {
                SolverenNotification.Show("ArticulatorPlanesTool.NewArticulationNeededWarning", "ArticulatorPlanesTool.Title", MessageBoxImage.Warning);
                return;
            }
            // Only b2 and b3 are used: their midpoint fixes the height (z) at which the condylar
            // points are flattened.
            Vec3 bonwillCenter = (b2 + b3)*0.5;

            // A plane with normal Z through bonwillCenter; projecting onto it sets a point's z to
            // bonwillCenter.z.
            var plane = new CPlane(Vec3.AxisZ, bonwillCenter);

            // Both of the condylar points p2 and p3 are moved to the Bonwill height.
            p2 = plane.projectPoint(p2);
            p3 = plane.projectPoint(p3);

            // p1 is then projected onto the horizontal plane through the midpoint of the projected
            // p2 and p3, so all three points share one z and the triangle lies flat.
            plane = new CPlane(Vec3.AxisZ, (p2+p3)*0.5);
            p1 = plane.projectPoint(p1);

            Vec3 originCenter;
            Vec3 axis2;
            Vec3 axis3;
            Vec3 axis1;
            // Because the flattened triangle is horizontal, axis1 (its normal) is along ±Z and
            // axis2 points from the origin toward p1 in the horizontal plane.
            GetNewCoordinateSystem(p1, p2, p3, out axis1, out axis2, out axis3, out originCenter);

            if (_articulationFrontalPlane == null)
            {
                // Rotating the frame a quarter turn about Z turns the horizontal axes while
                // leaving the Z-aligned normal unchanged.
                var rot = Matrix4.Rotation(Vec3.AxisZ, Math.PI / 2.0);
                axis3 = rot.MultDirMatrix(axis3);
                axis2 = rot.MultDirMatrix(axis2);
                axis1 = rot.MultDirMatrix(axis1);
                // The origin is moved onto the plane through the p2–p3 midpoint whose normal is
                // the rotated axis3.
                originCenter = new CPlane(axis3, (p2+p3)*0.5).projectPoint(originCenter);

                _articulationFrontalPlane = CreateArticulatorPlane(Marker_ArticulatorFrontPlane);
                // The scale uses the height of the flattened triangle, so tilt in the original
                // condylar points does not change the size.
                _articulationFrontalPlane.MatrixToWorld =
                    Matrix4.Scaling(GetTriangleHeight(p1, p2, p3) / 2 / GetOBoxLonghestAxis(_articulationFrontalPlane.BoundingBoxO))
                    * Matrix4.TransformationToCoordinateSystem(axis1, axis2, axis3, originCenter);

                AddPlaneToViewer(_articulationFrontalPlane);
            }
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
        /// Creates the extra plane as a patch whose placement comes from the stored angle and
        /// height relative to the Bonwill triangle.
        /// </summary>
        private void CreateExtraArtiPlane()
        {
            if (_scene == null)
                return;

            Vec3 p1;
            Vec3 p2;
            Vec3 p3;

            Vec3 p11;
            Vec3 p12;
            Vec3 p13;

            // || short-circuits, so the Bonwill points are read only when the condylar triangle is
            // found; only their success matters here, since the points are not used afterwards.
            if (!GetCondylarTriangleVertices(out p1, out p2, out p3) || !GetBonwillTriangleVertices(out p11, out p12, out p13))
            {
                SolverenNotification.Show("ArticulatorPlanesTool.NewArticulationNeededWarning", "ArticulatorPlanesTool.Title", MessageBoxImage.Warning);
                return;
            }

            // The plane is created and added even if no angle and height are found; in that case
            // it keeps the patch's default transform.
            if (_articulationExtraPlane == null)
            {
                _articulationExtraPlane = CreateArticulatorPlane(Marker_ArticulatorAdditionalPlane);

                double extraArtiPlaneAngle;
                double extraArtiPlaneHeight;
                // Passing true recomputes _scaleFactorArtiPlane from this new patch's box before
                // the matrix is built.
                if (GeLastArticulationExtraPlaneParams(out extraArtiPlaneAngle, out extraArtiPlaneHeight))
                {
                    UpdateExtraArtiPlaneMatrix(extraArtiPlaneAngle, extraArtiPlaneHeight, false, true);
                }

                AddPlaneToViewer(_articulationExtraPlane);
            }
        }

        private void RemoveExtraArtiPlane()
        {
            if (_articulationExtraPlane != null)
            {
                RemovePlaneFromViewer(_articulationExtraPlane);
                _articulationExtraPlane = null;
            }
        }

        /// <summary>
        /// Returns the normal of the plane through the Bonwill points for a jaw without touching
        /// any scene; on failure normal stays NaN and the result is false.
        /// </summary>
        public static bool OcclusionPlaneNormal(Jaw jaw, out Vec3 normal)
        {
            normal = Vec3.NaN;
            bool rc = false;
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0)
                {
                    return rc;
                }

                // The null scene means no plane lookup or creation happens; with mesh data for all
                // four values present the tool caches them, otherwise each getter scans the parts.
                var a = new ArticulatorPlanesTool(jaw, null);
                Vec3 p1;
                Vec3 p2;
                Vec3 p3;
                if (a.GetBonwillTriangleVertices(out p1, out p2, out p3))
                {
                    // The normal's sign follows CPlane's handling of the point order p1, p2, p3.
                    normal = new CPlane(p1, p2, p3).Normal;
                    rc = true;
                }

                a = null;
            }
            return rc;
        }

        /// <summary>
        /// Like OcclusionPlaneNormal, but tilts the Bonwill plane by the stored extra-plane
        /// transform when the angle and height exist; if they are missing it still returns true
        /// with the untilted normal.
        /// </summary>
        public static bool ExtraPlaneNormal(Jaw jaw, out Vec3 normal)
        {
            normal = Vec3.NaN;
            bool rc = false;
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0)
                {
                    return rc;
                }

                var a = new ArticulatorPlanesTool(jaw, null);
                Vec3 p1;
                Vec3 p2;
                Vec3 p3;
                // Without Bonwill points, the result is false and normal stays NaN, whether or not
                // the extra-plane values exist.
                if (a.GetBonwillTriangleVertices(out p1, out p2, out p3))
                {
                    var plane = new CPlane(p1, p2, p3);

                    double extraArtiPlaneAngle;
                    double extraArtiPlaneHeight;
                    Matrix4 mat;
                    // No extra-plane object exists without a scene, so the scale factor inside the
                    // matrix stays at its initial 1.0.
                    if (a.GeLastArticulationExtraPlaneParams(out extraArtiPlaneAngle, out extraArtiPlaneHeight)
                        && a.CalculateExtraArtiPlaneMatrix(extraArtiPlaneAngle, extraArtiPlaneHeight, true, out mat)
                    )
                    {
                        // The plane is replaced by its transformed copy before its normal is read.
                        plane = plane.GetTransformed(mat);
                    }

                    normal = plane.Normal;
                    rc = true;
                }

                a = null;
            }
            return rc;
        }

        /// <summary>
        /// Writes the visibility and opacity of the given plane objects, not this instance's own,
        /// into every part of lst; null or disposed planes are skipped.
        /// </summary>
        public void StorePlaneParameters(ViewerObject articulationOcclusionPlane
            , ViewerObject articulationVerticalPlane
            , ViewerObject articulationFrontalPlane
            , ViewerObject articulationExtraPlane
            , List<ToothPart> lst
        )
        {
            PlaneParametersBackup.Store(articulationOcclusionPlane, articulationVerticalPlane, articulationFrontalPlane, articulationExtraPlane, lst);
        }

        /// <summary>
        /// Records the current state of the planes found in the scene into all the jaw's parts; it
        /// returns false only for an empty jaw or a null scene.
        /// </summary>
        public static bool StorePlaneParameters(Jaw jaw, Scene scene)
        {
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0 || scene == null)
                {
                    return false;
                }

                // Only planes adopted by name from the scene have their state recorded.
                var a = new ArticulatorPlanesTool(jaw, scene);
                a.StorePlaneParameters(jaw.AllParts);
                a = null;
            }
            return true;
        }

        /// <summary>
        /// Saves the state of the planes this instance currently holds.
        /// </summary>
        public void StorePlaneParameters(List<ToothPart> lst)
        {
            PlaneParametersBackup.Store(_articulationOcclusionPlane, _articulationVerticalPlane, _articulationFrontalPlane, _articulationExtraPlane, lst);
        }

        /// <summary>
        /// Applies stored visibility and opacity to the held planes; for each plane the first part
        /// with both values wins, and planes with no stored values stay as they are.
        /// </summary>
        public void RestorePlaneParameters(List<ToothPart> lst)
        {
            PlaneParametersBackup.Restore(_articulationOcclusionPlane, _articulationVerticalPlane, _articulationFrontalPlane, _articulationExtraPlane, lst);
        }

        /// <summary>
        /// Removes both the per-plane visibility and opacity keys and all nine geometry keys from
        /// every part in lst.
        /// </summary>
        public static void ClearMeshData(List<ToothPart> lst)
        {
            PlaneParametersBackup.ClearMeshData(lst);
            ArticulatorPlanesData.ClearPlanesData(lst);
        }

        /// <summary>
        /// Saves old articulators settings, so that it can be restored when artic planes are recalculated from inlay fit
        /// </summary>
        public void SavePlanesData(List<ToothPart> lst)
        {
            // Does nothing when no cache exists, so a tool that could not read every value from
            // mesh data writes nothing back.
            if (_articulatorPlanesData != null)
            {
                _articulatorPlanesData.SaveMeshData(lst);
            }
        }

        /// <summary>
        /// Queries the scene again by name instead of reading this instance's fields, so it also
        /// sees planes added by other instances.
        /// </summary>
        public bool AnyArticulatorHelperPlaneIsInViewer
        {
            get
            {
                return IsAnyArticulatorHelperPlaneIsInViewer(_scene);
            }
        }

        /// <summary>
        /// True when at least one of the four plane names is present in the scene's
        /// articulator-planes group; false for a null scene.
        /// </summary>
        public static bool IsAnyArticulatorHelperPlaneIsInViewer(Scene scene)
        {
            if (scene == null)
            {
                return false;
            }

            if (FindViewerObjectByName(ConfigBase.Translation[Marker_ArticulatorOcclusionPlane], scene) != null)
            {
                return true;
            }
            if (FindViewerObjectByName(ConfigBase.Translation[Marker_ArticulatorVerticalPlane], scene) != null)
            {
                return true;
            }
            if (FindViewerObjectByName(ConfigBase.Translation[Marker_ArticulatorFrontPlane], scene) != null)
            {
                return true;
            }
            if (FindViewerObjectByName(ConfigBase.Translation[Marker_ArticulatorAdditionalPlane], scene) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Instance shortcut that searches this tool's scene and returns null when the scene is
        /// null.
        /// </summary>
        private ViewerObject FindViewerObjectByName(string Name)
        {
            return FindViewerObjectByName(Name, _scene);
        }


        /// <summary>
        /// Returns the first viewer object whose short name and visibility group both match; an
        /// object with the same name in another group is ignored.
        /// </summary>
        private static ViewerObject FindViewerObjectByName(string Name, Scene scene)
        {
            if (scene == null)
                return null;

            foreach (ViewerObject vo in ((Viewer)scene).ViewerObjects)
            {
                // The group name is translated on each comparison, so it must match the
                // translation used when the plane was created.
                if (vo.NameShort == Name && vo.VisibilityGroupName == ConfigBase.Translation["ArticulatorPlanes"])
                {
                    return vo;
                }
            }
            return null;
        }

        /// <summary>
        /// No-op for a null scene or null object, which lets callers pass the result of
        /// CreateArticulatorPlane without a check.
        /// </summary>
        private void AddPlaneToViewer(ViewerObject vo)
        {
            if (_scene == null || vo == null)
                return;

            ((Viewer)_scene).AddObject(vo);
        }

        /// <summary>
        /// Same null guards as AddPlaneToViewer.
        /// </summary>
        private void RemovePlaneFromViewer(ViewerObject vo)
        {
            if (_scene == null || vo == null)
                return;

            ((Viewer)_scene).RemoveObject(vo, true);
        }

        /// <summary>
        /// Reapplies the extra-plane transform for a new angle and height; nothing changes when no
        /// extra plane is held or the calculation fails.
        /// </summary>
        private void UpdateExtraArtiPlaneMatrix(double extraArtiPlaneAngle, double extraArtiPlaneHeight, bool enforceDraw, bool initScaleFactorArtiPlane)
        {
            Matrix4 mat;
            // && ensures the calculation, including any scale-factor reset, runs only when the
            // extra plane exists.
            if (_articulationExtraPlane != null && CalculateExtraArtiPlaneMatrix(extraArtiPlaneAngle, extraArtiPlaneHeight, initScaleFactorArtiPlane, out mat))
            {
                _articulationExtraPlane.MatrixToWorld = mat;
                if (enforceDraw)
                {
                    _articulationExtraPlane.Viewer.EnforceDrawNow();
                }
            }
        }

        /// <summary>
        /// Builds the extra plane's world matrix: the Bonwill apex is lowered to tilt the triangle
        /// by the angle, a frame is built on the tilted triangle, and its origin is lowered by the
        /// height.
        /// </summary>
        private bool CalculateExtraArtiPlaneMatrix(double extraArtiPlaneAngle, double extraArtiPlaneHeight, bool initScaleFactorArtiPlane, out Matrix4 mat)
        {
            mat = Matrix4.Zero;
            // NaN angle or height returns false with mat set to Matrix4.Zero, which callers must
            // not apply.
            if (double.IsNaN(extraArtiPlaneAngle) || double.IsNaN(extraArtiPlaneHeight))
            {
                return false;
            }

            Vec3 p1;
            Vec3 p2;
            Vec3 p3;
            if (!GetBonwillTriangleVertices(out p1, out p2, out p3))
            {
                return false;
            }

            //
            // Calculate the new coordinate system positions
            //
            double v = GetTriangleHeight(p1, p2, p3);
            // wuCenter starts as the Bonwill apex p1; p2 and p3 stay fixed and form the tilt
            // hinge.
            Vec3 wuCenter = p1;
            // The angle is in degrees. Example: with height 40 and angle 10°, tan ≈ 0.1763, so z
            // drops by about 7.05; a negative angle raises the apex instead.
            wuCenter.z -= v * Math.Tan(extraArtiPlaneAngle * Math.PI / 180.0);

            // Recalc, because of changed center point
            v = GetTriangleHeight(wuCenter, p2, p3);

            Vec3 originCenter;
            Vec3 axis2;
            Vec3 axis3;
            Vec3 axis1;
            // The frame is rebuilt from the tilted triangle, so its normal reflects the tilt.
            GetNewCoordinateSystem(wuCenter, p2, p3, out axis1, out axis2, out axis3, out originCenter);

            // The height offset is applied straight down the world Z axis, not along the tilted
            // normal.
            originCenter.z -= extraArtiPlaneHeight;

            // When not initializing, the factor from an earlier call is reused; it starts at 1.0
            // until a plane has set it.
            if (initScaleFactorArtiPlane && _articulationExtraPlane != null)
            {
                // The factor is twice the patch's longest box axis, so the final scale v / factor
                // maps that axis to half the tilted triangle's height.
                _scaleFactorArtiPlane = 2.0 * GetOBoxLonghestAxis(_articulationExtraPlane.BoundingBoxO);
            }

            // The axes are passed as axis2, axis3, axis1, unlike the vertical and frontal planes,
            // which use axis1, axis2, axis3.
            mat = Matrix4.Scaling(v / _scaleFactorArtiPlane) * Matrix4.TransformationToCoordinateSystem(axis2, axis3, axis1, originCenter);

            return true;
        }

        /// <summary>
        /// Persists between calls so that updates made without initScaleFactorArtiPlane keep the
        /// size chosen when the plane was created.
        /// </summary>
        private double _scaleFactorArtiPlane = 1.0;

        /// <summary>
        /// Returns the largest of the lengths of the box's three axis vectors.
        /// </summary>
        double GetOBoxLonghestAxis(OBox3 obox)
        {
            double l1, l2, l3;
            var axis = obox.GetAxis(0);
            l1 = axis.Length;
            axis = obox.GetAxis(1);
            l2 = axis.Length;
            axis = obox.GetAxis(2);
            l3 = axis.Length;
            return Math.Max(Math.Max(l1,l2),l3);
        }

        /// <summary>
        /// Derives an orthonormal frame from three points. Example: p1=(0,10,0), p2=(-5,0,0),
        /// p3=(5,0,0) gives origin (0,5,0), axis2 (0,1,0), axis1 ±Z, and axis3 perpendicular to
        /// both.
        /// </summary>
        private void GetNewCoordinateSystem(Vec3 p1, Vec3 p2, Vec3 p3,
            out Vec3 axis1
            , out Vec3 axis2
            , out Vec3 axis3
            , out Vec3 origin)
        {
            // The weights sum to 1, placing the origin halfway between p1 and the midpoint of p2
            // and p3.
            origin = p1 * 0.5 + p2 * 0.25 + p3 * 0.25;
            CPlane p = new CPlane(p1, p2, p3);
            axis1 = p.Normal;
            axis1.Normalize();
            // axis2 lies in the triangle's plane and points toward p1; it is perpendicular to
            // axis1 because both p1 and origin lie in the plane.
            axis2 = p1 - origin;
            axis2.Normalize();
            // The cross product completes a right-handed set; normalizing only guards against
            // rounding.
            axis3 = axis1.Cross(axis2);
            axis3.Normalize();
        }

        /// <summary>
        /// The height of a triangle defined by 3 vertexes
        /// </summary>
        private double GetTriangleHeight(Vec3 p1, Vec3 p2, Vec3 p3)
        {
            // Uses |(p2−p1)×(p3−p1)|, twice the area, divided by the base |p2−p3|. Example:
            // p1=(0,10,0), p2=(-5,0,0), p3=(5,0,0) gives 100 / 10 = 10; equal p2 and p3 give a
            // zero divisor.
            double dist = (p2 - p3).Length;
            Vec3 x = p2 - p1;
            Vec3 y = p3 - p1;
            dist = x.Cross(y).Length / dist;
            return dist;
        }

        /// <summary>
        /// Bonwill Dreieck Occklusionsebene
        /// </summary>
        public bool GetBonwillTriangleVertices(out Vec3 p1, out Vec3 p2, out Vec3 p3)
        {
            // The outputs start as NaN so that callers receive NaN whenever the result is false.
            p1 = Vec3.NaN;
            p2 = Vec3.NaN;
            p3 = Vec3.NaN;

            // With a cache present, the jaw is never scanned, even if the cached points are not
            // finite.
            if (_articulatorPlanesData != null)
            {
                Vec3 cp1, cp2, cp3;
                double extraArtiPlaneAngle, extraArtiPlaneHeight;
                string artiType;

                _articulatorPlanesData.GetArticulatorPlanesData(out cp1, out cp2, out cp3, out p1, out p2, out p3, out extraArtiPlaneAngle, out extraArtiPlaneHeight, out artiType);

                // All three points must be finite; a single NaN or infinite coordinate makes the
                // result false.
                if (!p1.isNaN_Or_Infinity && !p2.isNaN_Or_Infinity && !p3.isNaN_Or_Infinity)
                {
                    return true;
                }
                return false;
            }
            if (_jaw == null)
            {
                return false;
            }
            // Scans parts in tooth order and returns the first part whose three stored points all
            // parse as finite; points are never combined from different parts.
            foreach (Tooth tooth in _jaw.Teeth)
            {
                foreach (ToothPart part in tooth.Parts)
                {
                    // A missing or unparsable entry becomes NaN through the default passed to
                    // Vec3.FromString.
                    p1 = Vec3.FromString(part.GetMeshData_String(BonwillTriangleVertices_p1), Vec3.NaN);
                    p2 = Vec3.FromString(part.GetMeshData_String(BonwillTriangleVertices_p2), Vec3.NaN);
                    p3 = Vec3.FromString(part.GetMeshData_String(BonwillTriangleVertices_p3), Vec3.NaN);
                    if (!p1.isNaN_Or_Infinity && !p2.isNaN_Or_Infinity && !p3.isNaN_Or_Infinity)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Bonwill Dreieck Frontalebene A
        /// </summary>
        public bool GetCondylarTriangleVertices(out Vec3 p1, out Vec3 p2, out Vec3 p3)
        {
            // Same lookup order as GetBonwillTriangleVertices: the cache first, then the first
            // part with three finite condylar points.
            p1 = Vec3.NaN;
            p2 = Vec3.NaN;
            p3 = Vec3.NaN;

            // The Bonwill outputs are read into locals and discarded; only the condylar points are
            // returned.
            if (_articulatorPlanesData != null)
            {
                Vec3 bp1, bp2, bp3;
                double extraArtiPlaneAngle, extraArtiPlaneHeight;
                string artiType;

                _articulatorPlanesData.GetArticulatorPlanesData(out p1, out p2, out p3, out bp1, out bp2, out bp3, out extraArtiPlaneAngle, out extraArtiPlaneHeight, out artiType);

                if (!p1.isNaN_Or_Infinity && !p2.isNaN_Or_Infinity && !p3.isNaN_Or_Infinity)
                {
                    return true;
                }
                return false;
            }
            if (_jaw == null)
            {
                return false;
            }
            // When nothing matches, p1–p3 hold whatever the last part produced, which may be
            // partly finite, so callers must check the return value.
            foreach (Tooth tooth in _jaw.Teeth)
            {
                foreach (ToothPart part in tooth.Parts)
                {
                    p1 = Vec3.FromString(part.GetMeshData_String(CondylarTriangleVertices_p1), Vec3.NaN);
                    p2 = Vec3.FromString(part.GetMeshData_String(CondylarTriangleVertices_p2), Vec3.NaN);
                    p3 = Vec3.FromString(part.GetMeshData_String(CondylarTriangleVertices_p3), Vec3.NaN);
                    if (!p1.isNaN_Or_Infinity && !p2.isNaN_Or_Infinity && !p3.isNaN_Or_Infinity)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the stored extra-plane angle and height; both must be non-NaN for success.
        /// </summary>
        public bool GeLastArticulationExtraPlaneParams(out double extraArtiPlaneAngle, out double extraArtiPlaneHeight)
        {
            extraArtiPlaneAngle = double.NaN;
            extraArtiPlaneHeight = double.NaN;

            if (_articulatorPlanesData != null)
            {
                Vec3 cp1, cp2, cp3, bp1, bp2, bp3;
                string artiType;

                _articulatorPlanesData.GetArticulatorPlanesData(out cp1, out cp2, out cp3, out bp1, out bp2, out bp3, out extraArtiPlaneAngle, out extraArtiPlaneHeight, out artiType);

                if (!double.IsNaN(extraArtiPlaneAngle) && !double.IsNaN(extraArtiPlaneHeight))
                {
                    return true;
                }
                return false;
            }
            if (_jaw == null)
            {
                return false;
            }
            // The first part holding both values wins; a part with only one of them is skipped.
            foreach (Tooth tooth in _jaw.Teeth)
            {
                foreach (ToothPart part in tooth.Parts)
                {
                    // A missing entry comes back null and is turned into NaN, which fails the
                    // check below.
                    extraArtiPlaneAngle = part.GetMeshData_Double(ExtraArtiPlaneAngle) ?? double.NaN;
                    extraArtiPlaneHeight = part.GetMeshData_Double(ExtraArtiPlaneHeight) ?? double.NaN;
                    if (!double.IsNaN(extraArtiPlaneAngle) && !double.IsNaN(extraArtiPlaneHeight))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Succeeds only for a non-empty type string, so an empty stored value counts as missing.
        /// </summary>
        public bool GetArtiType(out string artiType)
        {
            artiType = null;

            if (_articulatorPlanesData != null)
            {
                Vec3 cp1, cp2, cp3, bp1, bp2, bp3;
                double extraArtiPlaneAngle, extraArtiPlaneHeight;

                _articulatorPlanesData.GetArticulatorPlanesData(out cp1, out cp2, out cp3, out bp1, out bp2, out bp3, out extraArtiPlaneAngle, out extraArtiPlaneHeight, out artiType);
                // A cache can hold a null type only when built by the explicit-points constructor;
                // this getter then fails even though the cache exists.
                if (!string.IsNullOrEmpty(artiType))
                {
                    return true;
                }
                return false;
            }

            if (_jaw == null)
            {
                return false;
            }
            foreach (Tooth tooth in _jaw.Teeth)
            {
                foreach (ToothPart part in tooth.Parts)
                {
                    // The first part with a non-empty value is used; parts are not compared with
                    // one another.
                    artiType = part.GetMeshData_String(ArtiType);
                    if (!string.IsNullOrEmpty(artiType))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates an unplaced patch with the naming, material and group that
        /// FindViewerObjectByName relies on; it returns null without a scene and does not add the
        /// patch to the viewer.
        /// </summary>
        private ViewerObject CreateArticulatorPlane(string planeType)
        {
            if (_scene == null)
            {
                return null;
            }

            // Callers must set MatrixToWorld afterwards; until then the patch keeps the factory's
            // own transform.
            ViewerObject plane = MeshFactoryDotNet.CreatePlanePatch(_scene);
            plane.SerializationDisabled = false;
            plane.IsAddedToViewer = true;
            plane.NameShort = ConfigBase.Translation[planeType];
            plane.RenderMaterial = ColorParams.GetRenderMaterial(planeType);
            plane.VisibilityGroupColor = plane.RenderMaterial.ColorDiffuse;
            plane.VisibilityGroupName = ConfigBase.Translation["ArticulatorPlanes"];

            return plane;
        }


        /// <summary>
        /// Erezugt alle 4 Hilfesebenen und setzt deren Parameter, falls restorePlaneParameters==true
        /// </summary>
        public void CreateAllPlanes(List<ToothPart> lst, bool restorePlaneParameters = true)
        {
            // Planes that already exist are left as they are, so only missing ones are built; each
            // Create* may show its own warning when data is missing.
            CreateArtiPlane();
            CreateVerticalArtiPlane();
            CreateFrontalArtiPlane();
            CreateExtraArtiPlane();

            if (restorePlaneParameters)
            {
                RestorePlaneParameters(lst);
            }
        }

        /// <summary>
        /// Applies stored visibility and opacity to the given plane objects instead of this
        /// instance's planes.
        /// </summary>
        public void InitializeWithSavedPlanesProperties(ViewerObject occlusionPlane, ViewerObject verticalPlane, ViewerObject frontalPlane, ViewerObject extraPlane, List<ToothPart> lst)
        {
            PlaneParametersBackup.Restore(occlusionPlane, verticalPlane, frontalPlane, extraPlane, lst);
        }

        /// <summary>
        /// Removes every held plane from the viewer and clears its field; planes that are not held
        /// are skipped.
        /// </summary>
        public void DeleteAllPlanes()
        {
            RemoveArtiPlane();
            RemoveVerticalArtiPlane();
            RemoveFrontalArtiPlane();
            RemoveExtraArtiPlane();
        }

        /// <summary>
        /// Adds any missing planes to the scene and applies stored visibility and opacity; true
        /// only means the jaw and scene were usable, not that every plane was built.
        /// </summary>
        public static bool CreateArticulatorHelperPlanes(Jaw jaw, Scene scene)
        {
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0 || scene == null)
                {
                    return false;
                }

                var a = new ArticulatorPlanesTool(jaw, scene);
                // AllParts is used both as the source of the stored plane state and as the list
                // passed to Restore.
                a.CreateAllPlanes(jaw.AllParts);
                a = null;
            }
            return true;
        }
        /// <summary>
        /// Removes planes found by name in the scene; returns true even when none was present.
        /// </summary>
        public static bool RemoveArticulatorHelperPlanes(Jaw jaw, Scene scene)
        {
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0 || scene == null)
                {
                    return false;
                }

                var a = new ArticulatorPlanesTool(jaw, scene);
                a.DeleteAllPlanes();
                a = null;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the planes only when at least one is in the scene, so hidden-by-removal planes
        /// are not brought back; returns false when nothing was rebuilt.
        /// </summary>
        public static bool UpdateArticulatorHelperPlanes(Jaw jaw, Scene scene)
        {
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0 || scene == null)
                {
                    return false;
                }

                // The scene is checked before a tool is built, so an update without any visible
                // plane costs only the name lookups.
                if (IsAnyArticulatorHelperPlaneIsInViewer(scene))
                {
                    var a = new ArticulatorPlanesTool(jaw, scene);
                    a.DeleteAllPlanes();
                    // After deletion every plane is recreated from the current geometry, and
                    // visibility and opacity come from the values stored in the parts, not from
                    // the removed objects.
                    a.CreateAllPlanes(jaw.AllParts);
                    a = null;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both calls always run because &amp;= does not short-circuit; the result is true only
        /// when both triangles are found.
        /// </summary>
        public bool AreMeshDataExist()
        {
            Vec3 p1;
            Vec3 p2;
            Vec3 p3;
            bool rv = GetBonwillTriangleVertices(out p1, out p2, out p3);
            // The output points are overwritten and discarded; only the flag is returned.
            rv &= GetCondylarTriangleVertices(out p1, out p2, out p3);
            return rv;
        }

        /// <summary>
        /// True when no cache exists, which for a jaw-built tool means at least one of the four
        /// values was missing from mesh data.
        /// </summary>
        public bool IsCreatedFromMeshData
        {
            get
            {
                return _articulatorPlanesData == null;
            }
        }

        /// <summary>
        /// Returns a tool only when both triangles are found for the jaw; the caller then owns it,
        /// and disposing it removes every plane it adopted from the scene.
        /// </summary>
        public static ArticulatorPlanesTool CreateFromMeshData(Jaw jaw, Scene scene)
        {
            ArticulatorPlanesTool a = null;
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0 || scene == null)
                {
                    return null;
                }

                a = new ArticulatorPlanesTool(jaw, scene);
                // On failure the instance is dropped without Dispose, so planes it adopted stay in
                // the scene.
                if (a.AreMeshDataExist())
                {
                    return a;
                }
                a = null;
            }
            return null;
        }

        /// <summary>
        /// Same checks as CreateFromMeshData but returns only the flag; the temporary tool is not
        /// disposed, so its planes remain in the scene.
        /// </summary>
        public static bool AreMeshDataExist(Jaw jaw, Scene scene)
        {
            using (new HourGlassHolder())
            {
                if (jaw == null || jaw.Teeth == null || jaw.Teeth.Count == 0 || scene == null)
                {
                    return false;
                }

                var a = new ArticulatorPlanesTool(jaw, scene);
                return a.AreMeshDataExist();
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Disposing removes the held planes from the viewer, including planes adopted at
        /// construction.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is ignored; the same removal runs whichever way this is called.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            DeleteAllPlanes();
        }
        #endregion

        /// <summary>
        /// Immutable holder for the two triangles, extra-plane parameters and type string, which it
        /// can also write to tooth-part mesh data.
        /// </summary>
        class ArticulatorPlanesData
        {
            private ArticulatorPlanesData()
            {
            }

            /// <summary>
            /// Values are stored as given; NaN and null are allowed, and the getters on the outer
            /// class decide whether they count as present.
            /// </summary>
            public ArticulatorPlanesData(Vec3 cp1, Vec3 cp2, Vec3 cp3, Vec3 bp1, Vec3 bp2, Vec3 bp3, double extraArtiPlaneAngle, double extraArtiPlaneHeight, string artiType)
            {
                _cp1 = cp1;
                _cp2 = cp2;
                _cp3 = cp3;
                _bp1 = bp1;
                _bp2 = bp2;
                _bp3 = bp3;
                _extraArtiPlaneAngle = extraArtiPlaneAngle;
                _extraArtiPlaneHeight = extraArtiPlaneHeight;
                _artiType = artiType;
            }

            /// <summary>
            /// The cp fields hold the condylar points and the bp fields hold the Bonwill points,
            /// matching the parameter order of the public constructor.
            /// </summary>
            private Vec3 _cp1;
            private Vec3 _cp2;
            private Vec3 _cp3;
            private Vec3 _bp1;
            private Vec3 _bp2;
            private Vec3 _bp3;
            private string _artiType;
            /// <summary>
            /// NaN doubles as "not set", both for the getters and for SaveMeshData.
            /// </summary>
            private double _extraArtiPlaneAngle = double.NaN;
            private double _extraArtiPlaneHeight = double.NaN;

            /// <summary>
            /// Returns every field at once; callers discard the outputs they do not need.
            /// </summary>
            public void GetArticulatorPlanesData(out Vec3 cp1, out Vec3 cp2, out Vec3 cp3, out Vec3 bp1, out Vec3 bp2, out Vec3 bp3, out double extraArtiPlaneAngle, out double extraArtiPlaneHeight, out string artiType)
            {
                cp1 = _cp1;
                cp2 = _cp2;
                cp3 = _cp3;
                bp1 = _bp1;
                bp2 = _bp2;
                bp3 = _bp3;
                extraArtiPlaneAngle = _extraArtiPlaneAngle;
                extraArtiPlaneHeight = _extraArtiPlaneHeight;
                artiType = _artiType;
            }

            /// <summary>
            /// Writes the same values into every part in lst; a null list is ignored.
            /// </summary>
            public void SaveMeshData(List<ToothPart> lst)
            {
                if (lst != null)
                {
                    foreach (ToothPart part in lst)
                    {
                        part.SetMeshData_String(CondylarTriangleVertices_p1, _cp1.ToString());
                        part.SetMeshData_String(CondylarTriangleVertices_p2, _cp2.ToString());
                        part.SetMeshData_String(CondylarTriangleVertices_p3, _cp3.ToString());
                        part.SetMeshData_String(BonwillTriangleVertices_p1, _bp1.ToString());
                        part.SetMeshData_String(BonwillTriangleVertices_p2, _bp2.ToString());
                        part.SetMeshData_String(BonwillTriangleVertices_p3, _bp3.ToString());
                        // A NaN angle or height is not written, so any earlier value stays in the
                        // part.
                        if (!double.IsNaN(_extraArtiPlaneAngle))
                        {
                            part.SetMeshData_Double(ExtraArtiPlaneAngle, _extraArtiPlaneAngle);
                        }
                        if (!double.IsNaN(_extraArtiPlaneHeight))
                        {
                            part.SetMeshData_Double(ExtraArtiPlaneHeight, _extraArtiPlaneHeight);
                        }
                        // The type string is written even when null.
                        part.SetMeshData_String(ArtiType, _artiType);
                    }
                }
            }

            /// <summary>
            /// Clears all nine geometry keys from each part; the per-plane visibility and opacity
            /// keys are left for PlaneParametersBackup.ClearMeshData.
            /// </summary>
            public static void ClearPlanesData(List<ToothPart> lst)
            {
                if (lst == null)
                    return;

                foreach (string plane in Marker_ArticulatorPlanesData)
                {
                    foreach (ToothPart part in lst)
                    {
                        part.ClearMeshData(plane);
                    }
                }
            }
        }

        /// <summary>
        /// These strings serve as mesh-data keys, and the Marker_* ones also as translation keys
        /// for plane names and as prefixes for the stored visibility and opacity keys.
        /// </summary>
        public static string ArtiType = "ArtiType";
        public static string ExtraArtiPlaneAngle = "ExtraArtiPlaneAngle";
        public static string ExtraArtiPlaneHeight = "ExtraArtiPlaneHeight";

        /// <summary>
        /// The condylar and Bonwill points are each stored under their own key, in the text form
        /// produced by Vec3.ToString and parsed back with Vec3.FromString.
        /// </summary>
        public static string CondylarTriangleVertices_p1 = "CondylarTriangleVertices_p1";
        public static string CondylarTriangleVertices_p2 = "CondylarTriangleVertices_p2";
        public static string CondylarTriangleVertices_p3 = "CondylarTriangleVertices_p3";
        public static string BonwillTriangleVertices_p1 = "BonwillTriangleVertices_p1";
        public static string BonwillTriangleVertices_p2 = "BonwillTriangleVertices_p2";
        public static string BonwillTriangleVertices_p3 = "BonwillTriangleVertices_p3";

        /// <summary>
        /// Translated through ConfigBase.Translation to give the plane's short name, and passed to
        /// ColorParams to choose its render material.
        /// </summary>
        public static string Marker_ArticulatorOcclusionPlane = "Marker_ArticulatorOcclusionPlane";
        public static string Marker_ArticulatorVerticalPlane = "Marker_ArticulatorVerticalPlane";
        public static string Marker_ArticulatorFrontPlane = "Marker_ArticulatorFrontPlane";
        public static string Marker_ArticulatorAdditionalPlane = "Marker_ArticulatorAdditionalPlane";

        /// <summary>
        /// Appended to a plane marker to form its key. Example: Marker_ArticulatorFrontPlane +
        /// PfxOpacity gives "Marker_ArticulatorFrontPlane_Opacity".
        /// </summary>
        public static string PfxVisible = "_Visible";
        public static string PfxOpacity = "_Opacity";

        /// <summary>
        /// Saves and restores each plane's visibility and opacity in tooth-part mesh data, keyed by
        /// the plane marker and a suffix.
        /// </summary>
        static class PlaneParametersBackup
        {
            /// <summary>
            /// Removes both suffixed keys for all four planes from every part; a null list is
            /// ignored.
            /// </summary>
            public static void ClearMeshData(List<ToothPart> lst)
            {
                if (lst == null)
                    return;

                foreach (string plane in Marker_ArticulatorPlanes)
                {
                    foreach (ToothPart part in lst)
                    {
                        part.ClearMeshData(plane + PfxVisible);
                        part.ClearMeshData(plane + PfxOpacity);
                    }
                }
            }

            /// <summary>
            /// Writes Visible as 1 or 0 and the current opacity to every part; null, disposed or
            /// missing inputs write nothing.
            /// </summary>
            public static void SaveMeshData(string planeName, ViewerObject plane, List<ToothPart> lst)
            {
                if (plane == null || plane.IsDisposedViewerObject || lst == null)
                    return;

                foreach (ToothPart part in lst)
                {
                    // Storing the values in every part lets ReadMeshData succeed from whichever
                    // part it checks first.
                    part.SetMeshData_Int(planeName + PfxVisible, plane.Visible ? 1 : 0);
                    part.SetMeshData_Double(planeName + PfxOpacity, plane.Opacity);
                }
            }

            /// <summary>
            /// Applies the first complete visibility and opacity pair found in part order; if no
            /// part holds both, the plane is left unchanged.
            /// </summary>
            public static void ReadMeshData(string planeName, ViewerObject plane, List<ToothPart> lst)
            {
                if (plane == null || plane.IsDisposedViewerObject || lst == null)
                    return;

                foreach (ToothPart part in lst)
                {
                    int? visible = part.GetMeshData_Int(planeName + PfxVisible);
                    double? opacity = part.GetMeshData_Double(planeName + PfxOpacity);
                    // Parts that hold only one of the two values are skipped.
                    if (visible != null && opacity != null)
                    {
                        plane.Visible = visible.Value == 1 ? true : false;
                        plane.Opacity = opacity.Value;
                        // Returning here means later parts cannot override the first match.
                        return;
                    }
                }
            }

            /// <summary>
            /// Saves all four planes in a fixed order; each null plane is simply skipped.
            /// </summary>
            public static void Store(ViewerObject articulationOcclusionPlane
                , ViewerObject articulationVerticalPlane
                , ViewerObject articulationFrontalPlane
                , ViewerObject articulationExtraPlane
                , List<ToothPart> lst
            )
            {
                SaveMeshData(Marker_ArticulatorOcclusionPlane, articulationOcclusionPlane, lst);
                SaveMeshData(Marker_ArticulatorVerticalPlane, articulationVerticalPlane, lst);
                SaveMeshData(Marker_ArticulatorFrontPlane, articulationFrontalPlane, lst);
                SaveMeshData(Marker_ArticulatorAdditionalPlane, articulationExtraPlane, lst);
            }

            /// <summary>
            /// Restores each of the four planes independently from its own keys.
            /// </summary>
            public static void Restore(ViewerObject articulationOcclusionPlane
                , ViewerObject articulationVerticalPlane
                , ViewerObject articulationFrontalPlane
                , ViewerObject articulationExtraPlane
                , List<ToothPart> lst
            )
            {
                ReadMeshData(Marker_ArticulatorOcclusionPlane, articulationOcclusionPlane, lst);
                ReadMeshData(Marker_ArticulatorVerticalPlane, articulationVerticalPlane, lst);
                ReadMeshData(Marker_ArticulatorFrontPlane, articulationFrontalPlane, lst);
                ReadMeshData(Marker_ArticulatorAdditionalPlane, articulationExtraPlane, lst);
            }
        }

        /// <summary>
        /// Static fields are initialized in textual order, so these lists must stay below the
        /// string fields; placed above them, they would capture nulls.
        /// </summary>
        private static List<string> Marker_ArticulatorPlanes = new List<string>
        {
            Marker_ArticulatorOcclusionPlane
            , Marker_ArticulatorVerticalPlane
            , Marker_ArticulatorFrontPlane
            , Marker_ArticulatorAdditionalPlane
        };

        /// <summary>
        /// Lists every geometry key that ClearPlanesData removes; a new key must be added here to
        /// be cleared.
        /// </summary>
        private static List<string> Marker_ArticulatorPlanesData = new List<string>
        {
            ArtiType
            , ExtraArtiPlaneAngle
            , ExtraArtiPlaneHeight
            , CondylarTriangleVertices_p1
            , CondylarTriangleVertices_p2
            , CondylarTriangleVertices_p3
            , BonwillTriangleVertices_p1
            , BonwillTriangleVertices_p2
            , BonwillTriangleVertices_p3
        };
    }
}
