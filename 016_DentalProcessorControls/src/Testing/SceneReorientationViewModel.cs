using DentalGUIHelper;
using DentalProcessorControls;
using Microsoft.Win32;
using System.Windows.Input;

namespace DentalProcessorControls.Testing
{
    /// <summary>
    /// View model for the Scene Reorientation Tool that loads, saves, and applies custom scene orientations.
    /// </summary>
    public class SceneReorientationViewModel : System.ComponentModel.INotifyPropertyChanged
    {  
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        
        public ISceneReorientationService SceneReorientationService { get; }

        string _fileLocation;
        public string FileLocation
        {
            get { return _fileLocation; }
            set { _fileLocation = value; OnPropertyChanged("FileLocation"); }
        }

        int _selectedTabIndex;
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set 
            { 
                _selectedTabIndex = value; 
                // The path is cleared on every tab switch, so a path chosen for loading never
                // shows on the save tab. Tab 0 means load, and any other index means save.
                FileLocation = ""; 
                ButtonText = _selectedTabIndex == 0 ? "Reorient Scene" : "Save Scene Orientation"; 
                OnPropertyChanged("SelectedTabIndex"); 
            }
        }

        string _buttonText;
        public string ButtonText
        {
            get { return _buttonText; }
            set { _buttonText = value; OnPropertyChanged("ButtonText"); }
        }

        public ICommand ChooseFileCommand { get; }

        /// <summary>
        /// Opens the appropriate file dialog for loading or saving scene orientations.
        /// </summary>
        void ChooseFile()
        {
            // Initialize the file dialog based on the selected tab.
            // Used to either load a saved scene, or save the current viewer's scene
            FileDialog fileDialog;
            // Uses the same index rule as ButtonText and the branch below: 0 opens a file,
            // anything else saves one.
            if (SelectedTabIndex == 0)
            {
                fileDialog = new OpenFileDialog();
                fileDialog.Title = "Select Scene Orientation File";
            }
            else
            {
                fileDialog = new SaveFileDialog();
                fileDialog.Title = "Save Scene Orientation As";
            }
            
            // Each filter is a display text and a pattern separated by '|'. The first pair, JSON,
            // is the one selected by default.
            fileDialog.Filter = "JSON Files (*.json)|*.json|All Files (*.*)|*.*";
            
            ///Provide dialog box to user 
            var userClickedShow = fileDialog.ShowDialog();
            // ShowDialog returns a nullable bool. Cancelling gives false, so nothing is loaded or
            // saved and FileLocation keeps its earlier value.
            if(userClickedShow == true)
            {
                // Update selected file location and either:
                // A) Load selected scene orientation file
                // OR 
                // B) Save the current orientation
                FileLocation = fileDialog.FileName;

                if (SelectedTabIndex == 0)
                {
                    SceneReorientationService.LoadCustomViewFromFile(FileLocation);
                }
                else
                {
                    SceneReorientationService.SaveCustomViewToFile(FileLocation);
                }
            }
        }

        public SceneReorientationViewModel(ISceneReorientationService service)
        {
            SceneReorientationService = service;
            // This is set directly because the SelectedTabIndex setter never runs for the initial
            // index 0.
            ButtonText = "Reorient Scene";
            
            // Perform file selection operation 
            ChooseFileCommand = new RelayCommand(_ => ChooseFile());
        }
    }  

}
