/*
 * Hosts a bar profile configuration control and relays its profile option buttons to the
 * BarProcessorControl in bC. Profile type and non-bar mode are read from and written to
 * barProfileConfigControl, which falls back to NO_BAR or false when it is absent. Every relay is
 * skipped while bC is null or the profile is in non-bar mode, so bC must be assigned from outside
 * before the buttons do anything.
 */
using DentalData;
using DentalProcessorControls;
using DentalProcessorsLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows.Xps.Serialization;
using System.Windows.Markup;

namespace DentalProcessorControls {
    /// <summary>
    /// Interaction logic for BarProcessorProfileWindowControl.xaml
    /// </summary>
    public partial class BarProcessorProfileWindowControl : UserControl, IDisposable {

        /// <summary>
        /// Public and never assigned in this class; until a caller sets it, every button handler
        /// below does nothing.
        /// </summary>
        public BarProcessorControl bC;

        public BarProcessorProfileWindowControl() {
            InitializeComponent();
        }

        public bool IsNonBarProfileMode
        {
            get {
                if(barProfileConfigControl == null) {
                    return false;
                }
                return barProfileConfigControl.IsNonBarProfileMode;
            }
        }
        public BarProfileType ProfileWindowControlType
        {
            get
            {
                if (barProfileConfigControl == null) {
                    return BarProfileType.NO_BAR;
                }
                return barProfileConfigControl.ProfileType;
            }
            set
            {
                if (barProfileConfigControl == null)
                {
                    return;
                }
                barProfileConfigControl.ProfileType = value;
                // Read only after the type is assigned, because non-bar mode comes from the config
                // control and may change with the new type; in that mode the profile options box
                // is collapsed.
                if(IsNonBarProfileMode) {
                    boxProfileOptions.Visibility = Visibility.Collapsed;
                } else {
                    boxProfileOptions.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Only the config control is disposed; bC is not disposed here.
        /// </summary>
        public void Dispose() {
            if(barProfileConfigControl != null) {
                barProfileConfigControl.Dispose();
            }
        }

        private void buttonProfileApplyToAll_Checked(object sender, RoutedEventArgs e) {
            if(bC != null && !IsNonBarProfileMode) {
                bC.buttonProfileApplyToAll_Checked(sender, e);
            }
        }

        private void buttonProfileApplyToLast_Unchecked(object sender, RoutedEventArgs e) {
            if (bC != null && !IsNonBarProfileMode) {
                bC.buttonProfileApplyToLast_Unchecked(sender, e);
            }
        }


        private void buttonAutoLevel_Click(object sender, RoutedEventArgs e) {
            if (bC != null && !IsNonBarProfileMode) {
                bC.AutoLevelToGingiva(sender, e);
            }
        }

        private void buttonProfileApplyToLast_Checked(object sender, RoutedEventArgs e) {
            if (bC != null && !IsNonBarProfileMode) {
                bC.buttonProfileApplyToLast_Checked(sender, e);
            }
        }

        /// <summary>
        /// Re-runs whichever apply mode is currently checked, passing null as sender and event
        /// args; if both toggles are checked, apply-to-all runs before apply-to-last.
        /// </summary>
        private void bReapply_Click(object sender, RoutedEventArgs e) {
            if(IsNonBarProfileMode) {
                return;
            }
            if (buttonProfileApplyToAll.IsChecked == true) {
                buttonProfileApplyToAll_Checked(null, null);
            }
            if (buttonProfileApplyToLast.IsChecked == true) {
                buttonProfileApplyToLast_Checked(null, null);
            }
        }
    }
}
