// Stand-in for the CAD host's DentalHelperLib.UndoRedoControlInformation, the undo/redo state a processor control shares.
using DentalData;

namespace DentalHelperLib
{
    public class UndoRedoControlInformation : IDisposable
    {
        public List<ToothPart> Parts { get; } = new List<ToothPart>();

        public void AddPart(ToothPart part, bool makeBackupNow)
        {
            if (!Parts.Contains(part))
                Parts.Add(part);
        }

        public void RemovePart(ToothPart part)
        {
            Parts.Remove(part);
        }

        // The host keeps mesh backups of the parts; the stand-in holds none, so nothing is undone or redone.
        public bool Undo()
        {
            return false;
        }

        public bool Redo()
        {
            return false;
        }

        public void Dispose()
        {
            Parts.Clear();
        }
    }
}
