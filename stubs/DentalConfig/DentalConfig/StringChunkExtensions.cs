// Stand-in for the CAD host's DentalConfig string extension that splits a long text for message boxes.
namespace DentalConfig;

public static class StringChunkExtensions
{
    // The text in pieces of at most maxLength characters.
    public static IEnumerable<string> SplitInChunksOfMaxLength(this string text, int maxLength = 1000)
    {
        for (int i = 0; i < text.Length; i += maxLength)
            yield return text.Substring(i, Math.Min(maxLength, text.Length - i));
    }
}
