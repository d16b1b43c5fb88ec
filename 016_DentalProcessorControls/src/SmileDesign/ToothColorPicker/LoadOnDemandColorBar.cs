using System;
using System.Windows.Media;

namespace DentalProcessorControls.SmileDesign.ToothColorPicker
{
    /// <summary>
    /// A colour bar whose colours are read only when it is first selected.
    /// </summary>
    public class LoadOnDemandColorBar : CustomColorBar
    {
        private readonly Func<(Color[] baseColors, Color[] highlightColors)> _loadColors;

        public LoadOnDemandColorBar(Func<(Color[] baseColors, Color[] highlightColors)> loadColors)
        {
            _loadColors = loadColors;
        }

        public bool IsLoaded { get; private set; }

        public void Load()
        {
            (BaseColors, HighlightColors) = _loadColors();
            IsLoaded = true;
        }
    }
}
