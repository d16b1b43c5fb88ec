/*
 * Dialog content for viewing and editing a product code, switching between a read-only box and an
 * editable box. Editing mode is inferred from the editable box's visibility, and while editing the
 * Close button acts as Save. Saving parses the edited text into a BlankInfo and passes it to the
 * host-supplied SaveAction only when the text changed; on success it sets the dialog result and
 * raises RequestClosing for the hosting window.
 */
using DentalConfig;
using DentalGUIHelper;
using DentalNesting.ProductCodeReaders;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// Interaction logic for ProductCodeEditor.xaml
    /// </summary>
    public partial class ProductCodeEditor : UserControl, IDentalToolWindowConfirmOrRequestClosing, IDentalToolWindowDialogResult
    {
        /// <summary>
        /// Set by the host; the Success flag of the returned OpResult decides whether the dialog
        /// may close. If it is left null, a changed code cannot be saved and Save does nothing.
        /// </summary>
        public Func<BlankInfo, OpResult> SaveAction { get; set; }

        public ICommand ClearFieldCommand
        {
            get
            {
                return _clearFieldCommand;
            }
        }

        public ProductCodeEditor()
        {
            InitializeComponent();
            _clearFieldCommand = new RelayCommand(ClearEditableProductCode);
            DataContext = this;
            VisualTreeConfigurator.Walk(this);
            Loaded += (e, o) =>
            {
                VisualTreeConfigurator.Walk(tbEditableProductCode);
            };
        }

        /// <summary>
        /// True only while the editable box is Visible; bCancel_Click hides it with Hidden, which
        /// also counts as not editing.
        /// </summary>
        public bool IsEditingMode
        {
            get
            {
                return tbEditableProductCode.Visibility == Visibility.Visible;
            }
        }

        private void ClearEditableProductCode(object o)
        {
            tbEditableProductCode.Text = "";
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditingMode)
            {
                var productCode = GetProductCodeInfo();
                if (null == productCode)
                {
                    SolverenNotification.Show("Nesting.InvalidProductCode",
                        "Error", MessageBoxImage.Error, true);
                    return;
                }
                // Unchanged text skips SaveAction entirely, and the dialog closes as if saved.
                if (tbProductCode.Text != tbEditableProductCode.Text)
                {
                    // Without a save callback the click is ignored and the dialog stays open.
                    if (null == SaveAction)
                        return;
                    var r = SaveAction(productCode);

                    if (!r.Success)
                    {
                        SolverenNotification.Show(r.GetErrorMessage(),
                            "Error", MessageBoxImage.Error, true);
                        return;
                    }
                }
            }
            // Reached when not editing, when the code is unchanged, or after a successful save.
            _dlgResult = true;
            OnRequestClosing();
        }

        public string ProductCode
        {
            get
            {
                return IsEditingMode ? tbEditableProductCode.Text : tbProductCode.Text;
            }
            set
            {
                tbProductCode.Text = value;
                // A null or empty code switches straight into editing mode, so the editable box
                // also starts empty.
                if (String.IsNullOrEmpty(value))
                    bEdit_Click(null, null);
            }
        }

        private BlankInfo GetProductCodeInfo()
        {
            // bClose_Click treats a null result as an invalid product code.
            return Mellenor.Parser.Parse(tbEditableProductCode.Text);
        }

        public bool ConfirmClosing()
        {
            return true;
        }

        protected void OnRequestClosing()
        {
            RequestClosing?.Invoke(this);
        }

        public event RequestClosingEvent RequestClosing;

        private void bCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            if (ClipboardHelper.SetClipboardData(tbProductCode.Text, true))
                SolverenNotification.Show("Nesting.ProductCodeCopiedToClipboard",
                    "Information", MessageBoxImage.Information, true);
        }

        private void bEdit_Click(object sender, RoutedEventArgs e)
        {
            tbProductCode.Visibility = Visibility.Collapsed;
            // Editing starts from the displayed code; Close becomes Save and shares its row with
            // Cancel.
            tbEditableProductCode.Text = tbProductCode.Text;
            tbEditableProductCode.Visibility = Visibility.Visible;
            bClose.Content = ConfigBase.Translation["Save"];
            bCancel.Visibility = Visibility.Visible;
            Grid.SetColumnSpan(bClose, 1);
            bEdit.Visibility = Visibility.Collapsed;
            bCopyToClipboard.Visibility = Visibility.Collapsed;
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            // With no stored code there is no read-only view to return to, so Cancel closes the
            // dialog without setting the dialog result.
            if (String.IsNullOrWhiteSpace(tbProductCode.Text))
            {
                OnRequestClosing();
                return;
            }
            tbProductCode.Visibility = Visibility.Visible;
            tbEditableProductCode.Visibility = Visibility.Hidden;
            bClose.Content = ConfigBase.Translation["Close"];
            bCancel.Visibility = Visibility.Collapsed;
            Grid.SetColumnSpan(bClose, 2);
            bEdit.Visibility = Visibility.Visible;
            bCopyToClipboard.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stays false until Close or a successful Save; never null, because it wraps a plain bool.
        /// </summary>
        public bool? DialogResult => _dlgResult;

        private ICommand _clearFieldCommand;
        private bool _dlgResult;
    }
}
