// Stand-in for the CAD host's DentalConfig.SolverenMessageGroupBox: a plain window showing content through a template, with OK/Cancel.
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;

namespace DentalConfig
{
    public static class SolverenMessageGroupBox
    {
        public static MessageBoxResult Show(string header, DataTemplate contentTemplate, object content,
            string iconRelativePath = null, MessageBoxButton buttons = MessageBoxButton.OK,
            SolverenMessageBoxSetting messageBoxSetting = null)
        {
            var result = MessageBoxResult.Cancel;
            var window = new Window { Title = header, SizeToContent = SizeToContent.WidthAndHeight };
            var panel = new StackPanel();
            panel.Children.Add(new ContentControl { Content = content, ContentTemplate = contentTemplate });
            var ok = new Button { Content = "OK", IsDefault = true };
            ok.Click += (s, e) => { result = MessageBoxResult.OK; window.Close(); };
            panel.Children.Add(ok);
            if (buttons == MessageBoxButton.OKCancel)
            {
                var cancel = new Button { Content = "Cancel", IsCancel = true };
                panel.Children.Add(cancel);
            }
            window.Content = panel;
            window.ShowDialog();
            return result;
        }
    }
}
