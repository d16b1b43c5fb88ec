// Stand-in for the host's description of a video file (size, resolution, format, frame rate, codec, length).
namespace DentalServices
{
    public record VideoProperties(int FileSize, int Width, int Height, string VideoFileFormat, int FrameRate, string Codec, int VideoDurationSeconds);
}
