using System.Windows.Controls;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// The choice, in a dual scan surgical guide case, whether a fixation guide is made beside the surgical guide.
    /// </summary>
    public class PartsToMergeInFixationGuideSelectionControl : UserControl
    {
        public delegate void CreateFixationGuideChangedEvent(bool createFixationGuide);

        /// <summary>
        /// Raised when the choice changes.
        /// </summary>
        public event CreateFixationGuideChangedEvent CreateFixationGuideChanged;

        private SurgicalGuideMergePartsProcessor _processor;
        private bool _createFixationGuide;

        public bool CreateFixationGuide
        {
            get { return _createFixationGuide; }
            set
            {
                if (_createFixationGuide == value)
                    return;
                _createFixationGuide = value;
                CreateFixationGuideChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Shows the choice for the processor's case, starting from whether the processor makes a fixation guide.
        /// </summary>
        public void InitAndShowWindow(IProcessor processor, IProcessorControl control, Scene scene, Jaw jaw)
        {
            _processor = processor as SurgicalGuideMergePartsProcessor;
            _createFixationGuide = _processor != null && _processor.IsFixationGuideCase;
            Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Hands the choice to the processor.
        /// </summary>
        public void UpdateFixationGuideProperty()
        {
            if (_processor != null)
                _processor.IsFixationGuideCase = _createFixationGuide;
        }
    }
}
