/*
 * Wraps a given element in this control's Container and takes over its DataContext, so bindings in
 * the wrapper resolve against the same object as the content. Disposing the wrapper disposes the
 * content if it implements IDisposable.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice
{
    /// <summary>
    /// Interaction logic for WindowWrapperWithOKAndCancelButton.xaml
    /// </summary>
    public partial class WindowWrapperWithOKAndCancelButton : UserControl, IDisposable
    {
        public WindowWrapperWithOKAndCancelButton(FrameworkElement content)
        {
            InitializeComponent();
            this.Container.Content = content;
            // Copied once at construction; a later DataContext change on the content is not passed
            // on.
            this.DataContext= content.DataContext;
        }

        private bool disposedValue;

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls dispose the content only once.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    (this.Container.Content as IDisposable)?.Dispose();
                }
                this.disposedValue = true;
            }
        }
    }
}
