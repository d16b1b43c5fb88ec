// Stand-in for the CAD host's DentalConfig.GenericLibrary.KeywordAndDisplayInformation: a library keyword and its display text.
namespace DentalConfig.GenericLibrary;

public struct KeywordAndDisplayInformation
{
    public string Keyword { get; set; }

    public string DisplayInformation { get; set; }
}
