/*
 * Hosts the Gothic arch tracer debug view. The constructor creates the view model, loads it and
 * sets it as DataContext. The Loaded and Unloaded handlers then reload or unload whatever view
 * model of that type is the DataContext, so its lifetime follows the control entering and leaving
 * the visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using DentalProcessorControls.GothicArchTracer.ViewModels;
using DentalConfig.TypeExtensions;

namespace DentalProcessorControls.GothicArchTracer
{
    /// <summary>
    /// Interaction logic for GothicArchTracerDebugControl.xaml
    /// </summary>
    public partial class GothicArchTracerDebugControl : UserControl
    {
        public GothicArchTracerDebugControl()
        {
            InitializeComponent();

            var viewModel = new GothicArchTracerDebugViewModel();
            // Loaded calls Load again, so a displayed control loads its view model here and once
            // more on each Loaded event.
            viewModel.Load(null);

            DataContext = viewModel;

            Loaded += GothicArchTracerDebugControl_Loaded;
            Unloaded += GothicArchTracerDebugControl_Unloaded;
        }

        private void GothicArchTracerDebugControl_Loaded (object sender, RoutedEventArgs e)
        {
            DataContext
                .As<GothicArchTracerDebugViewModel>()
                ?.Load(null);
        }

        private void GothicArchTracerDebugControl_Unloaded (object sender, RoutedEventArgs e)
        {
            DataContext
                .As<GothicArchTracerDebugViewModel>()
                ?.Unload();
        }
    }
}
