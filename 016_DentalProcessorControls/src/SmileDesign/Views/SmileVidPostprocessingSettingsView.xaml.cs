/*
 * Restricts numeric settings text boxes to what users may type or paste. One pair of handlers
 * admits only digits. The other pair admits an unsigned decimal that uses the current culture's
 * decimal separator.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalProcessorControls.SmileDesign.Views;

public partial class SmileVidPostprocessingSettingsView: UserControl
{
    public SmileVidPostprocessingSettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Setting Handled discards the keystroke whenever it holds any character outside 0-9, so "7"
    /// passes while "-" or "." is dropped.
    /// </summary>
    private void CheckInputTextInt(object sender, TextCompositionEventArgs e)
    {
        e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
    }
    /// <summary>
    /// Blank or whitespace-only pasted text is let through, and any non-string data is always
    /// refused.
    /// </summary>
    private void CheckInputTextInt_OnPasting(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            string text = (string)e.DataObject.GetData(typeof(string));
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
    
    /// <summary>
    /// Tests the text the box would hold if the input were added at the end. With "." as separator,
    /// "12" plus "." gives "12." and passes, while "." in an empty box fails because a leading
    /// digit is required.
    /// </summary>
    private void CheckInputTextFloat(object sender, TextCompositionEventArgs e)
    {
        if (sender is TextBox tb)
        {
            e.Handled = !new Regex(@"\A[0-9]+" + Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) + @"?[0-9]*\Z").IsMatch(tb.Text + e.Text);
        }
    }

    private void CheckInputTextFloat_OnPasting(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            string text = (string)e.DataObject.GetData(typeof(string));
            // Unlike typing, the pasted text is matched on its own, not joined to the box's
            // current content.
            if (!string.IsNullOrWhiteSpace(text) && !new Regex(@"\A[0-9]+" + Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) + @"?[0-9]*\Z").IsMatch(text))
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
