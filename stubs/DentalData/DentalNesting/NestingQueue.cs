// Stand-in for the CAD host's DentalNesting.NestingQueue: no renderer, so no thumbnail is made (callers show their placeholder).
namespace DentalNesting
{
    public class NestingQueue
    {
        public NestingQueue()
        {
        }

        // The queue of the folder; the host reads its entries (here it starts empty and has loaded at once).
        public NestingQueue(string dir, System.Func<NestingQueueEntry, KeyValuePair<NestingQueueEntryStatus, object>> onStatusQuery, bool loadAsync, Nesting nesting, System.ComponentModel.RunWorkerCompletedEventHandler onLoaded, bool isStandAloneNestingMode)
        {
            Dir = dir;
            OnNestingQueueEntryStatusQueryHandler = onStatusQuery;
            Nesting = nesting;
        }

        public string Dir { get; }

        public Nesting Nesting { get; set; }

        public System.Func<NestingQueueEntry, KeyValuePair<NestingQueueEntryStatus, object>> OnNestingQueueEntryStatusQueryHandler { get; set; }

        public bool IsLoadingAsync { get; set; }

        public void WaitLoadingAsyncToFinishIfRunning() { }

        // The host reads the folder's entries again; here the entries stay as they are.
        public void ReloadPath(bool keepSelection, object reserved) { }

        // Each entry's status as the status query tells it.
        public void UpdateStatus()
        {
            if (OnNestingQueueEntryStatusQueryHandler == null)
                return;
            foreach (var entry in Entries)
                entry.Status = OnNestingQueueEntryStatusQueryHandler(entry).Key;
        }

        // Puts the reconstruction into the queue (its file, or the reconstruction's own); the entry made.
        public NestingQueueEntry Enqueue(Reconstruction rec, string customer, string order, string fileName, System.DateTime? fileTime, ref bool? readMeshDataNow, object reserved)
        {
            var entry = new NestingQueueEntry { FileName = fileName ?? rec.FileName, FullPath = fileName ?? rec.FileName };
            Entries.Add(entry);
            return entry;
        }

        public void Remove(NestingQueueEntry entry) => Entries.Remove(entry);

        public static System.Windows.Media.ImageSource CreateThumbnailForReconstruction(Reconstruction reconstruction) => null;

        public List<NestingQueueEntry> Entries { get; set; } = new List<NestingQueueEntry>();

        public NestingQueueEntry FindEntry(string fileName) => Entries.Find(e => e.FileName == fileName);
    }
}
