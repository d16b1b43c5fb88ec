/*
 * Code-behind for a print-report header control that watches its own data context and writes each
 * newly assigned context to the console.
 */
using DentalConfig;
using DentalGUIHelper;
using DentalNesting.Printing;
using System;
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

        void FirstPageHeader_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is the context just assigned and can be null when the context is cleared.
            Console.WriteLine(e.NewValue);
        }
    }
}
