using System.IO;
using DentalData;
using DentalConfig;

namespace DentalProcessorControls.Utility.ScreenshotImageEditor
{
    /// <summary>
    /// Represents the metadata for an opened image editor instance.
    /// </summary>
    internal class OpenedImageEditor
    {
        /// <summary>
        /// Gets or sets the screenshot information associated with the editor.
        /// </summary>
        public ScreenshotItemInformation Screenshot { get; set; }

        /// <summary>
        /// Gets or sets the file system watcher monitoring the source file.
        /// </summary>
        public FileSystemWatcher Watcher { get; set; }

        /// <summary>
        /// Gets or sets the path to the temporary file being edited.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the running external editor process.
        /// </summary>
        public System.Diagnostics.Process Process { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenedImageEditor"/> class.
        /// </summary>
        /// <param name="screenshot">The screenshot information.</param>
        /// <param name="watcher">The file system watcher.</param>
        /// <param name="filePath">The path to the temporary file.</param>
        public OpenedImageEditor(ScreenshotItemInformation screenshot, FileSystemWatcher watcher, string filePath)
        {
            // Process is not set here and stays null until assigned. No argument is checked; null
            // values are stored as they are.
            Screenshot = screenshot;
            Watcher = watcher;
            FilePath = filePath;
        }
    }
}
