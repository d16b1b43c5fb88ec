// Stand-in for the CAD host's DentalProcessors.BackupOrRestoreDirection (back up or restore the parts' properties).
namespace DentalProcessors
{
    public enum BackupOrRestoreDirection
    {
        BackupOriginals,
        RestoreOriginals,
    }
}
