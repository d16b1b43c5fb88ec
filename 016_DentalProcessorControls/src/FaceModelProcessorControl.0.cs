/*
 * A face model processor control that is a FreeformProcessorControl with only an empty constructor
 * added.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    public class FaceModelProcessorControl
        : FreeformProcessorControl
    {
        public FaceModelProcessorControl()
        {
        }
    }
}
