using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls
{
    public partial class ArticulatorProcessorControl
    {
        /// <summary>
        /// The visibility group the shown virtual imprints are listed under in the group selector.
        /// </summary>
        public const string VirtualImprintVisibilityGroupName = "VirtualJawImprints";

        /// <summary>
        /// Shows the virtual imprints (the dynamic imprint range images of the jaw's articulator results) of the given
        /// movement types, or hides every imprint of the jaw. Only imprints with a mesh are shown. Returns the imprints
        /// shown, by movement type; a cancel through the watch dog ends the showing with a UserBreakException.
        /// </summary>
        public static Dictionary<ArticulatorMovementType, ViewerObject> ShowHideArticulatorVirtualImprint(Scene scene, Jaw jaw, bool show, List<ArticulatorMovementType> types, AsyncOperationWatchDog watchDog)
        {
            var shown = new Dictionary<ArticulatorMovementType, ViewerObject>();
            if (jaw == null || jaw.ArticulatorResults == null)
            {
                return shown;
            }
            foreach (var pair in jaw.ArticulatorResults.ToList())
            {
                ViewerObject imprint = pair.Value?.DynamicImprintRangeImage;
                if (imprint == null || imprint.IsDisposedViewerObject)
                {
                    continue;
                }
                if (show && types != null && types.Contains(pair.Key) && imprint.TriangleCount > 0)
                {
                    if (watchDog != null && (watchDog.IsCancellationRequested || watchDog.CancellationPending))
                    {
                        throw new UserBreakException();
                    }
                    imprint.VisibilityGroupName = VirtualImprintVisibilityGroupName;
                    if (!imprint.IsAddedToViewer && scene != null)
                    {
                        scene.AddObject(imprint);
                        imprint.IsAddedToViewer = true;
                    }
                    imprint.Visible = true;
                    shown[pair.Key] = imprint;
                }
                else if (!show)
                {
                    imprint.Visible = false;
                }
            }
            scene?.EnforceDrawNow();
            return shown;
        }
    }
}
