namespace DentalProcessorControls
{
    using System.Windows;
    using System.Windows.Controls;
    using DentalConfig;
    using DentalHelperLib;
    using DentalProcessors;

    /// <summary>
    /// The control of the load 2D image step, opened by the nesting window as a tool window on the nesting it shows: its
    /// button lets the user choose an image file, which its processor loads into the scene.
    /// </summary>
    public class Load2DImageProcessorControl : IProcessorControl
    {
        public Load2DImageProcessorControl()
        {
            Button loadButton = new Button { Content = ConfigBase.Translation["DentalProcessors.Load2DImageProcessor.MenuEntry"] };
            loadButton.Click += LoadButton_Click;
            Content = loadButton;
        }

        /// <summary>
        /// The nesting whose scene the image is loaded into.
        /// </summary>
        public DentalNesting.Nesting Nesting { get; set; }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.tif;*.tiff|*.*|*.*" };
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                ((Load2DImageProcessor)Processor).LoadImage(dialog.FileName);
            }
        }
    }
}
