/*
 * A WPF user control that shows a folder path and lets the user pick a new folder or clear the
 * current one, recording the outcome in an optional attached Setting. Picking opens one of two
 * folder dialogs, chosen by a flag. A non-empty pick becomes the displayed path. With a Setting
 * attached, the pick either marks the setting for removal (when it matches the default directory)
 * or stores it as the user's value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs; 
using DentalConfig;  

namespace DentalConfigControl {
  public partial class DirSelector : UserControl { 
    bool    _isResetable;
    string  _currDir;
    Setting _IOPathSetting;

    public DirSelector(bool isResetable_ = false) {
      IsResetable = isResetable_;
      InitializeComponent(); 
      DataContext = this;
      bSelectNewPath.ToolTip = ConfigBase.Translation["IOPathDirectorySelectFolder"];
      VisualTreeConfigurator.Walk(this);
    }

    public bool IsResetable {
      get { return _isResetable; }
      set { _isResetable = value; }
    }

    /// <summary>
    /// The setter also writes the label text and tooltip, so it needs InitializeComponent to have
    /// run first. Assigning null blanks the label.
    /// </summary>
    public string CurrentDirectory {
      get { return _currDir; }
      set { 
        _currDir = value; 
        lCurrentPath.Text = value;
        lCurrentPath.ToolTip = value;
      }
    }

    public Setting IOPathSetting {
      get { return _IOPathSetting; }
      set { _IOPathSetting = value; }
    }

    public string Description            { get; set; }
    public string DirectoryToBeHandledAsDefault { get; set; }

    public bool UseVistaStyleDialogInsteadOfKinkyWinformsOne { get; set; }

    void bResetPath_Click(object sender, RoutedEventArgs e) {
      // Reset clears the display; an attached setting is only marked for removal, and its stored
      // values are left as they are.
      CurrentDirectory = null;       
      if( IOPathSetting != null ) {
        IOPathSetting.MarkForRemovalFromUserSettings = true;
      }
    }

    void bSelectNewPath_Click(object sender, RoutedEventArgs e) {
      string selDir;
      if( UseVistaStyleDialogInsteadOfKinkyWinformsOne ) {
        selDir = SelectFolderUsingVistaStyleDialog(CurrentDirectory, Description);
      } else {
        selDir = SelectFolderUsingWinformDialog(CurrentDirectory, Description);
      }
      // Both dialog helpers return null on cancel, so a cancelled dialog changes nothing.
      if( !string.IsNullOrEmpty(selDir) ) {
        CurrentDirectory = selDir;
        if( IOPathSetting != null ) {                 
          // The match ignores case. With default "C:\Data" and pick "c:\data", the setting is
          // marked for removal rather than storing a value equal to the default.
          if( !string.IsNullOrWhiteSpace(DirectoryToBeHandledAsDefault) &&
              DirectoryToBeHandledAsDefault.Equals(selDir, StringComparison.InvariantCultureIgnoreCase) ) {
            IOPathSetting.MarkForRemovalFromUserSettings = true;             
          } else {
            IOPathSetting.MarkForRemovalFromUserSettings = false;
            IOPathSetting.WasModifiedByUser  = true;           
            IOPathSetting.SelectedValue = selDir; 
            IOPathSetting.CurrentValue  = selDir;   
          }
        }
      }
    }

    /// <summary>
    /// The current directory is preselected only when non-empty. The chosen path is returned only
    /// on OK.
    /// </summary>
    static string SelectFolderUsingWinformDialog(string currDir, string descr) {
      System.Windows.Forms.FolderBrowserDialog dia =  new System.Windows.Forms.FolderBrowserDialog();
      dia.RootFolder      = Environment.SpecialFolder.MyComputer;
      dia.Description     = descr;
      if (!string.IsNullOrEmpty(currDir)) {
        dia.SelectedPath = currDir;
      }
      if( dia.ShowDialog() == System.Windows.Forms.DialogResult.OK ) {
        return dia.SelectedPath;
      }
      return null;
    }

    static string SelectFolderUsingVistaStyleDialog(string currDir, string descr) {
      // The dialog is limited to picking a single file-system folder, whose path is returned in
      // FileName.
      Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog openFolderDialog = new CommonOpenFileDialog();
      openFolderDialog.EnsureReadOnly                = true;
      openFolderDialog.IsFolderPicker                = true;
      openFolderDialog.AllowNonFileSystemItems       = false;           
      openFolderDialog.Multiselect                   = false;
      openFolderDialog.Title                         = descr;         
      if (!string.IsNullOrEmpty(currDir)) {
        openFolderDialog.InitialDirectory = currDir;
      }
      CommonFileDialogResult result = openFolderDialog.ShowDialog();
      if (result == CommonFileDialogResult.Ok) {
        return openFolderDialog.FileName;        
      }
      return null;
    }
  } 
}
