// Stand-in for the CAD host's DentalProcessors.BarProcessor: designs a bar on the applicable implants; the bar geometry is
// the host's kernel. It holds the bar edit interfaces, the current one, the insertion axis and the plane definition.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class BarProcessor : IProcessor
    {
        public List<BarEditInterface> BarEditInterfaces { get; set; } = new();
        public BarEditInterface BarEditInterfaceCurrentOrNull { get; set; }
        public BarEditInterface BarEditInterfaceCurrentOrFirst => BarEditInterfaceCurrentOrNull ?? BarEditInterfaces.FirstOrDefault();
        public List<BarEditInterface> BarEditInterfaceCurrentOrAll
            => BarEditInterfaceCurrentOrNull != null ? new List<BarEditInterface> { BarEditInterfaceCurrentOrNull } : BarEditInterfaces;

        public Vec3 AxisInsertion { get; set; } = Vec3.NaN;
        public BarLibrary barLibrary { get; set; } = new();
        public DefinePlaneInSpaceInformation m_DefinePlaneInSpaceInformationOcclusal;
        public UndoRedoControlInformation m_UndoRedoControlInformation;

        // The pillar of a tooth is its taper part.
        public ToothPart GetPillarPart(Tooth tooth) => tooth[ToothPartType.Taper];

        public bool AllowRemovePartFromToothBackup(ToothPart part) => true;
    }
}
