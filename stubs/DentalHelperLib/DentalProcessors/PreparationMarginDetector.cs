// Stand-in for the CAD host's DentalProcessors.PreparationMarginDetector: finds the preparation margin on a scan from the points the user clicks; the search is the host's geometry kernel.
using System.ComponentModel;
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public delegate void OnProgressChangedEvent(object sender, ProgressChangedEventArgs e);

    public class PreparationMarginDetector : IDisposable
    {
        public PreparationMarginDetector(ToothPart part, Vec3 axis)
        {
            Part = part;
            Axis = axis;
        }

        public ToothPart Part { get; }
        public Vec3 Axis { get; }

        public event RunWorkerCompletedEventHandler OnSearchCompleted;
        public event OnProgressChangedEvent OnProgressChanged;

        public bool VisualizeFeatureLineDetection { get; set; }
        public PreparationMarginType PreparationMarginType { get; set; } = PreparationMarginType.BevelOne;

        // No search runs here, so the detector is never busy.
        public bool IsBusy => false;

        // The points the user clicked and the scan vertices they were snapped to.
        public List<Vec3> AddedPointsByUser { get; } = new();
        public List<Vertex> AddedVertices { get; } = new();

        /// <summary>
        /// Adds the clicked point (snapped to the scan vertex nearest to it); with previewOnly only the vertex it would
        /// snap to is given back. The stand-in has no mesh to snap to, so no point is added.
        /// </summary>
        public RetVal AddPointByUser(Vec3 position, double maxError, double referenceAngleDeg, bool snap, ref Vertex vertex, bool previewOnly)
        {
            return RetVal.ERR_PARAMETER;
        }

        /// <summary>Removes the added point nearest to position within range (with previewOnly it stays); the null vertex when none is near.</summary>
        public Vertex RemovePointByUser(Vec3 position, double range, bool previewOnly)
        {
            int best = -1;
            double bestDistance = range;
            for (int i = 0; i < AddedVertices.Count; i++)
            {
                double d = (AddedVertices[i].Position - position).Length;
                if (d <= bestDistance)
                {
                    bestDistance = d;
                    best = i;
                }
            }
            if (best < 0)
                return new Vertex();
            Vertex found = AddedVertices[best];
            if (!previewOnly)
            {
                AddedVertices.RemoveAt(best);
                if (best < AddedPointsByUser.Count)
                    AddedPointsByUser.RemoveAt(best);
            }
            return found;
        }

        // Starts the search from the added points; the search is the host's, so it completes at once without a margin.
        public void StartOrContinueDetection()
        {
            OnSearchCompleted?.Invoke(this, new RunWorkerCompletedEventArgs(null, null, false));
        }

        public RetVal CancelDetection() => RetVal.NoError;

        // The part of the scan inside the found margin, shown while neighbours are hidden; none without the host's kernel.
        public ViewerObject ExtractCurrentTemporaryDetectionMesh(Vec3 axis) => null;

        public static ViewerObject ExtractCurrentTemporaryDetectionMesh(ToothPart part, List<Vec3> margin, Vec3 axis) => null;

        public void Dispose()
        {
        }
    }
}
