// Stand-in for the CAD host's DentalGUIHelper.SolverenSearchItem: one entry of the search popup.
using System.Drawing;
using System.Windows.Input;

namespace DentalGUIHelper
{
    public class SolverenSearchItem
    {
        public SolverenSearchItem(string name, string text, Image image, ICommand command, string toolTip, int priority,
            bool hasActualIcon, bool isNewName, bool isBold, string statisticsName)
        {
            Name = name;
            Text = text;
            Image = image;
            Command = command;
            ToolTip = toolTip;
            Priority = priority;
            HasActualIcon = hasActualIcon;
            IsNewName = isNewName;
            IsBold = isBold;
            StatisticsName = statisticsName;
        }

        public string Name { get; }

        public string Text { get; }

        public Image Image { get; }

        public ICommand Command { get; }

        public string ToolTip { get; }

        public int Priority { get; }

        public bool HasActualIcon { get; }

        public bool IsNewName { get; }

        public bool IsBold { get; }

        public string StatisticsName { get; }

        public bool IsCurrentItem { get; set; }
    }
}
