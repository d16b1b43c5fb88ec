// Stand-in for the CAD host's DentalNesting.NestingQueue: no renderer, so no thumbnail is made (callers show their placeholder).
namespace DentalNesting
{
    public class NestingQueue
    {
        public static System.Windows.Media.ImageSource CreateThumbnailForReconstruction(Reconstruction reconstruction) => null;

        public List<NestingQueueEntry> Entries { get; set; } = new List<NestingQueueEntry>();

        public NestingQueueEntry FindEntry(string fileName) => Entries.Find(e => e.FileName == fileName);
    }
}
