// Stand-in for the host's dental practice record (SylaNex.DataAccess.Model.Practice).
namespace SylaNex.DataAccess.Model
{
    public class Practice
    {
        public string PracticeName { get; set; }
        public Address PracticeAddress { get; set; }
        public bool IsDataCompletionRequired { get; set; }
        public List<string> AllowedImportedIds { get; set; }
    }
}
