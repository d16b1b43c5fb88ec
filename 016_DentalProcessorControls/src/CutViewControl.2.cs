/*
 * Keeps a secondary scene view tied to a tooth cut and takes its cut plane from a rectangle
 * object. After each marker update, it hides the secondary copies of markers that lie off that
 * plane. Arrows are judged by how far their endpoints are from the plane, and other visible
 * markers by whether their bounding box meets it. Text markers are shown only when no marker was
 * found outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalData;
using DentalHelperLib;
using DentalBaseDotNet;

namespace DentalProcessorControls {
    public class CutViewControl : MeasurableSecondarySceneViewControl {
        public ToothCutView toothCutView;
        public CutViewRectangleObject rect;

        /// <summary>
        /// Holds the markers from the latest PostMarkerUpdate; it is cleared on every call and
        /// stays empty when null is passed.
        /// </summary>
        public HashSet<ViewerObject> secondaryMarkers = new HashSet<ViewerObject>();

        public CutViewControl() {
        }

        public CutViewControl(Scene primaryScene, Jaw jawIfExists, bool ShareRenderContextWithMainScene, 
            ToothCutView cutView) : base(primaryScene, jawIfExists, ShareRenderContextWithMainScene) {

            toothCutView = cutView;
        }

        public CPlane CutPlane {
            get {
                if(rect == null) {
                    // With no rectangle yet, a default plane is returned.
                    return new CPlane();
                }
                return rect.GetPlane();
            }
        }

        public override void PostMarkerUpdate(List<ViewerObject> markers) {
            secondaryMarkers.Clear();

            if(markers == null) {
                return;
            }

            secondaryMarkers.UnionWith(markers);

            CPlane plane = CutPlane;

            bool atleastOneMarkerOutside = false;

            List<ViewerObject> textViewerObjects = new List<ViewerObject>();
            foreach(var marker in markers) {
                bool outside = false;
                if(marker is ArrowObject) {
                    ArrowObject ao = marker as ArrowObject;
                    // An arrow is outside when either end is more than 0.1 from the plane; ends at
                    // distances 0.05 and -0.2 give 0.2, so it is outside.
                    if (Math.Max(Math.Abs(CutPlane.GetDistance(ao.Start)), Math.Abs(CutPlane.GetDistance(ao.End))) > 0.1) {
                        outside = true;
                    }
                } else if(marker is TextObject) {
                    // Text markers are handled after the loop because their visibility depends on
                    // the result for all other markers.
                    textViewerObjects.Add(marker);
                    continue;
                } else if(marker.IsDisposedViewerObject || !marker.Visible) {
                    // Disposed or hidden markers are skipped, so they can never count as outside.
                    continue;
                } else {
                    if(!marker.BoundingBoxO.Intersect(plane)) {
                        outside = true;
                    }
                }

                if(outside) {
                    atleastOneMarkerOutside = true;
                    var sObj = GetSecondary(marker);
                    if(sObj != null) {
                        sObj.Visible = false;
                    }
                }

            }
            foreach(var marker in textViewerObjects) {
                var sObj = GetSecondary(marker);
                if(sObj != null) {
                    // A single outside marker hides every text marker's secondary copy; otherwise
                    // they are all shown.
                    sObj.Visible = !atleastOneMarkerOutside;
                }
            }
        }
    }
}
