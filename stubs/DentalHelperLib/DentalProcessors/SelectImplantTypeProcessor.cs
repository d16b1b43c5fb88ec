// Stand-in for the CAD host's DentalProcessors.SelectImplantTypeProcessor: sets the implant type of the current tooth (pontic choices are the host's part handling).
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class SelectImplantTypeProcessor : IProcessor
    {
        private ImplantType _backup;

        public static Dictionary<ReconstructionType, ReconstructionType> ReconstructionTypePairsRemoveImplant { get; } = new Dictionary<ReconstructionType, ReconstructionType>();

        public ImplantType m_SelectedImplantType;

        public bool? m_UsePonticForImplantTypeNone;

        public bool? m_UsePonticForImplantTypeNoneDeleteBottoms;

        public bool? m_UsePonticForImplantTypeNoneDetectedOnLastStart;

        public Tooth CurrentTooth => ApplicableTeeth.FirstOrDefault();

        // Every type but the manual ones, which are only kept when a tooth had them.
        public List<ImplantType> ImplantTypesSelectableForCurrentTooth { get; } = Enum.GetValues<ImplantType>()
            .Where(t => t != ImplantType.NotSetImplantTypeManualTintanimAbluenRoller && t != ImplantType.NotSetImplantTypeManualTintanimAbluenCylinder).ToList();

        public override void UndoActionStoreBackup(bool overwriteExisting)
        {
            _backup = CurrentTooth.ImplantType;
        }

        public override void FinalizeAction()
        {
            CurrentTooth.ImplantType = m_SelectedImplantType;
        }

        public override void UndoAction()
        {
            CurrentTooth.ImplantType = _backup;
        }
    }
}
