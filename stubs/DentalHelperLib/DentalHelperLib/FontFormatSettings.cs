// Stand-in for the CAD host's DentalHelperLib.FontFormatSettings: the font, bold and italic settings of a text.
namespace DentalHelperLib
{
    public class FontFormatSettings
    {
        public string FontName { get; set; }

        public bool IsBold { get; set; }

        public bool IsItalic { get; set; }

        public void ApplyOtherSettings(FontFormatSettings other)
        {
            FontName = other.FontName;
            IsBold = other.IsBold;
            IsItalic = other.IsItalic;
        }
    }
}
