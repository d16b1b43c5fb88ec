/*
 * Holds an ordered list of markers used for smile-design registration. Built from a scene and
 * mouth, it holds two sphere markers at the mouth corners; otherwise markers are appended one at a
 * time through AddMarker. Most queries treat index 0 and index 1 as the pair and return Vec3.Zero
 * until exactly two markers exist. Placement methods move marker locations through a view or
 * supplied matrix. BeginAdjustImage rewires every marker for an image adjustment step.
 */
using System.Collections.Generic;
using System.Drawing;
using DentalBaseDotNet;
using DentalData;
using DentalData.SmileDesign;
using DentalData.SmileDesign.Helpers;
using static DentalProcessorControls.SmileDesign.Utils.DetectionContext;

namespace DentalProcessorControls.SmileDesign.ViewerObjects
{
    internal class RegistrationMarker
    {
        /// <summary>
        /// Reading uses only the first marker, so it needs a non-empty list; writing applies the
        /// value to every marker.
        /// </summary>
        public double MouseColliderDepthOffset
        {
            get => _markerList[0].MouseColliderDepthOffset;
            set => _markerList.ForEach(x => x.MouseColliderDepthOffset = value);
        }

        private List<Marker> MarkerList => _markerList;
        private readonly List<Marker> _markerList = [];


        public RegistrationMarker()
        {
        }


        /// <summary>
        /// The left corner takes the Feature1 colour at index 0 and the right corner takes Feature0
        /// at index 1. GetMarkerDirection and GetCenter depend on this order.
        /// </summary>
        public RegistrationMarker(Scene scene, Mouth mouth)
        {
            var color = Config.ColorParams.GetColorDefinition("SmileDesign.Registration.Feature1").TypeColor;
            _markerList.Add(new SphereMarker(scene, mouth.LeftMouthCorner, color));


            color = Config.ColorParams.GetColorDefinition("SmileDesign.Registration.Feature0").TypeColor;
            _markerList.Add(new SphereMarker(scene, mouth.RightMouthCorner, color));
        }

        /// <summary>
        /// Each marker is disposed and its slot nulled before the list is cleared, so the list ends
        /// up empty.
        /// </summary>
        internal void Dispose()
        {
            for (var i = 0; i < _markerList.Count; i++)
            {
                _markerList[i].Dispose();
                _markerList[i] = null;
            }

            _markerList.Clear();
        }

        internal void SetMarkersVisibility(bool visible)
        {
            foreach (var speStripeMarker in _markerList)
            {
                speStripeMarker.Visible = visible;
            }
        }

        /// <summary>
        /// Only exactly two markers counts as complete; three or more also returns false.
        /// </summary>
        internal bool CanContinue()
        {
            return _markerList.Count == 2;
        }

        /// <summary>
        /// Composes modification onto each marker's existing matrix rather than replacing it.
        /// </summary>
        internal void SetMatrixToWorld(Matrix4 modification)
        {
            foreach (var marker in _markerList)
            {
                marker.MatrixToWorld *= modification;
            }
        }

        /// <summary>
        /// Maps both markers through toScreenFlat and subtracts the first from the second. For
        /// example, mapped points (10,5,0) and (30,5,0) give (20,0,0).
        /// </summary>
        internal Vec3 GetMarkerDirection(Matrix4 toScreenFlat)
        {
            if (!CanContinue())
            {
                return Vec3.Zero;
            }

            var v2 = toScreenFlat * _markerList[0].Location;
            return (toScreenFlat * _markerList[1].Location) - v2;
        }

        internal int GetMarkerCount()
        {
            if (_markerList == null)
            {
                return 0;
            }

            return _markerList.Count;
        }

        internal Marker GetMarker(int id)
        {
            return _markerList[id];
        }

        /// <summary>
        /// Returns the midpoint of the pair; locations (0,0,0) and (4,2,0) give (2,1,0).
        /// </summary>
        internal Vec3 GetCenter()
        {
            if (!CanContinue())
            {
                return Vec3.Zero;
            }

            return (_markerList[1].Location + _markerList[0].Location) * .5;
        }

        internal Vec3 GetMarkerLocation(int index)
        {
            if (_markerList.Count > index)
            {
                return _markerList[index].Location;
            }

            return Vec3.Zero;
        }

        /// <summary>
        /// For each index present in both lists, takes the other marker's view-space x and y but
        /// keeps this marker's own view-space depth, then maps the result back through the inverse
        /// view matrix.
        /// </summary>
        internal void MapMarkersInPlane(Viewer viewer, RegistrationMarker toMarkers)
        {
            var toMarkerList = toMarkers.MarkerList;
            for (var i = 0; i < toMarkerList.Count && i < _markerList.Count; i++)
            {
                var m1 = _markerList[i];
                var m2 = toMarkerList[i];

                var mm = viewer.ViewMatrix;
                var mmInv = mm.Inverse();
                var v1 = mm * m2.Location;
                v1.z = (mm * m1.Location).z;
                m1.Location = mmInv * v1;
            }
        }

        /// <summary>
        /// Points or markers beyond the shorter of the two lengths are ignored.
        /// </summary>
        internal void SetLocations(Matrix4 matrixToWorld, Vec3[] pList)
        {
            for (var i = 0; i < pList.Length && i < _markerList.Count; i++)
            {
                _markerList[i].Location = matrixToWorld * pList[i];
            }
        }

        /// <summary>
        /// Compares by reference identity, and an index past the end gives false.
        /// </summary>
        internal bool IsMarkerSame(int index, Marker marker)
        {
            if (_markerList.Count <= index)
            {
                return false;
            }

            if (ReferenceEquals(_markerList[index], marker))
            {
                return true;
            }

            return false;
        }

        internal void SetLocation(int index, Vec3 location)
        {
            if (_markerList.Count > index)
            {
                _markerList[index].Location = location;
            }
        }

        /// <summary>
        /// Keeps each marker's x and y in m's space but forces z to helperDepth, then maps back
        /// with m's inverse.
        /// </summary>
        internal void SetMarkerObjectDepth(Matrix4 m, double helperDepth)
        {
            foreach (var speStripeMarker in _markerList)
            {
                var mouthPoint = m * speStripeMarker.Location;
                mouthPoint.z = helperDepth;
                speStripeMarker.Location = m.Inverse() * mouthPoint;
            }
        }

        /// <summary>
        /// Returns true when vo is the viewer object of any marker, compared by reference.
        /// </summary>
        internal bool IsMarkerExists(ViewerObject vo)
        {
            foreach (var speStripeMarker in _markerList)
            {
                if (ReferenceEquals(vo, speStripeMarker.MarkerObject))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true while fewer than count markers exist; for example, count 2 with one marker
        /// gives true.
        /// </summary>
        internal bool CheckMarkersCount(int count)
        {
            if (count <= _markerList.Count)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks the colour for the next marker: Feature0 while the list is empty, Feature1 once
        /// any marker exists.
        /// </summary>
        internal Color GetColorDefinition()
        {
            return Config.ColorParams.GetColorDefinition(
                    _markerList.Count > 0 ? "SmileDesign.Registration.Feature1" : "SmileDesign.Registration.Feature0")
                .TypeColor;
        }

        internal void AddMarker(Marker marker, bool isVisible = true)
        {
            marker.Visible = isVisible;
            _markerList.Add(marker);
        }

        /// <summary>
        /// On every marker, clears the highlight, enables mouse collision, installs the given move
        /// and hover callbacks, and sets the collider depth offset.
        /// </summary>
        internal void BeginAdjustImage(Marker.MarkerMoved adjustImageMarkerMoved, Marker.MarkerHover highlightAdjustMarker, double registrationImageDepthOffset)
        {
            foreach (var marker in _markerList)
            {
                marker.Highlight = false;
                marker.MarkerObject.IsMouseCollider = MouseColliderState.Enabled;
                marker.SetMarkerMoved(adjustImageMarkerMoved);
                marker.SetMarkerHover(highlightAdjustMarker);
                marker.MarkerObject.MouseColliderDepthOffset = registrationImageDepthOffset;
            }
        }
    }
}
