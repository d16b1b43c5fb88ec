using DentalData;

namespace DentalProcessors.ViewModels.AbutmentMarkerMatching
{
    public sealed partial class MarkerMatchingViewModel
    {
        /// <summary>
        /// Shows a matching part with the opacity the matching step uses for it; a missing part is
        /// skipped.
        /// </summary>
        private void UpdatePartVisual(ToothPart? part, double opacity)
        {
            // Nothing to do
            if (part is null)
            {
                return;
            }

            part.Visible = true;
            part.Opacity = opacity;
        }
    }
}
