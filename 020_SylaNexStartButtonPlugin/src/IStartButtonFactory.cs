using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using SylaNex.StartButtonPlugin.Services;

namespace SylaNex.StartButtonPlugin
{
    /// <summary>
    /// An interface for creating Launcher Buttons based on configuration.
    /// </summary>
    public interface IStartButtonFactory
    {
        /// <summary>
        /// Create a sequence of launcher buttons to display on the Start Button form.
        /// </summary>
        /// <param name="template">A prototype for launcher buttons, containing data that should be shared by all created buttons.</param>
        /// <param name="iconProvider">An icon provider to get images from.</param>
        /// <returns>Sequence of launcher buttons.</returns>
        IEnumerable<LauncherButton> CreateLauncherButtons(LauncherButton template, IIconProvider iconProvider, IWPFResourceService wpfResourceService);
    }
}
