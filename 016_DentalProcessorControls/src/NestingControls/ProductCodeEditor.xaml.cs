/*
 * Dialog control that shows a product code read-only and lets the user switch to an editable text
 * box, parse the edited code and hand it to a caller-supplied SaveAction. Edit mode is not a flag;
 * it is read from the editable box's visibility, which bEdit_Click and bCancel_Click toggle along
 * with the button labels and layout. Closing goes through the RequestClosing event, and
 * DialogResult reports true only after bClose_Click got through.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalNesting.ProductCodeReaders;
using System.Windows.Threading;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// Interaktionslogik für ProductCodeEditor.xaml
    /// </summary>
    public partial class ProductCodeEditor : UserControl, IDentalToolWindowConfirmOrRequestClosing, IDentalToolWindowDialogResult
    {
        /// <summary>
        /// Called with the parsed code when an edited value differs from the original; its OpResult
        /// decides whether the dialog closes.
        /// </summary>
        public Func<BlankInfo, OpResult> SaveAction { get; set; }

        private ICommand _clearFieldCommand;
        private bool _dlgResult;
        public ICommand ClearFieldCommand {  get { return _clearFieldCommand; } }

        public ProductCodeEditor()
        {
            InitializeComponent();
            _clearFieldCommand = new RelayCommand(ClearEditableProductCode);
            // Makes this control the binding source for its own properties, such as
            // ClearFieldCommand.
            this.DataContext = this;

            DentalConfig.VisualTreeConfigurator.Walk(this);

            this.Loaded += (e, o) =>
                            {
                                DentalConfig.VisualTreeConfigurator.Walk(this.tbEditableProductCode);
                            };
        }

        public bool IsEditingMode 
        {
            get
            {
                return this.tbEditableProductCode.Visibility == Visibility.Visible;
            }
        }

        private void ClearEditableProductCode(object o)
        {
            this.tbEditableProductCode.Text = "";
        }

        /// <summary>
        /// In edit mode, an unparseable code shows an error and keeps the dialog open. A changed
        /// code is saved first, and a failed save also keeps the dialog open. An unchanged code
        /// closes without calling SaveAction.
        /// </summary>
        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsEditingMode)
            {                
                var info = this.GetProductCodeInfo();

                if (info == null)
                {
                    SolverenNotification.Show("Nesting.InvalidProductCode", "Error", MessageBoxImage.Error);
                    return;
                }

                if (this.tbProductCode.Text != this.tbEditableProductCode.Text)
                {
                    // Without a SaveAction, a changed code neither saves nor closes.
                    if (this.SaveAction == null)
                        return;
                    var result = this.SaveAction(info);
                    if (!result.Success)
                    {
                        SolverenNotification.Show(result.GetErrorMessage(), "Error", MessageBoxImage.Error);
                        return;
                    }
                }            
            }

            this._dlgResult = true;
            OnRequestClosing();
        }

        public string ProductCode
        {
            get
            {
                if (!this.IsEditingMode)
                    return this.tbProductCode.Text;
                else
                    return this.tbEditableProductCode.Text;
            }
            // Setting a null or empty code opens edit mode at once, so a missing code goes
            // straight to entry.
            set
            {
                this.tbProductCode.Text = value;
                if (String.IsNullOrEmpty(value))
                {
                    this.bEdit_Click(null, null);
                }
            }
        }

        /// <summary>
        /// bClose_Click treats a null result as an invalid code.
        /// </summary>
        private BlankInfo GetProductCodeInfo()
        {
            return DentalNesting.ProductCodeReaders.Mellenor.Parser.Parse(this.tbEditableProductCode.Text); 
        }



        #region IDentalToolWindowConfirmOrRequestClosing implementation

        /// <summary>
        /// Closing is never vetoed.
        /// </summary>
        public bool ConfirmClosing()
        {
            return true;
        }

        public event RequestClosingEvent RequestClosing;

        protected void OnRequestClosing()
        {
            // The handler is copied to a local so that one removed between the check and the call
            // cannot cause a null invocation.
            var rc = this.RequestClosing;
            if (rc != null)
            {
                rc(this);
            }
        }

        #endregion

        /// <summary>
        /// Copies the read-only text; the notice appears only when SetClipboardData reports
        /// success.
        /// </summary>
        private void bCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {    
            if (ClipboardHelper.SetClipboardData(this.tbProductCode.Text, true))
            {
                SolverenNotification.Show("Nesting.ProductCodeCopiedToClipboard", "Information", MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Enters edit mode: it seeds the editable box from the current code, turns Close into
        /// Save, shows Cancel and narrows Close to one grid column.
        /// </summary>
        private void bEdit_Click(object sender, RoutedEventArgs e)
        {
            this.tbProductCode.Visibility = System.Windows.Visibility.Collapsed;
            this.tbEditableProductCode.Text = this.tbProductCode.Text;
            this.tbEditableProductCode.Visibility = System.Windows.Visibility.Visible;

            this.bClose.Content = ConfigBase.Translation["Save"];
            
            this.bCancel.Visibility = System.Windows.Visibility.Visible;
            Grid.SetColumnSpan(this.bClose, 1);

            this.bEdit.Visibility = System.Windows.Visibility.Collapsed;
            this.bCopyToClipboard.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            // With no original code there is nothing to go back to, so Cancel closes; _dlgResult
            // stays false.
            if (String.IsNullOrWhiteSpace(this.tbProductCode.Text))
            {
                OnRequestClosing();
                return;
            }

            this.tbProductCode.Visibility = System.Windows.Visibility.Visible;
            // Hidden rather than Collapsed, so IsEditingMode reads false again.
            this.tbEditableProductCode.Visibility = System.Windows.Visibility.Hidden;
            

            this.bClose.Content = ConfigBase.Translation["Close"];

            this.bCancel.Visibility = System.Windows.Visibility.Collapsed;
            Grid.SetColumnSpan(this.bClose, 2);

            this.bEdit.Visibility = System.Windows.Visibility.Visible;
            this.bCopyToClipboard.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Never null: false until bClose_Click completes.
        /// </summary>
        public bool? DialogResult
        {
            get
            {
                return this._dlgResult;
            }
        }
    }
}
