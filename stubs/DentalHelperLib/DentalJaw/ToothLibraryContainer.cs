// Stand-in for the CAD host's DentalJaw.ToothLibraryContainer: the construction containers of the tooth library, by mesial and distal side.
namespace DentalJaw
{
    public class ToothLibraryContainer
    {
        private readonly Dictionary<(int, int), Entry> _entries = new Dictionary<(int, int), Entry>();

        public Entry this[int mesial, int distal]
        {
            get
            {
                if (!_entries.TryGetValue((mesial, distal), out Entry entry))
                    _entries[(mesial, distal)] = entry = new Entry();
                return entry;
            }
        }

        public class Entry
        {
            public Library library { get; } = new Library();
        }

        public class Library
        {
            // The library files loaded into the container.
            public List<string> filelist { get; } = new List<string>();
        }
    }
}
