/*
 * Shows a caller-supplied checkbox next to a button that deletes a set of cache files, and reports
 * when the cache was created. ClearCommand deletes whichever listed files exist and shows a
 * translated message when deletion fails because a file is in use or permission is lacking. It
 * then raises a change for CacheDateTime so its binding re-reads the file times. The command can
 * run only while at least one listed file exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DentalGUIHelper;

namespace DentalConfigControl
{
    /// <summary>
    /// Interaction logic for EnableCacheWithClearButton.xaml
    /// </summary>
    public partial class EnableCacheWithClearButton : UserControl, INoLabelSetting, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first read of ClearCommand and reused after that.
        /// </summary>
        private ICommand _ClearCommand;

        public EnableCacheWithClearButton(IEnumerable<string> cacheFiles, string displayName)
        {
            InitializeComponent();
            this.CacheFiles = cacheFiles;
            this.DisplayName = displayName;
        }

        public IEnumerable<string> CacheFiles
        {
            get;
            private set;
        }

        public string DisplayName
        {
            get;
            private set;
        }

        public ICommand ClearCommand
        {
            get
            {
                if (this._ClearCommand == null)
                {
                    this._ClearCommand = new RelayCommand(
                        (o) =>
                        {
                            // The try wraps the whole loop, so the first failing file stops
                            // deletion of the rest, while files already removed stay removed.
                            try
                            {
                                foreach (string toDelete in this.CacheFiles.Where(path => File.Exists(path)))
                                {
                                    File.Delete(toDelete);
                                }
                            }
                            catch (IOException)
                            {
                                DentalConfig.SolverenMessageBox.Show(
                                    DentalConfig.ConfigBase.Translation["ImplantLibraryUseCacheForFastStart.DeleteCacheFailed.FileInUse"]);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                DentalConfig.SolverenMessageBox.Show(
                                    DentalConfig.ConfigBase.Translation["ImplantLibraryUseCacheForFastStart.DeleteCacheFailed.NoPermission"]);
                            }

                            // Runs after a successful deletion and after a handled failure alike.
                            this.RaisePropertyChanged("CacheDateTime");
                        },
                        (o) => this.CacheFiles.Any(path => File.Exists(path)));
                }

                return this._ClearCommand;
            }
        }

        /// <summary>
        /// The earliest creation time among the listed files that exist, for example 9:00 for files
        /// created at 9:00 and 10:00. It is null when the list is null or none of the files exist.
        /// </summary>
        public DateTime? CacheDateTime
        {
            get
            {
                if (this.CacheFiles == null
                    || this.CacheFiles.Count(path => File.Exists(path)) <= 0)
                {
                    return null;
                }

                return this.CacheFiles
                    .Where(path => File.Exists(path))
                    .Select(path => File.GetCreationTime(path))
                    .Min();
            }
        }

        public System.Windows.UIElement Checkbox
        {
            get { return contentControl.Content as UIElement; }
            // Anything other than a CheckBox is ignored, and an accepted one gets DisplayName as
            // its label.
            set 
            { 
                CheckBox cb = value as CheckBox;
                if (cb == null)
                    return;
                this.contentControl.Content = cb;
                if (cb != null) cb.Content = DisplayName;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string pname = null)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(pname));
            }
        }
    }
}
