// Stand-in for the CAD host's DentalProcessors.MeasuringPointsProcessor: keeps the measuring points of the jaw; placing and drawing the markers is the host's.
using System.Collections.ObjectModel;
using DentalHelperLib;

namespace DentalProcessors
{
    public class MeasuringPointsProcessor : IProcessor
    {
        public ObservableCollection<MeasuringPoint> MeasuringPoints { get; } = new ObservableCollection<MeasuringPoint>();

        // The markers are drawn in the host's viewer; nothing is drawn here.
        public void UpdateMarkers()
        {
        }

        public void ClearMarkers()
        {
        }

        public void UpdateRegistrationMarkers()
        {
        }
    }
}
