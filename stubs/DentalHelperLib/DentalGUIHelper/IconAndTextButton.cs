// Stand-in for the CAD host's DentalGUIHelper.IconAndTextButton: a button showing an icon beside its text (here the text alone).
namespace DentalGUIHelper
{
    public class IconAndTextButton : System.Windows.Controls.Button
    {
        private string _keywordText;

        // The translation keyword of the text shown.
        public string KeywordText
        {
            get { return _keywordText; }
            set { _keywordText = value; Content = DentalConfig.ConfigBase.Translation[value]; }
        }
    }
}
