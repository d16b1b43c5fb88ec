// Stand-in for the CAD host's DentalBaseDotNet texture image: its size, dimension and pixels as 0xAARRGGBB, row by row from the top.
namespace DentalBaseDotNet;

public class Texture
{
    private readonly uint[] pixels;

    // A texture without pixels.
    public bool IsNull => pixels == null || pixels.Length == 0;

    public Texture(int width, int height, int dimension, uint[] pixels)
    {
        Width = width;
        Height = height;
        Dimension = dimension;
        this.pixels = pixels;
    }

    public int Width { get; }

    public int Height { get; }

    public int Dimension { get; }

    public uint GetPixel(int x, int y) => pixels[y * Width + x];
}
