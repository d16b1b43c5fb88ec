#nullable enable
using DentalBaseDotNet;
using DentalConfig.ComponentModel;
using DentalData;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models
{
    /// <summary>
    /// Matching state for one tooth. Tooth, JawScan and MainScene are fixed at construction, and
    /// the rest is filled in as matching proceeds.
    /// </summary>
    public class MarkerMatchingForToothModel : NotifyPropertyChangedBase
    {
        public MarkerMatchingForToothModel(Tooth tooth,
                                           ToothPart jawScan)
        {
            Tooth = tooth;
            JawScan = jawScan;
            // The scene reference is read once here, so MainScene does not follow a later change
            // to JawScan.Scene. A null jawScan throws at this line.
            MainScene = jawScan.Scene;
        }

        public Tooth Tooth { get; }
        public ImplantConfig? SelectedImplantConfig { get; set; }
        public MarkerClickModel? ClickModel { get; set; }
        public Matrix4? Matrix { get; set; }
        /// <summary>True once a matrix is set, i.e. the prosthetic has been positioned by matching.</summary>
        public bool IsProstheticPositioned => Matrix is not null;
        public Matrix4? SupportMeshFileToMatchedPositionTransformationIfAbutmentBottomExists { get; set; }
        /// <summary>
        /// Indicates whether the prosthetic components could not be installed when the marker was matched after the last marker matching or positioning of the prosthetic
        /// </summary>
        public bool IsProstheticNotInstalled { get; set; }
        public double MarkerCutRatio { get; set; }
        public ToothPart? MarkerPart { get; set; }
        public ToothPart? SupportPart { get; set; }
        public ToothPart? MarkerScan { get; set; }
        public ToothPart JawScan { get; }
        /// <summary>
        /// The constructor does not set this, so it keeps its default value unless an object
        /// initializer supplies it.
        /// </summary>
        public Vec3 AxisOcclusal { get; init; }
        public Scene MainScene { get; }

        /// <summary>
        /// Which is used as the new position of the prosthetic.<br />
        /// </summary>
        public bool IsMatchedByReusingSupportPosition { get; set; }
        
        /// <summary>
        /// Used for indicating progress in the wizard window of <see cref="MarkerMatchingForToothModel"/>s
        /// </summary>
        public bool IsNotificationForCompletionPending { get; set; }
    }
}
