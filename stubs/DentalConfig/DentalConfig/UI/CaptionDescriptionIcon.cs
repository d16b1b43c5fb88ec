// Stand-in for the CAD host's keyword-based option of a multi-choice message box (DentalConfig.UI.CaptionDescriptionIcon): caption and description keywords shown translated.
namespace DentalConfig.UI
{
    public class CaptionDescriptionIcon : MultiMessageBoxItemData
    {
        private string _captionKeyword;
        private string _descriptionKeyword;

        public CaptionDescriptionIcon()
            : base(null, null)
        {
        }

        public string CaptionKeyword
        {
            get => _captionKeyword;
            set
            {
                _captionKeyword = value;
                Text = ConfigBase.Translation[value];
            }
        }

        public string DescriptionKeyword
        {
            get => _descriptionKeyword;
            set
            {
                _descriptionKeyword = value;
                Description = ConfigBase.Translation[value];
            }
        }

        public string IconKeyword { get; set; }
    }
}
