// Stand-in for the CAD host's DentalData.ImplantPlanning.RegisterDicomProcessorRegistrationObject (a scan registered onto a DICOM volume).
namespace DentalData.ImplantPlanning
{
    public class RegisterDicomProcessorRegistrationObject
    {
        private bool _isColorErrorTableCalculated;

        public ToothPart RegistrationObjectInPrimaryView { get; set; }

        // Its copy in the helping view, whose distance to the DICOM surface is coloured.
        public DentalNesting.N_Method RegistrationObjectInHelpingView { get; set; }

        public ToothPartType RegistrationObjectInPrimaryViewOriginalPartType { get; set; }

        public double MinDist { get; set; }

        public double MaxDist { get; set; }

        public double ColorProgress { get; private set; }

        public ConnectedSegmentColorObject ConnectedSegmentColorObject { get; set; } = new ConnectedSegmentColorObject();

        public bool Get_IsColorErrorTabelCalculated() => _isColorErrorTableCalculated;

        public void SetIsColorErrorTabelCalculated(bool calculated) => _isColorErrorTableCalculated = calculated;

        public void SetColorProgress(double progress) => ColorProgress = progress;

        // The labels of the colour error table are the host's: none without a calculated table.
        public Dictionary<double, string> Compute_ColorError_LabelStrings() => new Dictionary<double, string>();

        public DentalBaseDotNet.OBox3 ComputeOrientedBoundingBox() => RegistrationObjectInPrimaryView?.BoundingBoxO ?? DentalBaseDotNet.OBox3.EmptyBox;

        public void SetVisibility(bool visible)
        {
            if (RegistrationObjectInPrimaryView != null)
                RegistrationObjectInPrimaryView.Visible = visible;
            if (RegistrationObjectInHelpingView != null)
                RegistrationObjectInHelpingView.Visible = visible;
        }
    }
}
