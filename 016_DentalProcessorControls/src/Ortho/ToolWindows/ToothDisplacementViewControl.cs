using DentalConfig;
using DentalData;
using System.Windows.Controls;

namespace DentalProcessorControls.Ortho.ToolWindows
{
    /// <summary>
    /// The placement info tool window's content: the displacement of the moved tooth from its initial place.
    /// </summary>
    public class ToothDisplacementViewControl : UserControl
    {
        private readonly TextBlock _text = new TextBlock();
        private ToothDisplacement _toothDisplacementInfo;

        public ToothDisplacementViewControl()
        {
            Content = _text;
            // Going through the setter fills the text at once, so a new control already shows the
            // default displacement.
            ToothDisplacementInfo = ToothDisplacement.Default;
        }

        public ToothDisplacement ToothDisplacementInfo
        {
            get { return _toothDisplacementInfo; }
            set
            {
                _toothDisplacementInfo = value;
                // The text is rebuilt on every set. The six values are passed to the translated
                // format in this fixed order.
                _text.Text = ConfigBase.Translation.StringFormat("Ortho.ToothDisplacement.Text", value.MesialDistal, value.BuccalLingual,
                    value.ExtrusionIntrusion, value.Angulation, value.Inclination, value.Rotation);
            }
        }
    }
}
