/*
 * Backs up teeth's insertion directions, checks whether backups are current, and resets axes per
 * tooth or for all teeth.
 */
using DentalData;

namespace DentalProcessorControls.ProvisionalCrownBottom;
internal interface IInsertionDirectionBackupService
{
    void AddBackup(Tooth tooth);
    bool AllUpToDate();
    bool ContainsBackupForTooth(Tooth tooth);
    bool IsBackupUpToDate(Tooth tooth);
    void ResetAxesForAllTeeth();
    void ResetAxisForTooth(Tooth tooth);
}
