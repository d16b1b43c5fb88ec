using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace DentalProcessorControls.SmileDesign.Views.Report
{
    /// <summary>
    /// One entry of a report's content list in the report popup: its id (Name, stored in the user settings and matched
    /// by the report's page builders), its label and tool tip, whether it is ticked and the options shown under it.
    /// </summary>
    public class PopupElement : ObservableObject
    {
        private bool _isChecked = true;

        public PopupElement(string name, string displayName, string toolTip, List<Option> options = null)
        {
            Name = name;
            DisplayName = displayName;
            ToolTip = toolTip;
            Options = options ?? new List<Option>();
        }

        public string Name { get; }

        public string DisplayName { get; }

        public string ToolTip { get; }

        public List<Option> Options { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set => Set(ref _isChecked, value);
        }
    }
}
