using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;

namespace DentalProcessorControls.ImplantPlanning
{
    /// <summary>
    /// The tool window content for marking the regions of the registration object the best fit uses: its accept
    /// and reject buttons hand the result back to the registration control that opened it.
    /// </summary>
    public class RegisterDicomRegistrationMarkerToolControl : UserControl
    {
        public RegisterDicomRegistrationMarkerToolControl()
        {
            var acceptButton = new Button { Content = ConfigBase.Translation["Accept"] };
            acceptButton.Click += (s, e) => AcceptRegistrationMarkerToolResults?.Invoke(s, e);
            var rejectButton = new Button { Content = ConfigBase.Translation["Reject"] };
            rejectButton.Click += (s, e) => RejectRegistrationMarkerToolResults?.Invoke(s, e);
            var panel = new StackPanel();
            panel.Children.Add(acceptButton);
            panel.Children.Add(rejectButton);
            Content = panel;
        }

        // Whether the tool sits in the property window (else in a host of its own).
        public bool IsAddedToPropertyWindow { get; set; }

        // Whether the registration was moved by hand before the tool opened.
        public bool IsManuallyAligned { get; set; }

        public RoutedEventHandler AcceptRegistrationMarkerToolResults { get; set; }

        public RoutedEventHandler RejectRegistrationMarkerToolResults { get; set; }

        public CancelEventHandler CloseRegistrationMarkerToolWindow { get; set; }

        // Closing the window that holds the tool counts as closing the tool.
        public void OnWindowClosing(object sender, CancelEventArgs e) => CloseRegistrationMarkerToolWindow?.Invoke(sender, e);
    }
}
