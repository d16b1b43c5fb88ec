/*
 * Holds the display record for each analysis tab and can drive the control to its end without user
 * input. DoNextUntilAccept keeps triggering the control's next action while the next button stays
 * enabled, letting WPF render between steps. It then refreshes the button state and, if accepting
 * is allowed, walks up the visual tree to press the hosting wizard's Next button or the hosting
 * dialog's OK button.
 */
using DentalConfig;
using DentalData;
using DentalData.ToothPartHandling;
using DentalHelperLib;
using DentalProcessors;
using GalaSoft.MvvmLight.Command;
using ImageFeatureDetectionDotNet;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static DentalProcessors.SurfaceManager;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ProstheticModelAnalysisProcessorControl.xaml
    /// </summary>
    public partial class ProstheticModelAnalysisProcessorControl : IProcessorControl, IHotkeyHandler
    {
        /// <summary>
        /// Display data for one analysis tab: a name, an icon key, a visibility and the tab it
        /// belongs to. The setters raise no change notification, so a bound view sees new values
        /// only when it reads them again.
        /// </summary>
        public class AnalysisStep
        {
            private string _name;
            private string _imageName;

            /// <summary>
            /// A step starts hidden until UpdateVisibility is called.
            /// </summary>
            private Visibility _itemVisibility = Visibility.Collapsed;

            public string Name
            {
                get
                {
                    return _name;
                }

                set
                {
                    _name = value;
                }
            }

            public string ImageName
            {
                get
                {
                    return _imageName;
                }

                set
                {
                    _imageName = value;
                }
            }

            public Visibility ItemVisibility
            {
                get
                {
                    return _itemVisibility;
                }

                set
                {
                    _itemVisibility = value;
                }
            }

            public TabItem TabItem { get; set; }

            /// <summary>
            /// Looked up again on every read, so changing ImageName changes the icon returned.
            /// </summary>
            public BitmapSource Image => ConfigBase.Icon[ImageName];

            public void UpdateName(string name)
            {
                Name = name;
            }

            public void UpdateImageName(string imageName)
            {
                ImageName = imageName;
            }

            public void UpdateVisibility(Visibility visibility)
            {
                ItemVisibility = visibility;
            }
        }

        /// <summary>
        /// Returns the step registered for this tab in m_AnalysisStepPerTab.
        /// </summary>
        private AnalysisStep GetAnalysisStep(TabItem x)
        {
            return m_AnalysisStepPerTab[x];
        }

        private void DoNextUntilAccept()
        {
            // Stops only once a next click leaves nextButton disabled.
            while (nextButton.IsEnabled)
            {
                nextButton_Click(this, null);
                // Processes pending rendering so each step's UI changes take effect before the
                // button is checked again.
                VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render, true);
            }

            // Refreshes button state so AcceptEnabled reflects the last step reached.
            UpdateButtonState();
            VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render, true);

            if (this.AcceptEnabled)
            {
                // do accept click via API
                DependencyObject v = this;
                // Climbs ancestors until a matching host is found; if the root is reached first,
                // nothing is clicked.
                while ((v = VisualTreeHelper.GetParent(v)) != null)
                {
                    // IsInsideWizard decides which host type to look for.
                    if (IsInsideWizard)
                    {
                        ControlHostWizard host = v as ControlHostWizard;
                        if (host != null)
                        {
                            // Raising the Click routed event runs the host button's click handlers
                            // as a real click would.
                            host.NextButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, host.NextButton));
                            break;
                        }
                    }
                    else
                    {
                        ControlHostDialog host = v as ControlHostDialog;
                        if (host != null)
                        {
                            host.buttonOK.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, host.buttonOK));
                            break;
                        }
                    }
                }
            }
        }
    }
}
