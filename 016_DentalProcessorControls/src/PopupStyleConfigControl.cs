using System.Windows.Controls;
using DentalConfig;

namespace DentalProcessorControls
{
    /// <summary>
    /// The style configuration shown inside a message box: a header and the local style configuration, which shows the
    /// data context it is given.
    /// </summary>
    public class PopupStyleConfigControl : UserControl
    {
        public PopupStyleConfigControl(string headerTranslationKey)
        {
            cLocalStyleConfig = new ContentControl();
            var panel = new StackPanel();
            if (headerTranslationKey != null)
            {
                panel.Children.Add(new TextBlock { Text = ConfigBase.Translation[headerTranslationKey] });
            }
            panel.Children.Add(cLocalStyleConfig);
            Content = panel;
        }

        public ContentControl cLocalStyleConfig { get; }
    }
}
