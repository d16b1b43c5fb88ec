// Stand-in for the CAD host's DentalProcessors.VirtualWaxUpBottomProcessor: its undercut visualisation of a bridge bottom
// (computed by the host's kernel; registered per part here).
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class VirtualWaxUpBottomProcessor : IProcessor
    {
        public static Dictionary<ToothPart, ViewerObject> UndercutVisualizers { get; } = new();

        public static ViewerObject GetUndercutVisualizer(ToothPart bridgeBottom) => UndercutVisualizers.GetValueOrDefault(bridgeBottom);

        // Whether partial framework files are imported even where the automatic import is off (held; null: the processor's default).
        public bool? PartialFrameworkImportAutomaticallyForce { get; set; }
    }
}
