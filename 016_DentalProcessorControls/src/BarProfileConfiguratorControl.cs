using System;
using System.Windows.Controls;
using DentalData;

namespace DentalProcessorControls
{
    /// <summary>
    /// The bar profile configurator shown in the bar profile window. It holds the profile being edited and the kind of
    /// profile (bar, or one of the attachment element types); a changed profile parameter is reported through
    /// OnBarProfileParameterChanged.
    /// </summary>
    public partial class BarProfileConfiguratorControl : UserControl, IDisposable
    {
        public delegate void BarProfileParameterChangedHandler(object sender, BarProfileConfigurable bp, BarProfileConfigurable.BarProfileParameter param);

        public event BarProfileParameterChangedHandler OnBarProfileParameterChanged;

        public BarProfile CurrentBarProfile { get; set; }

        public BarProfileType ProfileType { get; set; } = BarProfileType.Bar;

        /// <summary>
        /// True while an attachment element (abutment attachment, retention, visualizer, bolt) is configured instead
        /// of a bar profile.
        /// </summary>
        public bool IsNonBarProfileMode => ProfileType != BarProfileType.Bar && ProfileType != BarProfileType.Borealis;

        /// <summary>
        /// The distance by which generated elements are extended when saved to STL.
        /// </summary>
        public double SaveToSTLExtensionDistance { get; set; }

        public void Dispose()
        {
            OnBarProfileParameterChanged = null;
            CurrentBarProfile = null;
        }
    }
}
