// Stand-in for the CAD host's ProjectFileXML.ColorWithKeyword, a colour (HTML notation) stored under a keyword.
namespace ProjectFileXML;

public class ColorWithKeyword
{
    public string Keyword { get; set; }
    public string Color { get; set; }
}
