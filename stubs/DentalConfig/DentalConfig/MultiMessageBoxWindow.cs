// Stand-in for the CAD host's multi-answer message box (DentalConfig.MultiMessageBoxWindow): one button per answer; Result is the index of the clicked one, -1 when closed.
using System.Windows;
using System.Windows.Controls;

namespace DentalConfig
{
    public class MultiMessageBoxWindow : Window
    {
        public MultiMessageBoxWindow(string title, string text, List<MultiMessageBoxItemData> options, MessageBoxImage image)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = text });
            for (int i = 0; i < options.Count; i++)
            {
                int index = i;
                var button = new System.Windows.Controls.Button { Content = options[i].Text, ToolTip = options[i].Description };
                button.Click += (_, _) => { Result = index; Close(); };
                panel.Children.Add(button);
            }
            Content = panel;
        }

        public int Result { get; private set; } = -1;
    }
}
