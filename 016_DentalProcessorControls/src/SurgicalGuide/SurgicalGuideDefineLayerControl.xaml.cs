/*
 * A user control that holds no surgical guide layer logic of its own. Each of its event handlers
 * passes the sender and event arguments unchanged to the matching public method on its parent
 * SurgicalGuideLayerCreatorControl. The parent is given in the constructor and can later be
 * replaced through ParentControl, which raises a change notification. When the parent is null,
 * every handler does nothing, because each call uses the null-conditional operator.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalProcessorControls.SurgicalGuide
{
    #region SurgicalGuideDefineLayerControl

    /// <summary>
    /// The control will be hosted in the first page to define surgical guide layer,it provides the functionality of creating and adjusting surgical guide layers
    /// </summary>
    public partial class SurgicalGuideDefineLayerControl : UserControl, INotifyPropertyChanged
    {
        private SurgicalGuideLayerCreatorControl _parentControl;
        public SurgicalGuideLayerCreatorControl ParentControl
        {
            get { return _parentControl; }
            set
            {
                // There is no equality check, so assigning the same parent again still raises
                // PropertyChanged.
                _parentControl = value;
                RaisePropertyChanged("ParentControl");
            }
        }

        #region Constructs

        /// <summary>
        /// SurgicalGuideDefineLayerControl 's parameterized constructor
        /// </summary>
        /// <param name="parentControl">When construing the user control, must specify its parent</param>
        public SurgicalGuideDefineLayerControl(SurgicalGuideLayerCreatorControl parentControl)
        {
            InitializeComponent();
            // Set after InitializeComponent, so the setter's change notification fires only once
            // the control's content has been built.
            ParentControl = parentControl;
        }

        #endregion

        #region Property Notification & Command Bindings

        /// <summary>
        /// change notification
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // Raised only when at least one handler is subscribed; the property name is passed as
            // given and is not checked.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        private void SelectablePart_UnChecked(object sender, RoutedEventArgs e)
        {
            // The sender is passed through untouched, so the parent sees the original element that
            // raised the event, not this control.
            ParentControl?.SelectablePart_UnChecked(sender, e);
        }

        private void CreateNewLayerButton_Click(object sender, RoutedEventArgs e)
        {
            ParentControl?.CreateNewLayerButton_Click(sender, e);
        }

        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            ParentControl?.ListBoxItem_MouseEnter(sender, e);
        }

        private void ListBoxItem_MouseLeave(object sender, MouseEventArgs e)
        {
            ParentControl?.ListBoxItem_MouseLeave(sender, e);
        }

        private void SurgicalGuideAllLayersDataGrid_LayerNameEditFinished(object sender, RoutedEventArgs e)
        {
            ParentControl?.SurgicalGuideAllLayersDataGrid_LayerNameEditFinished(sender, e);
        }

        private void Layer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ParentControl?.Layer_SelectionChanged(sender, e);
        }

        private void DeleteLayerFromTheList_Click(object sender, RoutedEventArgs e)
        {
            // As with the other handlers, the parent alone decides what deletion does; this
            // control keeps no state besides the parent reference.
            ParentControl?.DeleteLayerFromTheList_Click(sender, e);
        }

        #endregion

    }


    #endregion

}
