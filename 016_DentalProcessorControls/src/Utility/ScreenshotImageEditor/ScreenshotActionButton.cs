/*
 * Bindable model for one screenshot action button that holds its command, icon name and tooltip
 * text. Setting ImageSource also raises BitmapImageSource, so the shown icon follows the name.
 */
using System.Windows.Input;
using System.Windows.Media.Imaging;

using System.ComponentModel;

using DentalConfig;
using DentalGUIHelper;

namespace DentalProcessorControls.Utility.ScreenshotImageEditor
{
    public class ScreenshotActionButton: INotifyPropertyChanged
    {
        public ICommand Command
        {
            get { return _command; }
            set 
            { 
                _command = value;
                RaisePropertyChanged("Command");
            }
        }

        public string ImageSource
        {
            get { return _imageSource; }
            set 
            {
                _imageSource = value;
                RaisePropertyChanged("ImageSource");
                RaisePropertyChanged("BitmapImageSource");
            }
        }

        /// <summary>
        /// The icon is looked up fresh on every read by adding "_64x64" to the stored name; for
        /// example "Save" becomes "Save_64x64".
        /// </summary>
        public BitmapSource BitmapImageSource
        {
            get
            {
                return ConfigBase.Icon[_imageSource + "_64x64"];
            }
        }

        public string Tooltip{
            get { return _tooltip; }
            set 
            {
                _tooltip = value;
                RaisePropertyChanged("Tooltip");
            }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private ICommand _command;
        private string _imageSource;
        private string _tooltip;

        #endregion
    }
}
