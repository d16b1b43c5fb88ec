/*
 * User control for the about window that fills in product name, engine build, the dongle's serial
 * and the program icon when it is built. The close button raises the host's RequestClosing event
 * after ConfirmClosing allows it. The copy button takes the raw serial kept in the serial text
 * block's Tag and puts it on the clipboard, showing a message only if that works.
 */
using DentalConfig;
using DentalConfigControl;
using System.Windows.Controls;
using System.Windows;

namespace ZendeNo.InterOp._FENDELOR.UI
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : UserControl, IDentalToolWindowConfirmOrRequestClosing
    {
        private event DentalConfig.RequestClosingEvent RequestClosingEvent;
        /// <summary>
        /// Explicit add and remove let the host subscribe through the public event while this class
        /// raises the private backing event.
        /// </summary>
        public event DentalConfig.RequestClosingEvent RequestClosing { add { RequestClosingEvent += value; } remove { RequestClosingEvent -= value; } }

        public AboutWindow()
        {
            InitializeComponent();

            // Bindings in the markup resolve against this control itself.
            this.DataContext = this;

            WPFToothSelectionControlv2.Dongle dongle = WPFToothSelectionControlv2.ToothSelectionControl.GetDongle();

            tbProductName.Text = string.Format("{0} {1} {2}",
                Config.ApplicationSettings.VendorProductName,
                Config.ApplicationSettings.VendorProductVersion,
                Config.ApplicationSettings.VendorProductVersionAboutBoxExtended);

            tbVersion.Text = VersionUtil.EngineBuildString;

            tbSerial.Text = "S/N: " + dongle.ExtendedSerialHex;
            // Tag keeps the serial without the "S/N: " prefix, so the copy action gets just the
            // hex value.
            tbSerial.Tag = dongle.ExtendedSerialHex;

            var licensedTo = "";
            if (!string.IsNullOrEmpty(licensedTo))
            {
                labelLicensedTo.Text = licensedTo;
                labelLicensedTo.Visibility = Visibility.Visible;
            }


            string tooltip = "";
            tbVersion.ToolTip = tooltip;

            ProgrammIcon.Source = DentalConfig.ConfigBase.Icon["Icon.program_icon"];
            VisualTreeConfigurator.Walk(this);
        }

        public bool ConfirmClosing()
        {
            return true;
        }

        private void bClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no subscriber, clicking close does nothing.
            if (RequestClosingEvent != null)
            {
                if (ConfirmClosing())
                    RequestClosingEvent(this);
            }
        }

        private void bCopySerial_Click(object sender, RoutedEventArgs e)
        {
            CopySerialToClipBoard();
        }

        public void CopySerialToClipBoard()
        {
            string serialString = tbSerial.Tag as string;

            // A null or empty serial skips the clipboard and shows no message.
            if (!string.IsNullOrEmpty(serialString))
            {
                // The success message shows only when the helper returns true.
                if (ClipboardHelper.SetClipboardData(serialString, true))
                {
                    SolverenMessageBox.Show("CopyToClipboardSuccessful");
                }
            }
        }
    }
}
