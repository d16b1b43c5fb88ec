// Stand-in for the CAD host's DentalProcessors.TransferSurfaceGeometryProcessor: marks faces of a source scan and fills the target scan with them; the mesh work is the host's geometry kernel, so here only the marking state is kept.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using Color = System.Drawing.Color;

namespace DentalProcessors
{
    public class TransferSurfaceGeometryProcessor : IProcessor
    {
        public ToothPart SourceJawScan { get; set; }

        public ToothPart TargetJawScan { get; set; }

        public Color[] TextureColors { get; private set; }

        public bool AnyMarked { get; private set; }

        public void PrepareAction()
        {
        }

        public void FinalizeAction()
        {
        }

        public void UndoAction(ToothPart scan)
        {
            AnyMarked = false;
        }

        // -1: no texture, as there is no source scan to paint on.
        public int SwitchToTexture(Color[] colors)
        {
            TextureColors = colors;
            return SourceJawScan == null ? -1 : 0;
        }

        public void DisableTexture()
        {
            TextureColors = null;
        }

        public void MarkAll() => AnyMarked = true;

        public void MarkNone() => AnyMarked = false;

        public void ShowSuggestion(float suggestDist, bool includeRegionsWithoutHoles, bool includeBoundaryRegions)
        {
        }

        public RetVal FillHolesWithMarkedRegions(CancellationTokenSource watchDog, bool fromDifferentMesh)
        {
            if (watchDog != null && watchDog.IsCancellationRequested)
                return RetVal.OperationCancelled;
            return AnyMarked ? RetVal.OK : RetVal.InvalidInputData;
        }
    }
}
