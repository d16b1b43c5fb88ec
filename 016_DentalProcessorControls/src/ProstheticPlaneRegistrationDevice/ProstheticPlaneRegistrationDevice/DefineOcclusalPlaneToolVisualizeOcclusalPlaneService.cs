/*
 * Draws, hides, shows and removes the occlusal plane in a 3D viewer. The plane is drawn as two
 * flat cylinder markers, a filled disc and a wireframe border, each tagged with a fixed NameShort.
 * Removal, hiding and showing find the objects by matching those two names, so they act on
 * whatever objects carry them. CreateOrUpdateOcclusalPlaneViewerObject always clears the old
 * markers first, then sizes the disc from the jaw objects and takes colours from the colour
 * configuration.
 */
using System;
using System.Collections.Generic;

using DentalBaseDotNet;
using DentalConfig;
using DentalProcessors;
using DentalData;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice
{
    public sealed class DefineOcclusalPlaneToolVisualizeOcclusalPlaneService : IDefineOcclusalPlaneToolVisualizeOcclusalPlaneService
    {
        private static readonly DefineOcclusalPlaneToolVisualizeOcclusalPlaneService m_DefaultInstance = new DefineOcclusalPlaneToolVisualizeOcclusalPlaneService();

        /// <summary>
        /// These names tag the disc and border markers; every lookup in this class matches on these
        /// exact strings.
        /// </summary>
        private readonly string m_OcclusalPlaneString = "ProstheticPlaneRegistrationDeviceModel-OcclusalPlane";
        private readonly string m_OcclusalPlaneBorderString = "ProstheticPlaneRegistrationDeviceModel-OcclusalPlaneBorder";

        private DefineOcclusalPlaneToolVisualizeOcclusalPlaneService() { }

        public static DefineOcclusalPlaneToolVisualizeOcclusalPlaneService DefaultInstance
        {
            get => m_DefaultInstance;
        }

        public void RemoveOcclusalPlaneViewerObjectFromViewer(Viewer viewer)
        {
            ArgumentNullException.ThrowIfNull(viewer);
            viewer.ViewerObjects.FindAll(v => v.NameShort != null && (v.NameShort.Equals(m_OcclusalPlaneString) || v.NameShort.Equals(m_OcclusalPlaneBorderString))).
                               ForEach(v => viewer.RemoveObject(v, true));
        }

        public void CreateOrUpdateOcclusalPlaneViewerObject(Viewer viewer, CPlane plane, List<ViewerObject> jawViewerObjects, string visibilityGroupName)
        {
            ArgumentNullException.ThrowIfNull(viewer);
            ArgumentNullException.ThrowIfNull(jawViewerObjects);
            //remove viewer in case it is already existing
            //this is an update operation, therefore there mus always be a clear action first
            this.RemoveOcclusalPlaneViewerObjectFromViewer(viewer);

            //plane is valid
            if (!plane.IsValid)
                throw new ArgumentException("plane is not valid");

            // These starting values for the disc center and radius go by reference to the
            // processor. It can overwrite them with a center and radius derived from the plane and
            // jaw objects, and the result is used for both markers.
            Vec3 planeCenter = Vec3.Zero;
            float planeRadius = 1;
            ProstheticToothPlacementProcessor.FindDiskCenterAndRadiusForPlaneVisualization(plane, jawViewerObjects, ref planeRadius, ref planeCenter);

            //add new viewers

            var occlusalPlaneColorDef = Config.ColorParams.GetColorDefinition($"{nameof(DefineOcclusalPlaneToolVisualizeOcclusalPlaneService)}.OcclusalPlane");
            // Height 0 makes the cylinder a flat disc on the plane. A missing colour definition
            // falls back to green and full opacity.
            var occlusalPlane = viewer.AddCylinderMarker(planeCenter, planeRadius, plane.Normal, 0, occlusalPlaneColorDef?.TypeColor ?? System.Drawing.Color.Green, false);
            occlusalPlane.Opacity = occlusalPlaneColorDef?.Opacity ?? 1;
            occlusalPlane.SerializationDisabled = true;
            occlusalPlane.VisibilityGroupName = visibilityGroupName;
            occlusalPlane.NameShort = m_OcclusalPlaneString;

            var occlusalPlaneBorderColorDef = Config.ColorParams.GetColorDefinition($"{nameof(DefineOcclusalPlaneToolVisualizeOcclusalPlaneService)}.OcclusalPlaneBorder");
            var occlusalPlaneBorder = viewer.AddCylinderMarker(planeCenter, planeRadius, plane.Normal, 0, occlusalPlaneBorderColorDef?.TypeColor ?? System.Drawing.Color.Green, false);
            occlusalPlaneBorder.Opacity = occlusalPlaneBorderColorDef?.Opacity ?? 1;
            // The border uses the same disc geometry as the fill, drawn as wires with the
            // configured plane border thickness so it outlines the disc.
            occlusalPlaneBorder.DrawStyle3D = DrawStyle3D.Wires;
            occlusalPlaneBorder.LineThickness = ProstheticModelAnalysisData.Style.PlaneBorderThickness;
            occlusalPlaneBorder.SerializationDisabled = true;
            occlusalPlaneBorder.VisibilityGroupName = visibilityGroupName;
            occlusalPlaneBorder.NameShort = m_OcclusalPlaneBorderString;
        }

        public void HideOcclusalPlaneViewerObject(Viewer viewer)
        {
            ArgumentNullException.ThrowIfNull(viewer);
            viewer.ViewerObjects.FindAll(v => v.NameShort != null && (v.NameShort.Equals(m_OcclusalPlaneString) || v.NameShort.Equals(m_OcclusalPlaneBorderString))).
                                 ForEach(v => v.Visible = false);
            // Forces an immediate redraw so the change in visibility shows without waiting for
            // another update.
            viewer.EnforceDrawNow();
        }

        public void ShowOcclusalPlaneViewerObject(Viewer viewer)
        {
            ArgumentNullException.ThrowIfNull(viewer);
            viewer.ViewerObjects.FindAll(v => v.NameShort != null && (v.NameShort.Equals(m_OcclusalPlaneString) || v.NameShort.Equals(m_OcclusalPlaneBorderString))).
                                 ForEach(v => v.Visible = true);
            // Shows the markers in the same way, redrawing at once after they are made visible.
            viewer.EnforceDrawNow();
        }
    }
}
