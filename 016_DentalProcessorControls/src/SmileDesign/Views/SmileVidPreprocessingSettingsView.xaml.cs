/*
 * Keeps a settings text box to ASCII digits: typed characters with anything outside 0-9 are
 * discarded, and pasted strings holding a non-digit are cancelled.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalProcessorControls.SmileDesign.Views;

public partial class SmileVidPreprocessingSettingsView: UserControl
{
    public SmileVidPreprocessingSettingsView()
    {
        InitializeComponent();
    }
    private void CheckInputText(object sender, TextCompositionEventArgs e)
    {
        e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
    }
    private void CheckInputText_OnPasting(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            string text = (string)e.DataObject.GetData(typeof(string));
            // Blank pastes pass through, and data that is not a string is always refused.
            if (!string.IsNullOrWhiteSpace(text) && new Regex("[^0-9]+").IsMatch(text))
            {
                e.CancelCommand();
                return;
            }
        }
        else
        {
            e.CancelCommand();
        }
    }
}
