/*
 * Groups the four screenshot action buttons (remove, open in explorer, save, edit) into one
 * bindable object. Each setter raises change notification under its own property name, so
 * replacing a button refreshes only the bindings that use it. ScreenshotImageWithActionButtons
 * takes this object as a whole and hands the same instance to its full-screen copy, so both views
 * share the same button models.
 */
using DentalConfig;

using System.ComponentModel;

using DentalGUIHelper;

namespace DentalProcessorControls.Utility.ScreenshotImageEditor
{
    /// <summary>
    /// Each button slot starts as null until a caller assigns a ScreenshotActionButton.
    /// </summary>
    public class ScreenshotActionButtons : INotifyPropertyChanged
    {
        public ScreenshotActionButton RemoveScreenshot
        {
            get 
            { 
                return _removeScreenshot; 
            }
            set 
            { 
                _removeScreenshot = value;
                RaisePropertyChanged("RemoveScreenshot");
            }
        }

        public ScreenshotActionButton OpenInExplorer
        {
            get
            {
                return _openInExplorer;
            }
            set
            {
                _openInExplorer = value;
                RaisePropertyChanged("OpenInExplorer");
            }
        }

        public ScreenshotActionButton SaveScreenshot
        {
            get
            {
                return _saveScreenshot;
            }
            set
            {
                _saveScreenshot = value;
                RaisePropertyChanged("SaveScreenshot");
            }
        }

        public ScreenshotActionButton EditScreenshot
        {
            get
            {
                return _editScreenshot;
            }
            set
            {
                _editScreenshot = value;
                RaisePropertyChanged("EditScreenshot");
            }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called only with explicit names here; the default empty name is never used in the shown
        /// code.
        /// </summary>
        private void RaisePropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private ScreenshotActionButton _removeScreenshot;
        private ScreenshotActionButton _openInExplorer;
        private ScreenshotActionButton _saveScreenshot;
        private ScreenshotActionButton _editScreenshot;

        #endregion
    }
}
