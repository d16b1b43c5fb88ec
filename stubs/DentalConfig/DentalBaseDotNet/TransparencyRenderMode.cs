// Stand-in for the CAD host's DentalBaseDotNet.TransparencyRenderMode: the viewer's transparency mode (one of the Viewer.modeTransparency* values).
namespace DentalBaseDotNet
{
    public readonly struct TransparencyRenderMode
    {
        private readonly int _mode;

        private TransparencyRenderMode(int mode) => _mode = mode;

        public static implicit operator int(TransparencyRenderMode mode) => mode._mode;

        public static implicit operator TransparencyRenderMode(int mode) => new TransparencyRenderMode(mode);
    }
}
