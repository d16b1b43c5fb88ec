// Stand-in for the CAD host's DentalData.ImageCategory: the numbers report images are shown under.
namespace DentalData;

public static class ImageCategory
{
    // The number without the ending that follows its digits ("5b" gives "5").
    public static string ClearFromEnding(string imageNumber) => new string((imageNumber ?? "").TakeWhile(char.IsDigit).ToArray());
}
