using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// The choice, in a dual scan surgical guide case, of the parts merged into a fixation guide made beside the surgical
    /// guide (with none chosen, no fixation guide is made).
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

        private readonly StackPanel _partsPanel = new StackPanel();

        public PartsToMergeInFixationGuideSelectionControl()
        {
            Content = _partsPanel;
        }

        /// <summary>
        /// The parts the user chose to merge into the fixation guide.
        /// </summary>
        public List<ToothPart> PartsToMergeInFixationGuide => _partsPanel.Children.OfType<CheckBox>().Where(box => box.IsChecked == true).Select(box => (ToothPart)box.Tag).ToList();

        /// <summary>
        /// Offers the processor's parts to merge, each to go into the fixation guide or not: at first all of them when the
        /// processor makes a fixation guide, else none. A fixation guide is made while a part is chosen.
        /// </summary>
        public void InitAndShowWindow(IProcessor processor, IProcessorControl control, Scene scene, Jaw jaw)
        {
            _processor = processor as SurgicalGuideMergePartsProcessor;
            _createFixationGuide = _processor != null && _processor.IsFixationGuideCase;
            _partsPanel.Children.Clear();
            foreach (ToothPart part in _processor?.GetAllPartsForInput(true) ?? new List<ToothPart>())
            {
                var box = new CheckBox { Content = part.GetPartDescription(true), Tag = part, IsChecked = _createFixationGuide };
                box.Checked += (sender, e) => CreateFixationGuide = PartsToMergeInFixationGuide.Count > 0;
                box.Unchecked += (sender, e) => CreateFixationGuide = PartsToMergeInFixationGuide.Count > 0;
                _partsPanel.Children.Add(box);
            }
            Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Hands the user's choice to the processor: whether it makes a fixation guide, and of which parts.
        /// </summary>
        public void UpdateFixationGuideProperty()
        {
            if (_processor == null)
                return;
            _processor.IsFixationGuideCase = CreateFixationGuide;
            _processor.PartsToMergeInFixationGuide = PartsToMergeInFixationGuide;
        }
    }
}
