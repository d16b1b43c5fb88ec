using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls
{
    /// <summary>
    /// Viewer for the cut views. Will use <see cref="ToothCutView"/> as the view. 
    /// </summary>
    public class CutViewControl : MeasurableSecondarySceneViewControl
    {
        /// <summary>
        /// the view
        /// </summary>
        public ToothCutView toothCutView;

        /// <summary>
        /// Gets <see cref="ToothCutView"/>
        /// </summary>
        public override System.Windows.FrameworkElement WpfControl => toothCutView;

        /// <summary>
        /// we need to save the cutting rectangle as most objects to not volve with the camera
        /// </summary>
        public CutViewRectangleObject rect;

        /// <summary>
        /// markers for this view
        /// </summary>
        public HashSet<ViewerObject> secondaryMarkers = new HashSet<ViewerObject>();

        /// <summary>
        /// Create a new empty - do not use
        /// </summary>
        public CutViewControl()
        {

        }

        /// <summary>
        /// Create a new control.
        /// </summary>
        /// <param name="primaryScene">the main scene</param>
        /// <param name="jawIfExists">the filtered jaw (if any)</param>
        /// <param name="ShareRenderContextWithMainScene">can the shared context be used?</param>
        /// <param name="cutView">the cut view (not null). this *cannot* be null. We need it</param>
        public CutViewControl(DentalData.Scene primaryScene, DentalData.Jaw jawIfExists, bool ShareRenderContextWithMainScene, ToothCutView cutView) : base(primaryScene, jawIfExists, ShareRenderContextWithMainScene)
        {
            toothCutView = cutView;
        }

        /// <summary>
        /// Returns the plane used to cut objects
        /// </summary>
        public CPlane CutPlane
        {
            get
            {
                if (rect == null)
                {
                    // Without a cutting rectangle a default plane is returned rather than null.
                    return new CPlane();
                }
                return rect.GetPlane();
            }
        }

        /// <summary>
        /// update the markers (the markers from the main-window were created anew)
        /// And since the markers exists again we need to update the cut-markers
        /// Here the cut-markers (the clone of the main-markers) are used to show the markers relevant to the cut-view. 
        /// The filtering by cutting-plane distance or cutting-face selection is done here. 
        /// </summary>
        /// <param name="markers">the main-markers</param>
        public override void PostMarkerUpdate(List<ViewerObject> markers)
        {
            // The set is cleared before the null check, so a null list leaves no secondary
            // markers.
            secondaryMarkers.Clear();
            if (markers == null)
            {
                return;
            }

            // Every incoming marker is kept in the set; filtering acts only on the visibility of
            // the clones.
            secondaryMarkers.UnionWith(markers);
            CPlane cPlane = CutPlane;//avoid frequent re-evaluation
            // now remove all markers that are not in the cut-range
            bool didRemove = false; //a marker was removed
            List<ViewerObject> textMarkers = new List<ViewerObject>();
            foreach (var item in markers)
            {
                bool remove = false;
                if (item is ArrowObject)
                {
                    ArrowObject a = item as ArrowObject;
                    // An arrow stays only if both ends lie within 0.1 of the plane on either side;
                    // with end distances 0.05 and -0.12 the larger absolute value is 0.12, so the
                    // arrow's clone is hidden.
                    if (Math.Max(Math.Abs(CutPlane.GetDistance(a.Start)), Math.Abs(CutPlane.GetDistance(a.End))) > 0.1)
                    {
                        remove = true;
                    }
                }
                else if (item is TextObject)
                {
                    textMarkers.Add(item);
                    // Text markers skip the plane test here, because their visibility depends on
                    // the outcome of the whole loop.
                    continue;//skip, we need refresh for those
                }
                else
                if (item.IsDisposedViewerObject || !item.Visible)
                {
                    // Disposed or invisible non-arrow markers are neither tested nor hidden and do
                    // not set didRemove.
                    continue;
                }
                else
                if (!item.BoundingBoxO.Intersect(cPlane))
                {
                    // Other markers are hidden when their bounding box does not cross the cut
                    // plane at all.
                    remove = true;
                }
                if (remove)
                {
                    didRemove = true;
                    //we know that no work has been done during refresh (on an MViewerObject). Since the reference has been kept we can just setVisible = false (unless its an arrow-object)
                    ViewerObject t = GetSecondary(item);
                    // didRemove is already set even when no clone is found, so the text clones are
                    // still hidden.
                    if (t != null)
                    {
                        t.Visible = false;
                    }
                    continue;
                }
            }
            foreach (var textMarker in textMarkers)
            {
                var t = GetSecondary(textMarker);
                if (t != null)
                {
                    // Text clones are shown only when this pass hid no other marker; one hidden
                    // arrow or shape hides every text clone.
                    t.Visible = !didRemove;//unless we remove a marker we must show clone.
                }
                
            }
        }


        /// <summary>
        /// make a screenshot of <see cref="MeasurableSecondarySceneViewControl.SceneSecondary"/> and will use the translated cut-view title as the caption.
        /// </summary>
        /// <param name="settings">the settings as screenshot label settings. like "user comment". 
        /// If <see cref="ScreenshotsSettings.Top"/>, <see cref="ScreenshotsSettings.BottomLeft"/>,<see cref="ScreenshotsSettings.TopLeft"/> and <see cref="ScreenshotsSettings.BottomRight"/> are empty, a default text will be created
        /// </param>
        public override void MakeScreenshot(ScreenshotsSettings settings = null)
        {
            ScreenshotItemInformation info = SceneSecondary.GenerateScreenshotPersistent(Jaw, settings, true);
            // The caption is replaced only for a valid screenshot; an invalid result is left
            // untouched.
            if (info.IsValid)//we need to update the caption. We cannot proceed with the base-implementation since the caption-text is based upon the left tooth!
            {
                info.UserDefinedCommentForCaption = ConfigBase.Translation["DentalProcessorControls.ToothCutView.Title"];
            }
        }
    }
}
