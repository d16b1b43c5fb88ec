using DentalServices;

namespace DentalProcessorControls.SmileDesign.Utils;

/// <summary>
/// Output type of method <see cref="SmileVid.PrepareVideoForUpload(string)"/>
/// </summary>
/// <param name="FileName">Absolute path to the file whose video properties are returned in <paramref name="VideoProperties"/></param>
/// <param name="VideoProperties">The resolution and duration of the file with name <paramref name="FileName"/></param>
public record SmileVidUploadVideoProperties(string FileName, VideoProperties VideoProperties);
