/*
 * Runs an XML-defined sequence of steps that guide the user through placing smile design helpers
 * in a 3D scene. Load deserializes the step list and binds it to a view and scene. Start hides the
 * regular helper panels and resets state, then calls Next, which skips steps whose condition is
 * unmet, shows the step's hint and calls its Perform. A step ends by calling StepDone, either at
 * once, after a mouse click, or through TryNext from the Next button; StepDone advances the index
 * and re-enters Next. Steps share the scheme's reference point markers and its set of fulfilled
 * conditions. Finish or Dispose cancels the pending step, restores the panels and disposes the
 * markers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalData.SmileDesign;
using DentalData.SmileDesign.Helpers;
using DentalData.SmileDesign.FeatureDetection;
using DentalData.SmileDesign.ProportionGuideLibrary;
using DentalProcessorControls.SmileDesign.Utils;

namespace DentalProcessorControls.SmileDesign
{
    [XmlRoot("HelperPlacementScheme")]
    public class HelperPlacementScheme : IDisposable
    {
        [Serializable]
        public class PlacementSchemeButton
        {
            public string Name;
            public string ToolTip;
            public string Icon;
            public int Width;
            public int Height;
        }

        /// <summary>
        /// Base for one step of the scheme; a step must eventually call scheme.StepDone, or the run
        /// stays on it until Finish, Cancel or an accepted Next button.
        /// </summary>
        [Serializable]
        public abstract class PlacementElement
        {
            public string Name;
            public string Hint;
            public int HintImageWidth;
            public int HintImageHeight;
            /// <summary>
            /// Name of a flag that must have been set through FulfillCondition before this step
            /// runs; Next skips the step otherwise.
            /// </summary>
            public string Condition;
            /// <summary>
            /// Label for the step's Next/Skip button; Next falls back to "Skip" when this is empty.
            /// </summary>
            public string NextButtonText;

            public abstract void Perform(HelperPlacementScheme scheme);
            public virtual void Cancel()
            {
            }

            /// <summary>
            /// Only EyeDetection returns true here, so TryNext can advance only past that kind of
            /// step.
            /// </summary>
            public virtual bool AcceptNextButton()
            {
                return false;
            }
        }

        [Serializable]
        public class OrientationLock : PlacementElement
        {
            public bool Active;

            /// <summary>
            /// Completes synchronously: it sets the view's orientation checkbox, then immediately
            /// moves on to the following step.
            /// </summary>
            public override void Perform(HelperPlacementScheme scheme)
            {
                scheme.OrientationLocked = Active;
                scheme.StepDone();
            }
        }

        [Serializable]
        public class ReferencePointInput : PlacementElement
        {
            public string Color;

            [NonSerialized]
            private HelperPlacementScheme _scheme;

            /// <summary>
            /// Does not call StepDone; the step stays current until OnMouseDownObject receives a
            /// qualifying click.
            /// </summary>
            public override void Perform(HelperPlacementScheme scheme)
            {
                _scheme = scheme;
                _scheme.GetScene().OnMouseDownObject += OnMouseDownObject;
            }

            /// <summary>
            /// Returns early when Perform never ran or the scene is gone, so Finish can cancel a
            /// step that was never started.
            /// </summary>
            public override void Cancel()
            {
                if (_scheme == null)
                    return;
                Scene scene = _scheme.GetScene();
                if (scene == null)
                    return;
                _scheme.GetScene().OnMouseDownObject -= OnMouseDownObject;
            }

            private void OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
            {
                if (argsMayBeNull == null) return;
                // Accepts only a plain left click; the click is ignored if any other mouse button
                // is held at the same time.
                if (argsMayBeNull.Button != MouseButtons.Left ||
                    (System.Windows.Forms.Control.MouseButtons & ~MouseButtons.Left) != 0)
                    return;
                ViewerObject argsViewerObject = argsMayBeNull.ViewerObject;
                if (_scheme.GetScene() == null) return;
                Vec3 point = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                // Color holds a color definition name from the XML, resolved to a drawing color
                // here.
                System.Drawing.Color color = ColorParams.GetColorDefinition(Color).TypeColor;

                Marker refPoint = new SphereMarker(_scheme.GetScene(), point, color,
                    null,
                    null, null, null);
                // The step's Name becomes the reference point's name, so GetReferencePoint can
                // look it up later.
                _scheme.AddReferencePoint(Name, refPoint);
                // The handler must detach itself before StepDone, because StepDone advances the
                // index and a later Finish would cancel another step, not this one.
                _scheme.GetScene().OnMouseDownObject -= OnMouseDownObject;
                _scheme.StepDone();
                argsMayBeNull.IgnoreFurtherEvents = true;
            }
        }

        /// <summary>
        /// Places eye markers from feature detection when it is enabled and succeeds; otherwise it
        /// sets the "ManualEyeInput" condition and skips ahead, so steps gated on that condition
        /// run instead.
        /// </summary>
        [Serializable]
        public class EyeDetection : PlacementElement
        {
            public string LeftEyeColor;
            public string RightEyeColor;

            public override void Perform(HelperPlacementScheme scheme)
            {
                if (ApplicationSettings.SmileDesignUseFeatureDetector)
                {
                    try
                    {
                        // If either eye getter throws ImageFeatureException, the fallback below
                        // runs; a left-eye marker already added stays in ReferencePoints.
                        Marker marker = new SphereMarker(scheme.GetScene(), scheme._detectionContext.GetLeftEye(),
                            ColorParams.GetColorDefinition(LeftEyeColor).TypeColor,
                            null,
                            null, null, null);
                        marker.SetMarkerHover(MarkerHovered);
                        marker.SetMarkerMoved(MarkerMoved);
                        scheme.AddReferencePoint("Left Eye", marker);
                        marker = new SphereMarker(scheme.GetScene(), scheme._detectionContext.GetRightEye(),
                            ColorParams.GetColorDefinition(RightEyeColor).TypeColor,
                            null,
                            null, null, null);
                        marker.SetMarkerHover(MarkerHovered);
                        marker.SetMarkerMoved(MarkerMoved);
                        scheme.AddReferencePoint("Right Eye", marker);
                        // Returns without StepDone so the user can review the detected eyes; the
                        // Next button then advances through AcceptNextButton and TryNext.
                        return;
                    }
                    catch (ImageFeatureException)
                    {
                    }
                }

                scheme.FulfillCondition("ManualEyeInput");
                scheme.StepDone();
            }

            public override bool AcceptNextButton()
            {
                return true;
            }

            private static void MarkerHovered(Marker marker, bool onOff)
            {
                marker.Highlight = onOff;
            }

            private static void MarkerMoved(Marker marker, Matrix4 movement)
            {
            }
        }

        /// <summary>
        /// Returns null if the file is missing or does not deserialize to a scheme; otherwise the
        /// scheme comes back bound to the view and scene and ready for Start.
        /// </summary>
        public static HelperPlacementScheme Load(SmileDesignView view, Scene scene)
        {
            string path = Path.Combine(ApplicationSettings.LibDir, "smiledesign", "HelperPlacementScheme.xml");
            if (!File.Exists(path))
            {
                return null;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(HelperPlacementScheme));

            using (XmlTextReader reader = new XmlTextReader(path))
            {
                // With no resolver, external entities and DTD references named in the file are not
                // fetched.
                reader.XmlResolver = null;
                HelperPlacementScheme scheme = serializer.Deserialize(reader) as HelperPlacementScheme;
                if (scheme == null)
                    return null;
                scheme.SetUI(view, scene);
                return scheme;
            }
        }


        /// <summary>
        /// Each step's XML element name selects its concrete step class.
        /// </summary>
        [XmlArray("Steps")]
        [XmlArrayItem("OrientationLock", typeof(OrientationLock))]
        [XmlArrayItem("ReferencePointInput", typeof(ReferencePointInput))]
        [XmlArrayItem("EyeDetection", typeof(EyeDetection))]
        [XmlArrayItem("HelperPlacement", typeof(HelperPlacement))]
        public List<PlacementElement> Steps;

        public PlacementSchemeButton Button;


        [NonSerialized]
        private SmileDesignView _ui;
        [NonSerialized]
        private readonly HashSet<string> conditions = new HashSet<string>();
        [NonSerialized]
        private Scene _scene;

        [NonSerialized]
        private bool _active;
        [NonSerialized]
        private int _stepIndex;

        /// <summary>
        /// Parallel to ReferencePointNames: index i of both lists describes one point. Start
        /// creates both lists and Finish clears them and sets them to null, so they exist only
        /// during a run.
        /// </summary>
        [NonSerialized]
        public List<Marker> ReferencePoints;
        [NonSerialized]
        public List<string> ReferencePointNames;

        [NonSerialized]
        private DetectionContext _detectionContext;

        /// <summary>
        /// Requires an active run, because the lists are null before Start and after Finish.
        /// </summary>
        public void AddReferencePoint(string name, Marker marker)
        {
            ReferencePointNames.Add(name);
            ReferencePoints.Add(marker);
        }

        /// <summary>
        /// Returns Vec3.NaN for an unknown name; if a name was added twice, IndexOf picks the first
        /// marker.
        /// </summary>
        public Vec3 GetReferencePoint(string name)
        {
            if (!ReferencePointNames.Contains(name))
                return Vec3.NaN;
            return ReferencePoints[ReferencePointNames.IndexOf(name)].Location;
        }

        /// <summary>
        /// Sums every marker location and divides by the count; for example, markers at (0,0,0) and
        /// (2,4,0) give (1,2,0).
        /// </summary>
        public Vec3 GetReferencePointsAvg()
        {
            var sum = Vec3.Zero;
            foreach (Marker m in ReferencePoints)
            {
                sum += m.Location;
            }

            return sum / ReferencePoints.Count;
        }

        public bool IsMouthPresent()
        {
            return _ui.IsMouthPresent();
        }

        public Vec3 GetMouthCenter()
        {
            return _ui.GetMouthPosition();
        }

        public ProportionGuide GetProportionGuide()
        {
            return _ui.GetProportionGuide();
        }

        /// <summary>
        /// Must be called before Start or any accessor that reads the view, because those methods
        /// use _ui and _scene directly; Load does this.
        /// </summary>
        public void SetUI(SmileDesignView view, Scene scene)
        {
            _ui = view;
            _scene = scene;
        }

        public Scene GetScene()
        {
            return _scene;
        }

        public Matrix4 GetOrientation()
        {
            return _ui.GetHelperOrientation();
        }

        public Helper.HelperDeleted GetHelperDeleted()
        {
            return _ui.DeleteHelper;
        }

        public Vec3 GetSmileDimensions(bool upper = false)
        {
            return _ui.GetSmileDimensions(upper);
        }

        public Helper.SyncOrientationMethod GetSyncOrientation()
        {
            return _ui.SyncHelpers;
        }

        public void AddHelper(Helper helper)
        {
            _ui.AddHelper(helper);
        }

        public Vec3 ProjectToHelperDepth(Vec3 v)
        {
            return _ui.ProjectToViewDepth(v, _ui.HelperDepth, false);
        }

        /// <summary>
        /// Reads and writes the view's orientation checkbox; an indeterminate (null) state reads as
        /// false.
        /// </summary>
        public bool OrientationLocked
        {
            get { return _ui.orientationLocked.IsChecked ?? false; }
            set { _ui.orientationLocked.IsChecked = value; }
        }

        /// <summary>
        /// Does nothing if a run is already active. Each run starts from step 0 with fresh
        /// reference point lists and no fulfilled conditions.
        /// </summary>
        public void Start(DetectionContext detectionContext)
        {
            if (_active)
                return;
            _detectionContext = detectionContext;
            ReferencePoints = new List<Marker>();
            ReferencePointNames = new List<string>();
            _active = true;
            _stepIndex = 0;
            conditions.Clear();
            _ui.HelperButtonsPanel.Visibility = Visibility.Hidden;
            _ui.BackNextHelper.Visibility = Visibility.Hidden;
            _ui.HelperPlacementSchemeStepPanel.Visibility = Visibility.Visible;
            _ui.HelperTabExpander.Visibility = Visibility.Hidden;

            Next();
        }

        public void Cancel()
        {
            if (!_active)
                return;
            Finish();
        }

        public void Next()
        {
            // Skips every step whose Condition has not been fulfilled; a step with an empty
            // Condition always runs. Start clears the conditions, so each run begins with none
            // fulfilled.
            while (_stepIndex < Steps.Count &&
                   !string.IsNullOrEmpty(Steps[_stepIndex].Condition) &&
                   !IsConditionFulfilled(Steps[_stepIndex].Condition))
            {
                _stepIndex++;
            }

            // Running past the last step ends the run, which restores the regular helper panels.
            if (_stepIndex >= Steps.Count)
            {
                Finish();
                return;
            }

            // The hint string is a translation key, and the same key selects the hint image
            // further down.
            if (Steps[_stepIndex].Hint != null)
                _ui.HelperPlacementSchemeStepHint.Text = ConfigBase.Translation[Steps[_stepIndex].Hint];

            if (!string.IsNullOrEmpty(Steps[_stepIndex].NextButtonText))
            {
                _ui.HelperPlacementSchemeStepSkip.Text = Steps[_stepIndex].NextButtonText;
            }
            else
            {
                _ui.HelperPlacementSchemeStepSkip.Text = "Skip";
            }

            ImageSource imgSrc = ConfigBase.Icon[Steps[_stepIndex].Hint];
            if (imgSrc != null)
            {
                _ui.HelperStepHintImage.Source = imgSrc;
                _ui.HelperStepHintImage.Width = Steps[_stepIndex].HintImageWidth;
                _ui.HelperStepHintImage.Height = Steps[_stepIndex].HintImageHeight;
            }
            else
            {
                // With no image registered for the hint key, a generic 25 by 25 hint icon is shown
                // instead of the step's own size.
                _ui.HelperStepHintImage.Source = ConfigBase.Icon["HintIcon"];
                _ui.HelperStepHintImage.Width = 25;
                _ui.HelperStepHintImage.Height = 25;
            }

            // Perform may call StepDone right away, which recurses back into Next, so a chain of
            // instant steps runs within this single call.
            Steps[_stepIndex].Perform(this);
        }

        private bool IsConditionFulfilled(String condition)
        {
            return conditions.Contains(condition);
        }

        public void StepDone()
        {
            _stepIndex++;
            Next();
        }

        /// <summary>
        /// Cancels only the step at the current index, which detaches its mouse handler if it is
        /// still waiting. It also disposes every reference point marker, so positions must be read
        /// before the run ends.
        /// </summary>
        public void Finish()
        {
            if (!_active)
                return;
            if (Steps != null && _stepIndex < Steps.Count)
                Steps[_stepIndex].Cancel();
            _ui.HelperPlacementSchemeStepPanel.Visibility = Visibility.Hidden;
            _ui.HelperButtonsPanel.Visibility = Visibility.Visible;
            _ui.BackNextHelper.Visibility = Visibility.Visible;
            _ui.HelperTabExpander.Visibility = Visibility.Visible;
            if (ReferencePoints != null)
            {
                foreach (Marker refpoint in ReferencePoints)
                {
                    refpoint.Dispose();
                }

                ReferencePoints.Clear();
                ReferencePointNames.Clear();
                ReferencePoints = null;
                ReferencePointNames = null;
            }

            _active = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [NonSerialized] private bool _disposed = false;

        /// <summary>
        /// Finish runs at most once through Dispose; later calls only set the flag again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !this._disposed)
            {
                Finish();
            }

            _disposed = true;
        }

        /// <summary>
        /// Called from the Next button. It advances only when the current step accepts the button
        /// and returns false otherwise, so the caller can tell whether anything changed.
        /// </summary>
        public bool TryNext()
        {
            if (Steps[_stepIndex].AcceptNextButton())
            {
                StepDone();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Conditions live in a set, so fulfilling the same name twice has no extra effect; Start
        /// clears them for each run.
        /// </summary>
        public void FulfillCondition(string condition)
        {
            conditions.Add(condition);
        }
    }
}
