// Stand-in for the CAD host's DentalProcessors.ArticulatorToothSelectionWithBrush, the brush selection of the parts the
// articulator simulates: it keeps, per part, a backup of the selection (its texture is the host's kernel).
using DentalData;

namespace DentalProcessors
{
    public static class ArticulatorToothSelectionWithBrush
    {
        private const string BackupKey = "ArticulatorToothSelectionWithBrushBackup";

        public static bool IsBackupExists(ToothPart part) => part?.GetMeshData_Int(BackupKey) != null;

        public static bool IsBackupExists(List<ToothPart> parts) => parts != null && parts.Any(IsBackupExists);

        // Stores the backup of each part (store) or drops it again (restore).
        public static void StoreOrRestoreTempValuesBackups(List<ToothPart> parts, bool store, int textureChannel)
        {
            foreach (var part in parts ?? new List<ToothPart>())
                part.SetMeshData_Int(BackupKey, store ? textureChannel : null);
        }

        // Starts the selection on the parts (with model parts used as scan data or not); the texture is the host's.
        public static void UseModel(List<ToothPart> parts, bool useModelPartsAsScanData, int textureChannel, bool noSelectionYet)
        {
            if (noSelectionYet)
                StoreOrRestoreTempValuesBackups(parts, true, textureChannel);
        }
    }
}
