/*
 * Edits an integer whitening factor, held between 1 and 50, through a digits-only text box and
 * increase/decrease buttons, and copies each value into the view model. The text-change handler
 * does the work. The buttons and the focus-lost handler write a value through SetWhiteningFactor,
 * which rewrites the text. The resulting text change then clamps the value, sets the button states
 * and re-enables the GenerateSollaDorVideo button that the exception callback disables.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DentalConfig;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewModels;
using Color = System.Drawing.Color;

namespace DentalProcessorControls.SmileDesign.Views;

/// <summary>
/// Interaction logic for SmileVidUploadSettingsView.xaml
/// </summary>
public partial class SmileVidUploadSettingsView : UserControl
{
    // Used as fallback since the word "default" not allowed as the identifier.
    private const int WhiteningFactorFallback = 1;
    public SmileVidUploadSettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Without a SmileVidUploadSettingsViewModel as DataContext nothing changes, not even the text.
    /// The value is stored unchecked, so clamping relies on the text-change handler.
    /// </summary>
    public void SetWhiteningFactor(int factor)
    {
        if (DataContext is not SmileVidUploadSettingsViewModel viewModel)
        {
            return;
        }
        viewModel.SelectedWhiteningFactor = factor;
        WhiteningFactorTextBox.Text = factor.ToString();
    }

    /// <summary>
    /// Disables GenerateSollaDorVideo and returns the translated validation tooltip text in place
    /// of the exception.
    /// </summary>
    private object? ReturnExceptionHandler(object? bindingExpression, Exception exception)
    {
        GenerateSollaDorVideo.IsEnabled = false;
        return ConfigBase.Translation["SmileDesign.SmileVid.SettingsView.WhiteningFactorValidation.ToolTip"];
    }

    private void WhiteningFactorTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        // Empty text and non-integer text, including numbers too large for int, return early and
        // leave every button state as it was.
        if (!int.TryParse(WhiteningFactorTextBox.Text, out int newSetFactor))
        {
            return;
        }
        
        if (IncreaseWhiteningFactorButton != null && DecreaseWhiteningFactorButton != null)
        {
            IncreaseWhiteningFactorButton.IsEnabled = true;
            DecreaseWhiteningFactorButton.IsEnabled = true;
            // Button states follow the raw value before clamping: 0 disables decrease, 73 disables
            // increase and 25 leaves both enabled.
            if (newSetFactor <= 1)
            {
                DecreaseWhiteningFactorButton.IsEnabled = false;
            }
            else if (newSetFactor >= 50)
            {
                IncreaseWhiteningFactorButton.IsEnabled = false;
            }
        }
        // Clamps to 1..50, so 73 becomes 50, and writes the result back. Any nested text change
        // this causes sees an in-range value and keeps it.
        int factor = Math.Max(Math.Min(newSetFactor, 50), 1);
        SetWhiteningFactor(factor);
        GenerateSollaDorVideo.IsEnabled = true;
        WhiteningFactorTextBox.SelectionStart = WhiteningFactorTextBox.Text.Length;
    }

    private void WhiteningFactorTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
    }

    private void WhiteningFactorTextBox_OnPasting(object sender, DataObjectPastingEventArgs e)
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

    private void IncreaseWhiteningFactorButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (!int.TryParse(WhiteningFactorTextBox.Text, out int factor))
        {
            return;
        }
        // At 50 this writes 51, and the following text change clamps it back to 50.
        factor++;
        SetWhiteningFactor(factor);
        WhiteningFactorTextBox.SelectionStart = WhiteningFactorTextBox.Text.Length;
    }

    private void DecreaseWhiteningFactorButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (!int.TryParse(WhiteningFactorTextBox.Text, out int factor))
        {
            return;
        }
        factor--;
        SetWhiteningFactor(factor);
        WhiteningFactorTextBox.SelectionStart = WhiteningFactorTextBox.Text.Length;
    }
    
    private void WhiteningFactorTextBox_OnFocusLost(object sender, RoutedEventArgs args)
    {
        if (string.IsNullOrWhiteSpace(WhiteningFactorTextBox.Text))
        {
            // The text-change handler ignores empty text, so a blank box is restored to 1 only
            // when it loses focus.
            SetWhiteningFactor(WhiteningFactorFallback);
        }
    }
}
