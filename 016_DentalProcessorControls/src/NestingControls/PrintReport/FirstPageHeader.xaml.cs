/*
 * Header control for the first page of a printed report; whenever its DataContext is replaced, the
 * new value is written to the console.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.NestingControls.PrintReport
{
    /// <summary>
    /// Interaction logic for FirstPageHeader.xaml
    /// </summary>
    public partial class FirstPageHeader : UserControl
    {
        public FirstPageHeader()
        {
            InitializeComponent();

            DataContextChanged += FirstPageHeader_DataContextChanged;
        }

        private void FirstPageHeader_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The value is written through string interpolation, so its ToString result is
            // printed, and an empty line is printed when the DataContext is cleared to null.
            System.Console.WriteLine($"{e.NewValue}");
        }
    }


}
