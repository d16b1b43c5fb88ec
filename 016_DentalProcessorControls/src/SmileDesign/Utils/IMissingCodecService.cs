/*
 * Reports whether the codec is installed and gives its URL. Asks whether to install it, proceed or
 * pick another video.
 */
namespace DentalProcessorControls.SmileDesign.Utils;

public interface IMissingCodecService
{
    string CodecUrl { get; }
    bool IsCodecInstalled { get; }
    MissingCodecResolution GetResolution();

    public enum MissingCodecResolution
    {
        OpenInstallUrl,
        Proceed,
        SelectNewVideo,
    }
}
