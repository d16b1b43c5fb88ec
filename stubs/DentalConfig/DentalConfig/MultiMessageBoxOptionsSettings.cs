// Stand-in for the CAD host's DentalConfig.MultiMessageBoxOptionsSettings<T>: the options a message box with a choice list offers.
using System.Windows;

namespace DentalConfig
{
    public class MultiMessageBoxOptionsSettings<T>
    {
        public MultiMessageBoxOptionsSettings(string header, DataTemplate itemTemplate, List<T> options, List<int> preselectedIndices, T defaultOption = default)
        {
            Header = header;
            ItemTemplate = itemTemplate;
            Options = options;
            PreselectedIndices = preselectedIndices;
            DefaultOption = defaultOption;
        }

        public string Header { get; }
        public DataTemplate ItemTemplate { get; }
        public List<T> Options { get; }
        public List<int> PreselectedIndices { get; }
        public T DefaultOption { get; }
        public bool AllowMultipleSelection { get; set; }
        public bool DisableButtonRequiringUserSelectionWhenNoSelection { get; set; }
    }
}
