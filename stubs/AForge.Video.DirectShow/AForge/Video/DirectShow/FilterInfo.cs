// Stand-in for AForge.Video.DirectShow.FilterInfo: a capture device's name and moniker.
namespace AForge.Video.DirectShow
{
    public class FilterInfo
    {
        public FilterInfo(string monikerString, string name)
        {
            MonikerString = monikerString;
            Name = name;
        }

        public string Name { get; }

        public string MonikerString { get; }
    }
}
