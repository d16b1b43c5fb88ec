using DentalData;
using DentalHelperLib;
using System;
using System.Windows.Controls;

namespace DentalProcessorControls.Ortho.ToolWindows
{
    /// <summary>
    /// Base class that manages lifecycle of a single dockable tool window hosting content of the given type.
    /// </summary>
    /// <typeparam name="TContent">UserControl type placed inside the tool window.</typeparam>
    public class ToggledToolWindow<TContent> : NotifyProperty where TContent : UserControl
    {
        private readonly DentalCADWindow _cadWindow;
        private DentalToolWindow? _toolWindow;
        private readonly IToolWindowContentFactory<TContent> _contentFactory;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="cadWindow">The main CAD window used to open tool windows.</param>
        /// <param name="contentFactory">Factory used to create the content control.</param>
        public ToggledToolWindow(
            DentalCADWindow cadWindow,
            IToolWindowContentFactory<TContent> contentFactory)
        {
            _cadWindow = cadWindow;
            _contentFactory = contentFactory;
        }

        /// <summary>
        /// Reference to the content control currently placed inside the tool window.
        /// </summary>
        public TContent? Content
        {
            get;
            private set;
        }

        /// <summary>
        /// Reports back whether the tool window is currently open.
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                // Setting the current value again does nothing, so no redundant change
                // notification is raised.
                if (_isOpen != value)
                {
                    if (value)
                    {
                        // only do sth when it is not already open
                        if (_toolWindow != null)
                            return;

                        // open the tool window using the content factory
                        Content = _contentFactory.CreateToolWindowContent();
                        // Each opening creates fresh content, so no state carries over from an
                        // earlier opening.
                        _toolWindow = _cadWindow.OpenToolWindow(Content);
                        // Lets a close from outside, such as by the user, reset the state through
                        // OnToolWindowClosed.
                        _toolWindow.Closed += OnToolWindowClosed;
                    }
                    else if (_toolWindow != null)
                    {
                        // CloseToolWindow already clears the flag and notifies, so returning here
                        // avoids a second notification.
                        CloseToolWindow();
                        return;
                    }

                    // Also reached when false is set while no window exists, which only clears the
                    // flag.
                    _isOpen = value;
                    NotifyPropertyChanged("IsOpen");
                }
            }
        }

        /// <summary>
        /// Handles cleanup when the tool window is closed from the outside.
        /// </summary>
        private void OnToolWindowClosed(object sender, EventArgs e)
        {
            // Detaching drops the closed window's reference to this instance.
            _toolWindow.Closed -= OnToolWindowClosed;
            _toolWindow = null;
            Content = null;
            _isOpen = false;
            NotifyPropertyChanged("IsOpen");
        }

        /// <summary>
        /// Closes the tool window and updates <see cref="IsOpen"/> state.
        /// </summary>
        public void CloseToolWindow()
        {
            if (_toolWindow != null)
            {
                // Detach before Close so OnToolWindowClosed does not also run and notify a second
                // time.
                _toolWindow.Closed -= OnToolWindowClosed;
                _toolWindow.Close();
                _toolWindow.Dispose();

                _toolWindow = null;
                Content = null;
                _isOpen = false;
                NotifyPropertyChanged("IsOpen");
            }
        }

        private bool _isOpen;
    }
}
