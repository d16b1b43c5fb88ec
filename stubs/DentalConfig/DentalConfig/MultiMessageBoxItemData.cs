// Stand-in for the CAD host's DentalConfig.MultiMessageBoxItemData, one choice of a multi-choice message box.
namespace DentalConfig;

public class MultiMessageBoxItemData
{
    public string Text { get; set; }

    public static MultiMessageBoxItemData FromKeyword(string keyword) => new() { Text = keyword };
}
