// Stand-in for the CAD host's DentalHelperLib.FilenameWithDescription: a file name with the text shown beside it in a file list.
namespace DentalHelperLib
{
    public class FilenameWithDescription
    {
        public FilenameWithDescription(string filename, string description)
        {
            Filename = filename;
            Description = description;
        }

        public string Filename { get; }

        public string Description { get; }
    }
}
