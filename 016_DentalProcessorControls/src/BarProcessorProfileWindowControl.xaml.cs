/*
 * Hosts the bar profile configuration control and passes the profile button events to the owning
 * bar processor control held in bC. Each forwarding handler runs only when bC is set and the
 * configuration control is not in non-bar profile mode. The profile type property reads from and
 * writes to the configuration control, and it shows or hides the profile options box to match the
 * mode. Dispose releases the configuration control and drops the back-reference.
 */
using DentalHelperLib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    public partial class BarProcessorProfileWindowControl : UserControl, IDisposable
    {
        /// <summary>
        /// The owner must set this reference, because while it is null every forwarding handler
        /// does nothing.
        /// </summary>
        public BarProcessorControl bC = null;

        /// <summary>
        /// Without a configuration control this reports bar profile mode, so the forwarding
        /// handlers are not blocked by this check.
        /// </summary>
        public bool IsNonBarProfileMode
        {
            get
            {
                if (this.barProfileConfigControl == null)
                {
                    return false;
                }
                return this.barProfileConfigControl.IsNonBarProfileMode;
            }
        }
        public DentalData.BarProfileType ProfileWindowControlType
        {
            get
            {
                // Without a configuration control the getter falls back to Borealis, and the
                // setter ignores the value.
                if (this.barProfileConfigControl == null) return DentalData.BarProfileType.Borealis;
                return this.barProfileConfigControl.ProfileType;
            }
            set
            {
                if (this.barProfileConfigControl == null) return;
                this.barProfileConfigControl.ProfileType = value;
                // The mode is read after the type is assigned, so the options box follows the mode
                // as it is after the change.
                if (this.IsNonBarProfileMode)
                {
                    this.boxProfileOptions.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.boxProfileOptions.Visibility = Visibility.Visible;
                }
            }
        }

        public BarProcessorProfileWindowControl() : base()
        {
            InitializeComponent();
        }

        //IDispose 
        #region IDispose
        public void Dispose()
        {
            if (barProfileConfigControl != null)
            {
                this.barProfileConfigControl.Dispose();
            }
            // Clearing the back-reference stops any later event from reaching the owning control.
            this.bC = null;
        }

        #endregion



        private void buttonProfileApplyToAll_Checked(object sender, RoutedEventArgs e)
        {
            if (this.bC != null && !this.IsNonBarProfileMode)
            {
                //only do something if we are in a bar profile mode
                this.bC.buttonProfileApplyToAll_Checked(sender, e);
            }
        }

        private void buttonProfileApplyToLast_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.bC != null && !this.IsNonBarProfileMode)
            {
                //only do something if we are in a bar profile mode
                this.bC.buttonProfileApplyToLast_Unchecked(sender, e);
            }        
        }

        private void buttonAutoLevel_Click(object sender, RoutedEventArgs e)
        {
            if (this.bC != null && !this.IsNonBarProfileMode)
            {
                //only do something if we are in a bar profile mode
                this.bC.AutoLevelToGingiva(sender, e);
            }  
        }

        private void buttonProfileApplyToLast_Checked(object sender, RoutedEventArgs e)
        {
            if (this.bC != null && !this.IsNonBarProfileMode)
            {
                //only do something if we are in a bar profile mode
                this.bC.buttonProfileApplyToLast_Checked(sender, e);
            }
        }

        private void bReapply_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsNonBarProfileMode)
            {
                return;
            }

            // IsChecked is a nullable bool, so both an unchecked and an indeterminate state skip
            // the reapply step.
            if (bool.Equals(this.buttonProfileApplyToAll.IsChecked, true) == true)
            {
                this.buttonProfileApplyToAll_Checked(null, null);
            }
            // When both buttons are checked, apply-to-all runs first and apply-to-last runs after
            // it.
            if (bool.Equals(this.buttonProfileApplyToLast.IsChecked, true) == true)
            {
                this.buttonProfileApplyToLast_Checked(null, null);
            }
        }
    }
}
