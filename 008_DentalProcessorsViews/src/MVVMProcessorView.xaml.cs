/*
 * A processor view that only loads its XAML and passes the given view model to the base class.
 */
using DentalHelperLib;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessors.Views
{
    /// <summary>
    /// Interaction logic for MVVMProcessorView.xaml
    /// </summary>
    public partial class MVVMProcessorView : ProcessorViewBase
    {
        public MVVMProcessorView(object viewModel) : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
