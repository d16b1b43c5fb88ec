/*
 * Fits a rotation-axis model to the lower jaw's recorded motion and shows it in the 3D scene.
 * initializeAxisSolver gathers one absolute lower-jaw transformation per path step and a point
 * set, which is either the tracked lower-jaw points or the corners of the jaw ghost's box. From
 * these it builds a new JawAxisSolver and can draw the solver's input points as debug markers.
 * drawSolverAxis turns the solver's axis, or both axes, into cylinders. ApplyJawGhostMovementStep
 * moves the translucent ghost to the modeled pose of a step and records that pose in
 * currentJawGhostTransformation, which initializeAxisSolver later inverts. Each entry point
 * returns at once when IsShowRotationAxisAllowed is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

using DentalBaseDotNet;

using DentalConfig;
using DentalData;
namespace DentalProcessorControls {
    partial class JawMovementPathControl {

        /// <summary>
        /// Replaces axis_solver for _CurrentPath and publishes its error and angle range in
        /// axisSolverInfoArgs. With no current path nothing is rebuilt, but the rotation-axis
        /// properties are still raised.
        /// </summary>
        private void initializeAxisSolver() {
            if (!IsShowRotationAxisAllowed) return;
            if (_CurrentPath != null) {
                // Holds one lower-jaw transformation per step, in step order, so index i of the
                // solver lines up with slider step i.
                List<Matrix4> movements = new List<Matrix4>(_CurrentPath.Steps.Count);
                for (int i = 0; i < _CurrentPath.Steps.Count; i++) {
                    movements.Add(_CurrentPath.GetTransformationAbsolute(i, true, false));
                }
                // The ghost is needed for its bounding box even when it is hidden, so a missing or
                // disposed ghost is created here first.
                if (jawGhost == null || jawGhost.IsDisposedViewerObject) {
                    initializeJawGhost();
                }
                // The ghost mesh currently carries the pose of the last applied step. Undoing it
                // here and redoing it two lines later makes the box describe the jaw in its
                // unmoved pose, which is the frame in which the solver receives its points.
                jawGhost.ApplyThisTransformationDirectlyToMeshIgnoringMatrixToWorld(currentJawGhostTransformation.Inverse());
                OBox3 box = jawGhost.BoundingBoxO;
                jawGhost.ApplyThisTransformationDirectlyToMeshIgnoringMatrixToWorld(currentJawGhostTransformation);
                Dictionary<string, Vec3> selectedPoints = _CurrentPath.TrackedPointsLower;
                List<Vec3> selectedPointsList = new List<Vec3>();
                // Unchecked and indeterminate both count as "use the tracked points". Only an
                // explicit check switches to the eight box corners.
                if (useBoundingBoxEdgesInstead.IsChecked != true) {
                    foreach (string key in selectedPoints.Keys) {
                        selectedPointsList.Add(selectedPoints[key]);
                    }
                } else {
                    for (int i = 0; i < 8; i++) {
                        selectedPointsList.Add(box.GetCorner(i));
                    }
                }

                // The old solver is disposed before the field is overwritten, because nothing else
                // keeps a reference to it.
                axis_solver?.Dispose();

                axis_solver = new JawAxisSolver(300, movements, selectedPointsList);
                // Gives the solver the same box that supplied the corner points, whichever point
                // source was chosen.
                axis_solver.setBboxMarkers(box);
                if (addSecondAxis.IsChecked == true) {
                    axis_solver.addSecondAxisSolver();
                }
                // Everything in this block is debug output. It only places black markers at the
                // solver's input points for every step.
                if (DentalData.Config.ApplicationSettings.JawMovementVisualizeEstimatedRotationAxisDebugVisualization) {
                    HashSet<string> markersSeenInConstantMode = new HashSet<string>();
                    HashSet<(int itemNo, int stepNo)> markersSeenInCanvasMode = new HashSet<(int itemNo, int stepNo)>();
                    int renderMode = GetRenderMode();
                    // Mode 0 keeps one scene sphere per marker in solverMarkers, keyed by string.
                    // Mode 1 draws balls into a single shared canvas and tracks them by (item,
                    // step) tags. GetRenderMode caches its answer, so the mode cannot change
                    // between this check and the loop below.
                    if (renderMode == 0) {
                        if (solverMarkers == null) {
                            solverMarkers = new Dictionary<string, ViewerObject>();
                        }
                    } else if (renderMode == 1) {
                        if (solverMarkerTags == null) {
                            solverMarkerTags = new HashSet<(int itemNo, int stepNo)>();
                        }
                        if (solverMarkersCanvas == null) {
                            solverMarkersCanvas = new CanvasObject(Scene) {
                                Lighting = false
                            };
                            Scene.AddObject(solverMarkersCanvas);
                        }
                    }

                    for (int i = 0; i < movements.Count; i++) {
                        IEnumerable<Vec3> points = axis_solver.getInputPoints(i);
                        int j = 0;
                        foreach (Vec3 point in points) {

                            if (GetRenderMode() == 0) {
                                // The key combines item j and frame i without a separator before
                                // "frame". For example, item 2 of step 5 gives "const: marker:
                                // 2frame: 5".
                                string key = "const: marker: " + j.ToString() + "frame: " + i.ToString();
                                ViewerObject marker;
                                // Spheres from an earlier run are moved and shown again instead of
                                // being recreated. A new one is made only when the key is unknown
                                // or its object was disposed.
                                if (!solverMarkers.TryGetValue(key, out marker) || marker.IsDisposedViewerObject) {
                                    marker = Scene.AddSphereMarker(point, DentalData.Config.ApplicationSettings.JawMovementVisualizeEstimatedRotationAxisDebugVisualizationRadius, System.Drawing.Color.Black);
                                    solverMarkers[key] = marker;
                                } else {
                                    marker.Location = point;
                                    if (!marker.Visible || !marker.IsAddedToViewer) {
                                        marker.Visible = true;
                                        marker.IsAddedToViewer = true;
                                    }
                                }
                                markersSeenInConstantMode.Add(key);
                            } else if (GetRenderMode() == 1) {
                                var markerTag = (itemNo: j, stepNo: i);
                                // HashSet.Add returns false for a tag it already holds. In that
                                // case the canvas balls of that tag are removed first, so a
                                // rebuild does not draw a second ball over the first.
                                if (!solverMarkerTags.Add(markerTag)) { //already exists so clear and re-add
                                    solverMarkersCanvas.ClearAllWithTag(markerTag.itemNo, markerTag.stepNo);
                                }
                                solverMarkersCanvas.SetTag(markerTag.itemNo, markerTag.stepNo);
                                solverMarkersCanvas.AddBallWithRelativeRadius(point, System.Drawing.Color.Black, (float)DentalData.Config.ApplicationSettings.JawMovementVisualizeEstimatedRotationAxisDebugVisualizationRadius);
                                markersSeenInCanvasMode.Add(markerTag);
                            }
                            j++;
                        }
                    }
                    // Markers left over from a run with more points or steps are hidden and
                    // detached, not disposed, so a later run with more items can reuse them by
                    // key.
                    if (renderMode == 0) {
                        foreach (string key in solverMarkers.Keys.ToList()) {
                            if (!markersSeenInConstantMode.Contains(key)) {
                                solverMarkers[key].IsAddedToViewer = false;
                                solverMarkers[key].Visible = false;                                
                            }
                        }
                    } else if (renderMode == 1) {
                        foreach (var markerTag in solverMarkerTags) {
                            if (!markersSeenInCanvasMode.Contains(markerTag)) {
                                solverMarkersCanvas.ClearAllWithTag(markerTag.itemNo + markerTag.stepNo);
                            }
                        }
                    }

                }
                // The order is RMS error, minimum angle, maximum angle. RotationAxisInformation
                // formats them in that order, and any non-empty array makes
                // IsShowRotationAxisPossible true.
                double[] args = new double[3];
                args[0] = axis_solver.getRmsError();
                args[1] = axis_solver.getMinAngle();
                args[2] = axis_solver.getMaxAngle();
                axisSolverInfoArgs = args;
                
            }
            RaisePropertyChangedForRotationAxisInformation();
        }

    
        /// <summary>
        /// Creates the translucent green ghost of the lower-jaw scan once, hidden and detached from
        /// the viewer, and resets its pose on every call. It takes the mesh from the first
        /// scan-data part of the first lower tooth.
        /// </summary>
        private void initializeJawGhost() {
            if (!IsShowRotationAxisAllowed) return;
            if (jawGhost == null || jawGhost.IsDisposedViewerObject) {
                jawGhost = new ViewerObject(Scene);
                ToothPart part = Jaw.LowerTeeth[0].GetAllPartsByType(ToothPartTypeCollection.ScanDataOfJaw)[0];
                jawGhost.SetMeshFrom(part, true, false);
                jawGhost.IsAddedToViewer = false;
                jawGhost.Visible = false;
                jawGhost.Opacity = 0.3;
                jawGhost.ColorDiffuse = System.Drawing.Color.LawnGreen;
            }
            // The ghost's matrix and currentJawGhostTransformation are reset together. This keeps
            // the inverse taken in initializeAxisSolver consistent with the mesh.
            jawGhost.MatrixToWorld = Matrix4.Identity;
            // The ghost's visibility follows the show-ghost checkbox; an indeterminate box counts
            // as hidden.
            jawGhost.Visible = showGhostCheckBox.IsChecked ?? false;
            currentJawGhostTransformation = Matrix4.Identity;
        }

        /// <summary>
        /// Redraws the fitted axis as a green cylinder, and the second axis as a red one when it
        /// was added. If drawing is not allowed or no solver result exists, any old axis markers
        /// are only removed.
        /// </summary>
        private void drawSolverAxis() {
            if (axis_solver != null && IsShowRotationAxisAllowed && IsShowRotationAxisPossible) {
                ClearSolverAxisMarker();
                if (this.solverMarkersForAxisVisualization == null) {
                    this.solverMarkersForAxisVisualization = new Dictionary<string, ViewerObject>();
                }
                double lowestBound0 = 0; double highestBound0 = 0;
                axis_solver.getLengthFactors(ref lowestBound0, ref highestBound0, false);
                // The cylinder is centred halfway along the span that getLengthFactors returns
                // along the axis direction. For example, bounds -20 and 30 give a height of 50 and
                // a centre 5 units along the direction from the axis position.
                double axisHeight0 = highestBound0 - lowestBound0;
                CylinderObject axis = Scene.AddCylinderMarker(axis_solver.getAxisPosition() + axis_solver.getAxisDirection() * (lowestBound0 + axisHeight0 * 0.5), 1, axis_solver.getAxisDirection(), axisHeight0, System.Drawing.Color.LawnGreen);
                solverMarkersForAxisVisualization["constant: axis"] = axis;
                if (axis_solver.isSecondAxisSolverAdded()) {
                    // The same two bound variables are reused. The call with true overwrites them
                    // with the second axis's bounds before its height is computed.
                    axis_solver.getLengthFactors(ref lowestBound0, ref highestBound0, true);
                    double axisHeight1 = highestBound0 - lowestBound0;
                    axis = Scene.AddCylinderMarker(axis_solver.getAxisPosition2() + axis_solver.getAxisDirection2() * (lowestBound0 + axisHeight1 * 0.5), 1, axis_solver.getAxisDirection2(), axisHeight1, System.Drawing.Color.IndianRed);
                    solverMarkersForAxisVisualization["constant: axis2"] = axis;
                }

            } else {
                ClearSolverAxisMarker();
            }
        }

        /// <summary>
        /// Moves the ghost to the solver's modeled pose for a step. Positions below zero, at or
        /// past the step count, or without a solver or ghost are ignored.
        /// </summary>
        private void ApplyJawGhostMovementStep(int targetPosition) {
            if (!IsShowRotationAxisAllowed) return;
            if (targetPosition > -1 && axis_solver != null && targetPosition < _CurrentPath.Steps.Count && CurrentJawMovementStep < _CurrentPath.Steps.Count && jawGhost != null) {
                var mat = axis_solver.getModeledTransformation(targetPosition);
                jawGhost.MatrixToWorld = mat;
                // Storing the pose lets initializeAxisSolver undo exactly this transformation
                // before it reads the ghost's bounding box.
                currentJawGhostTransformation = mat; 
            }
        }
    }
}
