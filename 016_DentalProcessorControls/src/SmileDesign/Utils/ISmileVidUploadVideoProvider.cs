/*
 * Reads upload-related properties of the video file at a path.
 */
namespace DentalProcessorControls.SmileDesign.Utils;

public interface ISmileVidUploadVideoProvider
{
    SmileVidUploadVideoProperties GetVideoProperties(string filePath);
}
