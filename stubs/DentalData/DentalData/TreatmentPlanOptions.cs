// Stand-in for the CAD host's DentalData.TreatmentPlanOptions, a jaw's treatment plan display options (members are added as callers come into the build).
namespace DentalData
{
    public class TreatmentPlanOptions : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // Tells the views that the options (or, without a name, all of them) changed.
        public void RaisePropertyChanged(string propertyName = null) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        public bool? InteractiveSessionIncludeOrthoPlans { get; set; }
        public bool? InteractiveSessionIncludeInitialSituation { get; set; }
        public bool? InteractiveSessionIncludeVeneer { get; set; }
        public bool? InteractiveSessionIncludeCrown { get; set; }

        public TreatmentPlanOptions Clone() => (TreatmentPlanOptions)MemberwiseClone();

        public bool? InteractiveSessionIncludeRestorations { get; set; }
    }
}
