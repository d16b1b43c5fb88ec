/*
 * Declares the handlers a view wires to a nullable-double slider: one for value changes, one for
 * drag start and one for drag completion.
 */
namespace DentalProcessorControls.Abutment
{
    using System.Windows;

    public interface IAbutmentV2SliderHandler
    {
        public void AbutmentV2Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e);

        public void AbutmentV2Slider_DragStart(object sender, RoutedEventArgs e);

        public void AbutmentV2Slider_DragCompleted(object sender, RoutedEventArgs e);
    }
}
