// Stand-in for the CAD host's DentalNesting.PremillAbutments: the premilled abutment library of the nesting.
namespace DentalNesting
{
    public static class PremillAbutments
    {
        // The host checks its premill library for the reconstruction on the machine; here every premill abutment holder fits.
        public static bool IsPremillAbutmentLibrarySupportedForHolder(MachineDescriptor machine, Reconstruction reconstruction, MachineMaterialHolderConfiguration holder) =>
            holder != null && holder.IsPremillAbutment;
    }
}
