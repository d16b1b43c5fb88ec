/*
 * Reads a video file's size, resolution, frame rate, codec and duration through a media parser and
 * wraps them with the file path as SmileVid upload properties. It returns null when the file does
 * not exist or the parser cannot open it, so callers must handle a missing result.
 */
using System;
using System.IO;
using DentalServices;

namespace DentalProcessorControls.SmileDesign.Utils
{
    //Class SmileVidUploadVideoProvider
    //    Provides metadata about video files needed for SmileVid uploads, including file size, resolution, format, frame rate, codec, and duration.
    internal class SmileVidUploadVideoProvider : ISmileVidUploadVideoProvider
    {
        /// <inheritdoc/>
        public SmileVidUploadVideoProperties? GetVideoProperties(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            // The existence check runs before any parser is created, so a missing path costs no
            // media parsing.
            if (!fileInfo.Exists)
            {
                return null;
            }

            using (solverenMediaFormatSharp.MediaFormatFileParserSharp mediaFormatFileParserSharp = new solverenMediaFormatSharp.MediaFormatFileParserSharp())
            {
                if (!mediaFormatFileParserSharp.OpenMediaFile(filePath))
                {
                    return null;
                }

                string codecName = mediaFormatFileParserSharp.GetCodecName();
                // Parser codec identifiers become upload labels, e.g. "hevc" becomes "h.265"; any
                // unlisted name passes through unchanged.
                string codec = codecName switch
                {
                    "h264" => "h.264",
                    "hevc" => "h.265",
                    "mpeg4" => "mpeg-4",
                    "mpeg2video" => "mpeg-2",
                    _ => codecName
                };
                // Values are clamped into the int range first so Convert.ToInt32 cannot overflow
                // on extreme parser results.
                int lengthInSeconds = Convert.ToInt32(Math.Clamp(mediaFormatFileParserSharp.GetFileLengthInSeconds(), int.MinValue, int.MaxValue));
                int frameRate = Convert.ToInt32(Math.Clamp(mediaFormatFileParserSharp.GetFramerate(), int.MinValue, int.MaxValue));
                int width = mediaFormatFileParserSharp.GetVideoWidth();
                int height = mediaFormatFileParserSharp.GetVideoHeight();
                //file extension w/o dot is used as format
                string format = fileInfo.Extension.TrimStart('.');

                // The size is FileInfo.Length, the file's length in bytes.
                var props = new VideoProperties((int)fileInfo.Length, width, height, format, frameRate, codec, lengthInSeconds);

                //add SmileVid upload specific decorations about VideoProperties
                return new SmileVidUploadVideoProperties(filePath, props);
            }
        }
    }
}
