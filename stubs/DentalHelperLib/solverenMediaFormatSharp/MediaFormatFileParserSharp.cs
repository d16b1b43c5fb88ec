// Stand-in for the host's media file reader (solverenMediaFormatSharp.MediaFormatFileParserSharp): there is no media framework here, so no file opens and no codec is known to be installed.
namespace solverenMediaFormatSharp
{
    public class MediaFormatFileParserSharp : IDisposable
    {
        public bool OpenMediaFile(string path) => false;

        public string GetCodecName() => null;

        public double GetFileLengthInSeconds() => 0;

        public double GetFramerate() => 0;

        public int GetVideoWidth() => 0;

        public int GetVideoHeight() => 0;

        public int GetRotation() => 0;

        public bool IsH265Installed() => false;

        public bool IsMpeg2Installed() => false;

        public void Dispose()
        {
        }
    }
}
